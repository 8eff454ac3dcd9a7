/*
 * Builds a sphere mesh of radius r around the origin from 2n+1 latitude rings of 4n+5 points plus
 * two poles, refilling the inherited collections from scratch on each call. Rings are stored
 * bottom to top, so ring k starts at k*ringSize. Neighbouring rings are joined by two triangles
 * per quad, and the outer rings are closed as fans around the poles.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

#nullable enable
namespace PELLERIX.Common;

public class SphereGeometry3D : RoundMesh3D
{
  protected override void CalculateGeometry()
  {
    // Latitude and longitude share this step, and the rings stop one step short of each pole; n=1
    // gives π/4, with rings at -45°, 0° and 45°.
    double angleStep = Math.PI / 2.0 / (double) (this.n + 1);
    // A full turn is 4n+4 steps, so each ring's last point lands back on its first at 2π and the
    // texture seam gets its own vertex; n=1 gives 9.
    int ringSize = 4 * this.n + 5;
    this.points = new Point3DCollection();
    this.triangleIndices = new Int32Collection();
    this.textureCoordinates = new PointCollection();
    for (int index = -this.n; index <= this.n; ++index)
    {
      double ringRadius = (double) this.r * Math.Cos(angleStep * (double) index);
      double ringHeight = (double) this.r * Math.Sin(angleStep * (double) index);
      // v runs from 1 on the bottom ring to 0 on the top ring; n=1 gives 1, 0.5 and 0.
      double y = 1.0 - 1.0 / (double) (2 * this.n) * ((double) index + (double) this.n);
      for (int index1 = 0; index1 <= ringSize - 1; ++index1)
      {
        double z = ringRadius * Math.Sin(angleStep * (double) index1) * -1.0;
        double x = ringRadius * Math.Cos(angleStep * (double) index1);
        double u = 1.0 / (double) ringSize * (double) index1;
        this.points.Add(new Point3D(x, ringHeight, z));
        this.textureCoordinates.Add(new System.Windows.Point(u, y));
      }
    }
    // Top pole, index ringSize*(2n+1); the bottom pole follows at +1.
    this.points.Add(new Point3D(0.0, (double) this.r, 0.0));
    this.textureCoordinates.Add(new System.Windows.Point(0.5, 0.0));
    this.points.Add(new Point3D(0.0, (double) this.r * -1.0, 0.0));
    this.textureCoordinates.Add(new System.Windows.Point(0.5, 1.0));
    // Start of the top ring (index n), which the next loop fans to the top pole.
    int lastRingStart = 2 * this.n * ringSize;
    // Every triangle winds counter-clockwise seen from outside, so the outside is the front face.
    for (int index1 = 0; index1 < 2 * this.n; ++index1)
    {
      for (int index2 = 0; index2 < ringSize; ++index2)
      {
        this.triangleIndices.Add(index1 * ringSize + index2);
        this.triangleIndices.Add(index1 * ringSize + (index2 + 1) % ringSize + ringSize);
        this.triangleIndices.Add(index1 * ringSize + index2 + ringSize);
        this.triangleIndices.Add(index1 * ringSize + (index2 + 1) % ringSize + ringSize);
        this.triangleIndices.Add(index1 * ringSize + index2);
        this.triangleIndices.Add(index1 * ringSize + (index2 + 1) % ringSize);
      }
    }
    for (int index = 0; index < ringSize; ++index)
    {
      this.triangleIndices.Add(lastRingStart + index);
      this.triangleIndices.Add(lastRingStart + (index + 1) % ringSize);
      this.triangleIndices.Add(ringSize * (2 * this.n + 1));
    }
    // The bottom ring starts at 0 and fans to the bottom pole, in the reverse order of the top
    // cap.
    for (int index = 0; index < ringSize; ++index)
    {
      this.triangleIndices.Add((index + 1) % ringSize);
      this.triangleIndices.Add(index);
      this.triangleIndices.Add(ringSize * (2 * this.n + 1) + 1);
    }
  }
}
