using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// The host's entry to the image-loader plug-ins. The plug-ins are found once, by reflection over
    /// the assemblies in the install folder (the folder of this assembly): every non-abstract class
    /// implementing IImageLoaderPlugIn, public or not, made with its parameterless constructor.
    /// Loaded images are kept in a reference-counted cache under their file name.
    /// </summary>
    public static class ImageLoader
    {
        private static readonly object plugInsLock = new object();
        private static List<IImageLoaderPlugIn> plugIns;
        private static readonly ImageCache cache = new ImageCache();

        /// <summary>The images opened so far, by file name (case-insensitive), counted per user.</summary>
        public static ImageCache Cache
        {
            get { return cache; }
        }

        public static IEnumerable<IImageLoaderPlugIn> Plugins
        {
            get
            {
                lock (plugInsLock)
                {
                    if (plugIns == null)
                    {
                        plugIns = FindPlugIns(Path.GetDirectoryName(typeof(ImageLoader).Assembly.Location));
                    }
                    return plugIns.ToArray();
                }
            }
        }

        private static List<IImageLoaderPlugIn> FindPlugIns(string folder)
        {
            List<IImageLoaderPlugIn> found = new List<IImageLoaderPlugIn>();
            Assembly self = typeof(ImageLoader).Assembly;
            string selfName = self.GetName().Name;
            List<Assembly> assemblies = new List<Assembly>();
            foreach (string file in Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.exe")).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    AssemblyName name = AssemblyName.GetAssemblyName(file);
                    if (name.Name == selfName)
                        continue;
                    // Only assemblies built against this one can hold a plug-in; the others are only
                    // inspected, not loaded for execution.
                    Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == name.FullName);
                    AssemblyName[] references = (loaded ?? Assembly.ReflectionOnlyLoadFrom(file)).GetReferencedAssemblies();
                    if (references.Any(r => r.Name == selfName))
                        assemblies.Add(loaded ?? Assembly.LoadFrom(file));
                }
                catch (BadImageFormatException)
                {
                    // a native library
                }
                catch (Exception)
                {
                }
            }

            foreach (Assembly assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    try
                    {
                        // a type whose base class can't be loaded here (a WPF one under Mono) throws on inspection
                        if (!type.IsClass || type.IsAbstract || type.ContainsGenericParameters || !typeof(IImageLoaderPlugIn).IsAssignableFrom(type))
                            continue;
                        if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                            continue;
                        IImageLoaderPlugIn plugIn = (IImageLoaderPlugIn)Activator.CreateInstance(type, true);
                        if (plugIn.PluginSupportedOnThisOS)
                            found.Add(plugIn);
                    }
                    catch (Exception)
                    {
                        // a plug-in that cannot start is left out; the others still load
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// A file-dialog filter: first all supported patterns together, then one entry per plug-in whose
        /// ImageType shares a bit with imageTypes, then optionally "All files".
        /// </summary>
        public static string GetFileFilters(ImageTypes imageTypes, bool includeAllFilesFilter)
        {
            List<string> entries = new List<string>();
            List<string> patterns = new List<string>();
            foreach (IImageLoaderPlugIn plugIn in Plugins)
            {
                if (((long)plugIn.ImageType & (long)imageTypes) == 0)
                    continue;
                string filter = plugIn.FileFilter;
                if (string.IsNullOrEmpty(filter))
                    continue;
                string[] parts = filter.Split('|');
                for (int i = 0; i + 1 < parts.Length; i += 2)
                {
                    entries.Add(parts[i] + "|" + parts[i + 1]);
                    foreach (string pattern in parts[i + 1].Split(';'))
                    {
                        string p = pattern.Trim();
                        if (p.Length > 0 && !patterns.Contains(p, StringComparer.OrdinalIgnoreCase))
                            patterns.Add(p);
                    }
                }
            }
            StringBuilder result = new StringBuilder();
            if (patterns.Count > 0)
            {
                result.Append(LanguageLookup.GetString(LanguageLookup.FILESPEC_DESCRIPTION_SUPPORTED_FILES)).Append('|').Append(string.Join(";", patterns));
            }
            foreach (string entry in entries)
            {
                if (result.Length > 0)
                    result.Append('|');
                result.Append(entry);
            }
            if (includeAllFilesFilter)
            {
                if (result.Length > 0)
                    result.Append('|');
                result.Append(LanguageLookup.GetString(LanguageLookup.FILESPEC_DESCRIPTION_ALL_FILES)).Append('|').Append(LanguageLookup.GetString(LanguageLookup.FILESPEC_FILTERSPEC_ALL_FILES));
            }
            return result.ToString();
        }

        /// <summary>
        /// The plug-ins that claim the image, most confident first; those answering None or DontKnow
        /// are left out.
        /// </summary>
        private static List<IImageLoaderPlugIn> PlugInsFor(object imageReference)
        {
            List<KeyValuePair<IImageLoaderPlugIn, ImageLoadingConfidence>> candidates = new List<KeyValuePair<IImageLoaderPlugIn, ImageLoadingConfidence>>();
            foreach (IImageLoaderPlugIn plugIn in Plugins)
            {
                ImageLoadingConfidence confidence;
                try
                {
                    confidence = plugIn.GetConfidenceToLoadImage(imageReference);
                }
                catch (Exception)
                {
                    confidence = ImageLoadingConfidence.None;
                }
                if (confidence > ImageLoadingConfidence.DontKnow)
                    candidates.Add(new KeyValuePair<IImageLoaderPlugIn, ImageLoadingConfidence>(plugIn, confidence));
            }
            // OrderByDescending is stable: equally confident plug-ins keep the discovery order.
            return candidates.OrderByDescending(c => c.Value).Select(c => c.Key).ToList();
        }

        /// <summary>
        /// Loads an image (a file name, or an object a plug-in accepts such as an Image) with the most
        /// confident plug-in, falling back to the next when one returns null. A file already in the
        /// cache is handed out again with its count raised; a newly loaded file is added to it.
        /// Returns null when no plug-in loads it.
        /// </summary>
        public static IsiImage LoadImage(object imageReference, IDebuggingLogger log = null, bool showProgressBarSpecific = true)
        {
            string fileName = imageReference as string;
            if (!string.IsNullOrEmpty(fileName))
            {
                IsiImage cached = cache.Peek(fileName) as IsiImage;
                if (cached != null)
                    return cache.GetReferenceTo(fileName) as IsiImage;
            }

            foreach (IImageLoaderPlugIn plugIn in PlugInsFor(imageReference))
            {
                IsiImage image = plugIn.LoadImage(imageReference, log, showProgressBarSpecific);
                if (image != null)
                {
                    if (!string.IsNullOrEmpty(fileName))
                        cache.Add(fileName, image);
                    return image;
                }
            }
            return null;
        }

        /// <summary>Releases one use of a cached file; the image is disposed when its last user lets go.</summary>
        public static void UnloadImage(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
                cache.Remove(fileName);
        }

        /// <summary>
        /// Releases one use of an image that LoadImage handed out (found in the cache under its file
        /// name); other images are left alone.
        /// </summary>
        public static void UnloadImage(IsiImage image)
        {
            IIsiImageFile file = image as IIsiImageFile;
            if (file != null && !string.IsNullOrEmpty(file.FileName) && ReferenceEquals(cache.Peek(file.FileName), image))
                cache.Remove(file.FileName);
        }

        /// <summary>Releases the image a reference image opened through the loader.</summary>
        public static void UnloadImage(IReferenceImage referenceImage)
        {
            ReferenceImageFromFile fromFile = referenceImage as ReferenceImageFromFile;
            if (fromFile != null)
                fromFile.Release();
            else if (referenceImage != null)
                UnloadImage(referenceImage.IsiImage);
        }

        /// <summary>
        /// Converts an IRB file with the first plug-in that can; false when none could.
        /// </summary>
        public static bool ImportIRBFile(string sourceFileName, ref string destinationFileName, IDebuggingLogger log, bool showProgressBar)
        {
            foreach (IImageLoaderPlugIn plugIn in Plugins)
            {
                if (plugIn.ImportIRBFile(sourceFileName, ref destinationFileName, log, showProgressBar))
                    return true;
            }
            return false;
        }
    }
}
