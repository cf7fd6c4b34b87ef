using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public static class TextureUtils
{
    /// <summary>
    /// Writes information about all loaded textures to a .CSV file in the %appdata% folder.
    /// </summary>
    public static void SaveTextureInformation()
    {
        // Save the file in our cache dir, @note file truncated to second level.
        string file = Path.Combine(Application.persistentDataPath, String.Format("TextureInfo_{0:yyyMMdd-HHmmss}.csv", DateTime.Now));
        SaveTextureInformation(file);
    }

    /// <summary>
    /// Writes information about all loaded textures to a .CSV file in the given location
    /// </summary>
    /// <param name="filename"></param>
    public static void SaveTextureInformation(string filename)
    {
        using (StreamWriter writer = new StreamWriter(filename))
        {
            // debugLogger is never assigned a writer in this class, so this branch and the path
            // tracing in WalkObject do nothing unless it is set elsewhere.
            if (debugLogger != null)
            {
                debugLogger.AutoFlush = true;
            }

            CalculateTextureInformation(writer);
        }

        // Cleared after each report so path tracing does not continue into the next run.
        debugLogger = null;
    }

    static StreamWriter debugLogger;

    static GameObject[] GetAllRootGameObjects()
    {
        return Enumerable.Range(0, SceneManager.sceneCount)
            .Select(sceneIndex => new { sceneIndex, scene = SceneManager.GetSceneAt(sceneIndex) })
            .Select(a => a.scene.GetRootGameObjects())
            .SelectMany(a => a)
            .ToArray();
    }

    /// <summary>
    /// Computes information about all loaded textures.
    /// </summary>
    public static void CalculateTextureInformation(TextWriter writer)
    {
        // Get the game objects.
        var staleGameObjects = UnityEngine.Resources.FindObjectsOfTypeAll(typeof(GameObject));

        // This stack is used only for informational purposes
        List<string> path = new List<string>();

        // Make a list of currently seen object. This will be used to prevent reiterating the same object as we travel the tree.
        HashSet<object> seenObjects = new HashSet<object>();

        // This dictionary will hold our texture mappings
        Dictionary<Texture, TextureInformation> textures = new Dictionary<Texture, TextureInformation>();

        // Walk all game objects and assemble their references to textures
        Array.ForEach(staleGameObjects, go => WalkObject(go, "Root GameObject", seenObjects, path, textures));

        // Accumulated but never written out.
        int totalSize = 0;
        writer.WriteLine("Name,Size,Format,Type,MipMaps,Anisotropy,Filter,References,IsCubeMap,IsSky,IsGui,IsInstance");
        // Rows are sorted by name in descending order, ignoring case.
        foreach (var kvp in textures.OrderByDescending(e => e.Value.texture.name, StringComparer.CurrentCultureIgnoreCase))
        {
            TextureInformation textureInfo = kvp.Value;
            writer.WriteLine("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}", textureInfo.texture.name, textureInfo.size, textureInfo.format,
                textureInfo.texture.dimension, textureInfo.mipMapCount, textureInfo.texture.anisoLevel, textureInfo.texture.filterMode, textureInfo.references,
                textureInfo.isCubeMap ? "true" : "false", textureInfo.isSky ? "true" : "false", textureInfo.isGui ? "true" : "false",
                textureInfo.instance ? "true" : "false");

            totalSize += textureInfo.size;
        }

        writer.WriteLine();
    }

    /// <summary>
    /// Walks the object tree collecting references to textures into a dictionary
    /// </summary>
    /// <param name="target">Object to check</param>
    /// <param name="pathPart">part of the path this deeper into the object tree</param>
    /// <param name="seenObjects">list of already seen objects to prevent doing them twice</param>
    /// <param name="pathStack">the path into the object tree</param>
    /// <param name="textures">our dictionary of textures we've found</param>
    static void WalkObject(object target, string pathPart, HashSet<object> seenObjects, List<string> pathStack, IDictionary<Texture, TextureInformation> textures)
    {
        // Assert that we can walk the target
        if (target == null)
        {
            return;
        }

        // If the target is a texture, add it to our tally
        if (target is Texture)
        {
            GatherTextureInformation((Texture)target, textures);
            return;
        }

        try
        {
            // Log debug info on the current path if we're debug logging
            pathStack.Add(pathPart);
            if (debugLogger != null)
            {
                debugLogger.Write("{0}", new string(' ', pathStack.Count * 2));
                for (int i = 0; i < pathStack.Count; i++)
                {
                    debugLogger.Write("{0}", pathStack[i]);
                    if (i < pathStack.Count - 1)
                    {
                        debugLogger.Write(".");
                    }
                }
                debugLogger.WriteLine();
            }

            // Skip any object types we know will have nothing important for us
            Type targetType = target.GetType();
            // Value types return early because boxing creates a fresh object each time, so the
            // seen set could not stop repeats.
            if (targetType.IsValueType)
            {
                return;
            }

            // Check if we have already seen this object. If so, just skip it
            if (seenObjects.Contains(target))
            {
                return;
            }

            // Mark us as seeing this object
            seenObjects.Add(target);

            if (target is System.Collections.IEnumerable)
            {
                // We want to go into target if it's an IEnumerable
                int p = 0;
                foreach (var item in ((System.Collections.IEnumerable)target))
                {
                    WalkObject(item, string.Format("[{0}]", p), seenObjects, pathStack, textures);
                    p++;
                }
            }
            else if (target is GameObject)
            {
                // If it's a game object, iterate over components and children
                GameObject go = (GameObject)target;

                // Iterate over its components and recurse into them
                Component[] components = go.GetComponents<Component>();
                foreach (var item in components)
                {
                    if (item != null)
                    {
                        WalkObject(item, item.GetType().Name, seenObjects, pathStack, textures);
                    }
                }

                // Iterate over all children.
                Transform transform = go.transform;
                int numChildren = transform.childCount;
                for (int p = 0; p < numChildren; p++)
                {
                    var subObject = transform.GetChild(p);
                    WalkObject(subObject, string.Format("[{0}] {1}", p, subObject.gameObject.name), seenObjects, pathStack, textures);
                }
            }
            else
            {
                // Odd. Determine if it's a Unity native thing
                if (!targetType.FullName.StartsWith("Unity"))
                {
                    return;
                }

                // Iterate over variables
                FieldInfo[] fields = targetType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (FieldInfo member in fields)
                {
                    try
                    {
                        var subObject = member.GetValue(target);
                        WalkObject(subObject, member.Name, seenObjects, pathStack, textures);
                    }
                    catch
                    {
                        continue;
                    }
                }

                // And iterate over properties
                PropertyInfo[] properties = targetType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                object[] emptyArray = new object[] { };
                foreach (PropertyInfo member in properties)
                {
                    // Skip getters that instantiate per-object copies of shared assets
                    if ((target is Renderer || target is MeshFilter) &&
                        (member.Name == "material" || member.Name == "materials" || member.Name == "mesh"))
                    {
                        continue;
                    }

                    // Skip indexed properties
                    var indexParams = member.GetIndexParameters();
                    // Indexed properties would need arguments, so only parameterless ones are
                    // read.
                    if (indexParams == null || indexParams.Length == 0)
                    {
                        try
                        {
                            var subObject = member.GetValue(target, emptyArray);
                            WalkObject(subObject, member.Name, seenObjects, pathStack, textures);
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }
            }
        }
        finally
        {
            // Restore the path stack for unwinding
            pathStack.RemoveAt(pathStack.Count - 1);
        }
    }

    /// <summary>
    /// Increments the count of occurrences of the given texture.
    /// </summary>
    /// <param name="target">target texture found during walking of tree</param>
    static void GatherTextureInformation(Texture target, IDictionary<Texture, TextureInformation> textures)
    {
        TextureInformation textureInfo;
        if (!textures.TryGetValue(target, out textureInfo))
        {
            // The first sighting creates the entry; references counts every sighting, including
            // the first.
            textureInfo = new TextureInformation(target);
            textures.Add(target, textureInfo);
        }

        textureInfo.references++;
    }

    /// <summary>
    /// Contains information about a texture used.
    /// </summary>
    public class TextureInformation : IEquatable<TextureInformation>
    {
        public TextureInformation(Texture texture)
        {
            this.texture = texture;
            this.isCubeMap = texture is Cubemap;

            this.size = CalculateTextureSizeBytes(texture);

            TextureFormat format = TextureFormat.RGBA32;
            int mipMapCount = 1;
            if (texture is Texture2D)
            {
                format = ((Texture2D)texture).format;
                mipMapCount = ((Texture2D)texture).mipmapCount;
            }
            if (texture is Cubemap)
            {
                format = ((Cubemap)texture).format;
                // Uses the six-face estimate based on the cubemap's format.
                this.size = CalculateTextureSizeBytes(texture);
            }
            if (texture is Texture2DArray)
            {
                format = ((Texture2DArray)texture).format;
                // Mip count is fixed at 10 for arrays, the same value CalculateTextureSizeBytes
                // uses.
                mipMapCount = 10;
            }

            this.format = format;
            this.mipMapCount = mipMapCount;
        }

        public bool Equals(TextureInformation other)
        {
            // Equality and hashing use the native texture pointer, but the dictionary is keyed by
            // Texture, so neither is used there.
            return other != null && this.texture != null && other.texture != null && this.texture.GetNativeTexturePtr() == other.texture.GetNativeTexturePtr();
        }

        public override int GetHashCode()
        {
            return (int)this.texture.GetNativeTexturePtr();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TextureInformation);
        }

        public Texture texture;
        public TextureFormat format;
        public int size;
        public int references;
        public int mipMapCount;
        public bool isCubeMap;
        public bool isSky;
        public bool isGui;
        public bool instance;

        // Helpers! A big "stub" may be involved here since PVR, etc. compression are estimates at best.
        private static int CalculateTextureSizeBytes(Texture texture)
        {
            int width = texture.width;
            int height = texture.height;

            if (texture is Texture2D)
            {
                Texture2D tex2d = texture as Texture2D;

                int bitsPerPixel = GetBitsPerPixel(tex2d.format);
                int mipMapCount = tex2d.mipmapCount;

                int mipLevel = 0;
                int size = 0;
                while (mipLevel < mipMapCount)
                {
                    // Each mip level halves both sides using integer division: 256×256 at 32 bpp
                    // over 3 levels gives 262144 + 65536 + 16384 bytes.
                    size += width * height * bitsPerPixel / 8;
                    width /= 2;
                    height /= 2;
                    mipLevel++;
                }

                return size;
            }

            if (texture is Texture2DArray)
            {
                Texture2DArray texArray = texture as Texture2DArray;

                var bpp = GetBitsPerPixel(texArray.format);
                var mipMapCount = 10;

                int mipLevel = 0;
                int size = 0;
                while (mipLevel < mipMapCount)
                {
                    size += width * height * bpp / 8;
                    width /= 2;
                    height /= 2;
                    mipLevel++;
                }
                return size * texArray.depth; // @note estimate only
            }

            if (texture is Cubemap)
            {
                Cubemap cubeMap = texture as Cubemap;

                int bitsPerPixel = GetBitsPerPixel(cubeMap.format);
                return width * height * 6 * bitsPerPixel / 8;
            }

            // Other texture types count as zero bytes.
            return 0;   // Unknown
        }

        static int GetBitsPerPixel(TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.Alpha8:
                    return 8;

                case TextureFormat.ARGB4444:
                case TextureFormat.RGB565:
                case TextureFormat.RGBA4444:
                    return 16;
                case TextureFormat.RGB24:
                    return 24;

                case TextureFormat.ARGB32:
                case TextureFormat.RGBA32:
                case TextureFormat.BGRA32:
                    return 32;

                case TextureFormat.PVRTC_RGB2:
                case TextureFormat.PVRTC_RGBA2:
                    return 2;

                case TextureFormat.PVRTC_RGB4:
                case TextureFormat.PVRTC_RGBA4:
                case TextureFormat.ATC_RGB4:
                    return 4;

                case TextureFormat.DXT1:
                case TextureFormat.ETC_RGB4:
                    return 4;

                case TextureFormat.DXT5:
                case TextureFormat.ATC_RGBA8:
                    return 8;

                // Formats not listed count as zero, so their size shows as 0.
                default:
                    return 0; // Unknown
            }
        }
    }
}
