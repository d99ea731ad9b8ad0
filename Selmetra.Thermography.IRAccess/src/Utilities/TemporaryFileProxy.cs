/*
 * Wraps a temporary file path in a reference count. New hands back an instance that already holds
 * one reference. ReleaseReference deletes the file and returns null when the count reaches zero,
 * and Filename throws once no reference is left. Dispose deletes the file only at zero references
 * and throws otherwise, so holders must release before disposing.
 */
using System;
using System.IO;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    public class TemporaryFileProxy : IDisposable
    {
        private string _filename = string.Empty;
        private int _referenceCount;

        private TemporaryFileProxy(string filename)
        {
            _filename = filename;
        }

        public void Dispose()
        {
            lock (this)
            {
                if (0 == _referenceCount)
                {
                    try
                    {
                        File.Delete(_filename);
                    }
                    catch { }
                    finally
                    {
                        _filename = string.Empty;
                    }
                }
                else
                {
                    throw new Exception("Error: attempting to Dispose() a temporary file with " + _referenceCount + " outstanding references.");
                }
            }
        }

        /// <summary>
        /// Without a filename, a unique name is taken from GetTempFileName and the created file is
        /// removed. With a filename, any existing file there is deleted first and failures are
        /// ignored, so the caller starts from an absent file.
        /// </summary>
        public static TemporaryFileProxy New(string filename = null)
        {
            /* No filename has been passed in, create a temporary file */
            if (string.IsNullOrEmpty(filename) == true)
            {
                filename = Path.GetTempFileName();
                File.Delete(filename);
            }
            else if (File.Exists(filename))
            {
                try
                {
                    File.Delete(filename);
                }
                catch { }
            }

            var tfp = new TemporaryFileProxy(filename);
            return tfp.AddReference();
        }

        public static TemporaryFileProxy NewWithExtension(string preferredFileExtension)
        {
            string filePath = Path.GetTempFileName();
            // GetTempFileName creates the file; only its unique name is wanted here.
            try
            {
                File.Delete(filePath);
            }
            catch { }
            string dir = Path.GetDirectoryName(filePath);
            // Reuses the unique temp base name with the given extension, e.g. tmpAB12 and "avi"
            // give tmpAB12.avi, then lets New clear any file already at that path.
            var name = Path.GetFileNameWithoutExtension(filePath) + "." + preferredFileExtension;
            name = Path.Combine(dir, name);
            return TemporaryFileProxy.New(name);
        }

        public string Filename
        {
            get
            {
                if (0 < _referenceCount)
                    return _filename;
                throw new Exception("Error: attempting to use a temporary file that has been dereferenced too many times.");
            }
        }

        public TemporaryFileProxy AddReference()
        {
            ++_referenceCount;
            return this;
        }

        public TemporaryFileProxy ReleaseReference()
        {
            lock (this)
            {
                --_referenceCount;
                // For example, New then AddReference gives a count of two. The first release
                // returns this; the second deletes the file, clears the name and returns null.
                if (0 == _referenceCount)
                {
                    try
                    {
                        File.Delete(_filename);
                    }
                    catch { }
                    finally
                    {
                        _filename = string.Empty;
                    }
                }
                else if (0 > _referenceCount)
                {
                    // The count is left below zero, so Filename keeps throwing afterwards.
                    throw new Exception("Error: attempting to release reference to a temporary file too many times.");
                }
            }
            return (0 == _referenceCount) ? null : this;
        }
    }
}
