/*
 * Stores map tiles and temporary data as files under a cache directory, implementing the
 * MapCaching contract. Tiles live at cacheDir\layerKey\quadKey_culture, and temporary data lives
 * at cacheDir\tmp\name. A tile known to be absent is stored as a 7-byte ASCII marker, and getTile
 * reads any 7-byte file back as that marker. Every file is opened inside one call and closed in
 * its finally block, so no handle is kept between calls and Dispose has nothing to release.
 */
using System;
using System.IO;
using System.Text;

namespace PELLERIX.Maps
{
    public class FileMapCaching : MapCaching
    {
        public override void Dispose()
        {
        }
        /// <summary>
        /// An empty value means there is no cache: setTile and setTempFile write nothing, and
        /// IsOpen reports false.
        /// </summary>
        private string cacheDir = "";
        public FileMapCaching(string dir)
        {
            cacheDir = dir;
        }

        public string CacheDir
        {
            get { return cacheDir; }
            set { cacheDir = value; }
        }

        /// <summary>
        /// Returns the file's bytes, or null when the file is missing, holds the marker, or any
        /// exception occurs while reading. noTile is true only for a 7-byte file. Example: a 7-byte
        /// file gives null with noTile true, and a missing file gives null with noTile false.
        /// </summary>
        public override byte[] getTile(string layerKey, string quadKey, string culture, out bool noTile)
        {
            noTile = false;
            byte[] result = null;
            FileStream fs = null;
            string fname = Path.Combine(cacheDir, layerKey + "\\" + quadKey + "_" + culture);
            try
            {
                if (File.Exists(fname))
                {
                    fs = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    // Seven is the length of the ASCII text that setTile writes for a missing
                    // tile.
                    if (fs.Length == 7)
                    {
                        noTile = true;
                    }
                    else
                    {
                        noTile = false;
                        result = new byte[fs.Length];
                        fs.Read(result, 0, (int)fs.Length);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (fs != null) { fs.Close(); fs.Dispose(); }
            }

            return result;
        }

        /// <summary>
        /// Writes either the marker (when noTile is true, and tile is then ignored) or the tile
        /// bytes, creating the layer subdirectory first. FileMode.Create replaces any earlier entry
        /// with the same key. Exceptions are caught and ignored, so a failed write never reaches
        /// the caller.
        /// </summary>
        public override void setTile(string layerKey, string quadKey, string culture, byte[] tile, bool noTile)
        {
            string fname = Path.Combine(cacheDir, layerKey + "\\" + quadKey + "_" + culture);
            if (noTile)
            {
                FileStream fs = null;
                try
                {
                    if (cacheDir != "")
                    {
                        FileInfo fi = new FileInfo(fname);
                        if (!fi.Directory.Exists)
                            fi.Directory.Create();
                        fs = new FileStream(fname, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                        byte[] tmp = Encoding.ASCII.GetBytes("no-tile");
                        fs.Write(tmp, 0, tmp.Length);
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    if (fs != null) { fs.Close(); fs.Dispose(); }
                }

            }
            else
            {
                FileStream fs = null;
                try
                {
                    if (cacheDir != "")
                    {
                        FileInfo fi = new FileInfo(fname);
                        if (!fi.Directory.Exists)
                            fi.Directory.Create();

                        fs = new FileStream(fname, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                        fs.Write(tile, 0, tile.Length);
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    if (fs != null) { fs.Close(); fs.Dispose(); }
                }
            }
        }

        /// <summary>
        /// Reads a temporary blob from the tmp subfolder and returns null when it is missing or
        /// unreadable. Unlike getTile, there is no marker check.
        /// </summary>
        public override byte[] getTempFile(string name)
        {
            byte[] result = null;
            FileStream fs = null;
            string fname = Path.Combine(cacheDir, "tmp\\" + name);
            try
            {
                if (File.Exists(fname))
                {
                    fs = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    result = new byte[fs.Length];
                    fs.Read(result, 0, (int)fs.Length);
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (fs != null) { fs.Close(); fs.Dispose(); }
            }
            return result;
        }

        public override void setTempFile(string name, byte[] content)
        {
            string fname = Path.Combine(cacheDir, "tmp\\" + name);
            FileStream fs = null;
            try
            {
                if (cacheDir != "")
                {
                    var fi = new FileInfo(fname);
                    if (!fi.Directory.Exists)
                        fi.Directory.Create();
                    fs = new FileStream(fname, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                    fs.Write(content, 0, content.Length);
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (fs != null) { fs.Close(); fs.Dispose(); }
            }
        }

        /// <summary>
        /// Open means a non-empty directory path is set; whether that directory exists is not
        /// checked.
        /// </summary>
        public override bool IsOpen()
        {
            return cacheDir != "" && cacheDir != null;
        }
    }
}
