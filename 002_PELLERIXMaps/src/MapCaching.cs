/*
 * Abstract cache contract: tiles keyed by layer, quad key and culture with a flag for
 * known-missing tiles, plus named temporary blobs, an open check and disposal.
 */
using System;
using System.Windows.Threading;

namespace PELLERIX.Maps
{
    public abstract class MapCaching : System.IDisposable
    {
        public abstract byte[] getTile(string layerKey, string quadKey, string culture, out bool noTile);
        public abstract void setTile(string layerKey, string quadKey, string culture, byte[] tile, bool noTile);

        public abstract byte[] getTempFile(string name);
        public abstract void setTempFile(string name, byte[] content);
        public abstract bool IsOpen();
        public abstract void Dispose();
    }
}
