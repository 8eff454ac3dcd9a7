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
    // Angle step: a quarter turn split into n+1 parts.
    double num1 = Math.PI / 2.0 / (double) (this.n + 1);
    // Ring size; 4n+5 steps of the angle step above make one full turn.
    int num2 = 4 * this.n + 5;
    this.points = new Point3DCollection();
    this.triangleIndices = new Int32Collection();
    this.textureCoordinates = new PointCollection();
    for (int index = -this.n; index <= this.n; ++index)
    {
      // Ring radius and height for latitude index; index runs from -n to n, giving 2n+1 rings.
      double num3 = (double) this.r * Math.Cos(num1 * (double) index);
      double num4 = (double) this.r * Math.Sin(num1 * (double) index);
      // Texture v runs from 1 at index -n to 0 at index n.
      double y = 1.0 - 1.0 / (double) (2 * this.n) * ((double) index + (double) this.n);
      for (int index1 = 0; index1 <= num2 - 1; ++index1)
      {
        double z = num3 * Math.Sin(num1 * (double) index1) * -1.0;
        double x = num3 * Math.Cos(num1 * (double) index1);
        double num5 = 1.0 / (double) num2 * (double) index1;
        this.points.Add(new Point3D(x, num4, z));
        this.textureCoordinates.Add(new System.Windows.Point(num5, y));
      }
    }
    // Top pole, index num2*(2n+1); the bottom pole follows at +1.
    this.points.Add(new Point3D(0.0, (double) this.r, 0.0));
    this.textureCoordinates.Add(new System.Windows.Point(0.5, 0.0));
    this.points.Add(new Point3D(0.0, (double) this.r * -1.0, 0.0));
    this.textureCoordinates.Add(new System.Windows.Point(0.5, 1.0));
    int num6 = 2 * this.n * num2;
    // Every triangle winds counter-clockwise seen from outside, so the outside is the front face.
    for (int index1 = 0; index1 < 2 * this.n; ++index1)
    {
      for (int index2 = 0; index2 < num2; ++index2)
      {
        this.triangleIndices.Add(index1 * num2 + index2);
        // Modulo joins the last column back to the first, closing each band.
        this.triangleIndices.Add(index1 * num2 + (index2 + 1) % num2 + num2);
        this.triangleIndices.Add(index1 * num2 + index2 + num2);
        this.triangleIndices.Add(index1 * num2 + (index2 + 1) % num2 + num2);
        this.triangleIndices.Add(index1 * num2 + index2);
        this.triangleIndices.Add(index1 * num2 + (index2 + 1) % num2);
      }
    }
    // Fan from the last ring to the top pole.
    for (int index = 0; index < num2; ++index)
    {
      this.triangleIndices.Add(num6 + index);
      this.triangleIndices.Add(num6 + (index + 1) % num2);
      this.triangleIndices.Add(num2 * (2 * this.n + 1));
    }
    // Fan from the first ring to the bottom pole.
    for (int index = 0; index < num2; ++index)
    {
      this.triangleIndices.Add((index + 1) % num2);
      this.triangleIndices.Add(index);
      this.triangleIndices.Add(num2 * (2 * this.n + 1) + 1);
    }
  }
}
