// Stand-in for UnityEngine's assets: TextAsset, textures (pixels held in memory, PNG through BigGustave), sprites, render textures, cameras, animation data and AssetBundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using BigGustave;
using ICSharpCode.SharpZipLib.Zip;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public byte[] bytes { get { return data; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
        public override string ToString() { return text; }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14 }

    public class Texture : Object
    {
        // Pixels bottom row first, as the engine stores them.
        internal Color32[] pixels = new Color32[0];
        internal int w, h;
        public int width { get { return w; } }
        public int height { get { return h; } }
        internal void Allocate(int width, int height) { w = width; h = height; pixels = new Color32[width * height]; }
    }

    public sealed class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { format = textureFormat; Allocate(width, height); }

        int Index(int x, int y)
        {
            // The default wrap mode, Repeat.
            x = ((x % w) + w) % w; y = ((y % h) + h) % h;
            return y * w + x;
        }
        public Color GetPixel(int x, int y) { return pixels[Index(x, y)]; }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color; }
        public Color[] GetPixels() { return pixels.Select(p => (Color)p).ToArray(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = pixels[(y + j) * w + x + i];
            return r;
        }
        public void SetPixels(Color[] colors) { SetPixels(0, 0, w, h, colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) pixels[(y + j) * w + x + i] = colors[j * blockWidth + i];
        }
        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, pixels.Length); }
        /// <summary>
        /// Apply does nothing because the pixels live only in memory, whereas Unity's Apply uploads
        /// the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        // Copies from RenderTexture.active (y counted from the bottom) into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int sx = (int)source.x + i, sy = (int)source.y + j;
                    if (rt != null && sx >= 0 && sy >= 0 && sx < rt.w && sy < rt.h) SetPixel(destX + i, destY + j, rt.pixels[sy * rt.w + sx]);
                }
        }

        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        /// <summary>
        /// markNonReadable is ignored and the pixels stay readable, whereas Unity drops the CPU
        /// copy of the pixels when it is true.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            Png png;
            try { png = Png.Open(data); } catch (Exception) { return false; }
            Allocate(png.Width, png.Height);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var p = png.GetPixel(x, h - 1 - y);
                    pixels[y * w + x] = new Color32(p.R, p.G, p.B, p.A);
                }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            // The codec's FromBgra32Pixels reads the bytes as R, G, B, A, rows from the top.
            var rgba = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var c = pixels[(h - 1 - y) * w + x]; int i = (y * w + x) * 4;
                    rgba[i] = c.r; rgba[i + 1] = c.g; rgba[i + 2] = c.b; rgba[i + 3] = c.a;
                }
            return PngBuilder.FromBgra32Pixels(rgba, w, h, true).Save();
        }

        internal override Object CloneAsset()
        {
            var t = (Texture2D)base.CloneAsset();
            t.pixels = (Color32[])pixels.Clone();
            return t;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public int antiAliasing { get; set; }
        public RenderTexture(int width, int height, int depth) { this.depth = depth; antiAliasing = 1; Allocate(width, height); }
        public void DiscardContents(bool discardColor, bool discardDepth) { if (discardColor) pixels = new Color32[w * h]; }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) { return new RenderTexture(width, height, depthBuffer); }
        /// <summary>
        /// GetTemporary always allocates a new texture and ReleaseTemporary destroys it, whereas
        /// Unity keeps a pool and reuses temporary render textures.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) { Object.Destroy(temp); }
    }

    public static class Graphics
    {
        // Copies the source pixels into the destination, scaled to its size (nearest pixel).
        public static void Blit(Texture source, RenderTexture dest)
        {
            // A null destination fails here, whereas in Unity it means drawing to the screen. The
            // copy also runs no shader or filtering, unlike Unity's GPU blit.
            var target = dest;
            for (int y = 0; y < target.h; y++)
                for (int x = 0; x < target.w; x++)
                    target.pixels[y * target.w + x] = source.w == 0 || source.h == 0 ? new Color32() : source.pixels[(y * source.h / target.h) * source.w + x * source.w / target.w];
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        // pivot is given relative to the rect (0..1) and kept in pixels, as the engine does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        }
    }


    // A camera that maps world units straight to screen pixels; Render draws nothing.
    public sealed class Camera : Behaviour
    {
        public static Camera main { get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); } }
        public RenderTexture targetTexture { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
        public Camera() { nearClipPlane = 0.3f; farClipPlane = 1000f; }
        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public void Render() { }
        public Vector3 WorldToScreenPoint(Vector3 position) { return new Vector3(position.x, position.y, position.z - transform.position.z); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return new Vector3(position.x, position.y, position.z + transform.position.z); }
        public Vector3 WorldToViewportPoint(Vector3 position) { var s = WorldToScreenPoint(position); return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z); }
    }

    public struct Plane
    {
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Plane(Vector3 inNormal, Vector3 inPoint) : this() { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
        public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(normal, point) + distance; }
    }

    public static class GeometryUtility
    {
        // The view volume of the pixel-mapped camera: the screen rectangle between the near and far planes (left, right, bottom, top, near, far).
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            float z = camera.transform.position.z;
            return new[]
            {
                new Plane(Vector3.right, Vector3.zero), new Plane(Vector3.left, new Vector3(camera.pixelWidth, 0)),
                new Plane(Vector3.up, Vector3.zero), new Plane(Vector3.down, new Vector3(0, camera.pixelHeight)),
                new Plane(Vector3.forward, new Vector3(0, 0, z + camera.nearClipPlane)), new Plane(Vector3.back, new Vector3(0, 0, z + camera.farClipPlane)),
            };
        }
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (var p in planes)
            {
                var n = p.normal; var mn = bounds.min; var mx = bounds.max;
                var far = new Vector3(n.x >= 0 ? mx.x : mn.x, n.y >= 0 ? mx.y : mn.y, n.z >= 0 ? mx.z : mn.z);
                if (p.GetDistanceToPoint(far) < 0) return false;
            }
            return true;
        }
    }

    public static class ColorUtility
    {
        // #RGB, #RGBA, #RRGGBB, #RRGGBBAA or a colour name.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0, 0, 0, 1);
            if (string.IsNullOrEmpty(htmlString)) return false;
            // Only these nine names are known here, whereas Unity also accepts names such as cyan,
            // magenta, orange and purple.
            var names = new Dictionary<string, Color> { { "red", Color.red }, { "green", Color.green }, { "blue", Color.blue }, { "white", Color.white }, { "black", Color.black }, { "yellow", Color.yellow }, { "grey", Color.gray }, { "gray", Color.gray }, { "clear", Color.clear } };
            if (htmlString[0] != '#') return names.TryGetValue(htmlString.ToLowerInvariant(), out color);
            var hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(ch => new string(ch, 2)));
            uint v;
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out v)) return false;
            if (hex.Length == 6) v = (v << 8) | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        public AnimationClip() { length = 1f; }
    }

    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
        public Keyframe(float time, float value) : this() { this.time = time; this.value = value; }
        public Keyframe(float time, float value, float inTangent, float outTangent) : this(time, value) { this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }
        // Cubic Hermite between keys (their out/in tangents), held at the ends.
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                {
                    var a = keys[i - 1]; var b = keys[i];
                    float dt = b.time - a.time;
                    if (dt == 0f) return b.value;
                    float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
                    return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
                }
            return keys[keys.Length - 1].value;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal Func<AssetBundle> load;
        public AssetBundle assetBundle { get; internal set; }
        /// <summary>
        /// The bundle loads synchronously on the first poll, whereas Unity loads it in the
        /// background over several frames.
        /// </summary>
        internal override bool Poll() { assetBundle = load(); Complete(); return true; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Func<Object[]> load;
        Object[] loaded = new Object[0];
        public Object asset { get { return loaded.FirstOrDefault(); } }
        public Object[] allAssets { get { return loaded; } }
        internal override bool Poll() { loaded = load(); Complete(); return true; }
    }

    // Stand-in bundle format: header bytes (skipped by the offset), then a zip with one entry per asset, named by its lower-case asset path.
    public sealed class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path) { return LoadFromFile(path, 0, 0); }
        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path, crc, 0); }
        /// <summary>
        /// crc is never checked and the data is read as a zip archive rather than Unity's own
        /// bundle format, whereas Unity rejects a bundle whose contents do not match a nonzero crc.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            try
            {
                var bytes = File.ReadAllBytes(path);
                var ab = new AssetBundle { name = Path.GetFileName(path) };
                using (var zip = new ZipFile(new MemoryStream(bytes, (int)offset, bytes.Length - (int)offset)))
                    foreach (ZipEntry e in zip)
                        if (e.IsFile)
                            using (var s = zip.GetInputStream(e))
                            {
                                var ms = new MemoryStream();
                                s.CopyTo(ms);
                                ab.entries[e.Name.ToLowerInvariant()] = ms.ToArray();
                            }
                return ab;
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to open archive file: " + path + " (" + e.Message + ")");
                return null;
            }
        }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return LoadFromFileAsync(path, 0, 0); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) { return LoadFromFileAsync(path, crc, 0); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset)
        {
            var r = new AssetBundleCreateRequest { load = () => LoadFromFile(path, crc, offset) };
            EngineLoop.operations.Add(r);
            return r;
        }

        public string[] GetAllAssetNames() { return entries.Keys.ToArray(); }
        public bool Contains(string name) { return Find(name) != null; }

        // By full path, or by file name without extension.
        string Find(string name)
        {
            var n = name.ToLowerInvariant();
            if (entries.ContainsKey(n)) return n;
            return entries.Keys.FirstOrDefault(k => Path.GetFileNameWithoutExtension(k) == n || Path.GetFileName(k) == n);
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public Object LoadAsset(string name, Type type)
        {
            var key = Find(name);
            if (key == null) return null;
            Object o;
            if (!loaded.TryGetValue(key + "|" + type.FullName, out o) || !o)
                loaded[key + "|" + type.FullName] = o = MakeAsset(Path.GetFileNameWithoutExtension(key), Path.GetExtension(key), entries[key], type);
            return o;
        }
        public Object[] LoadAssetWithSubAssets(string name) { return LoadAssetWithSubAssets(name, typeof(Object)); }
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object { return LoadAssetWithSubAssets(name, typeof(T)).Cast<T>().ToArray(); }
        /// <summary>
        /// Only the main asset is returned here, whereas Unity also returns its sub-assets, such as
        /// the sprites cut from a texture.
        /// </summary>
        public Object[] LoadAssetWithSubAssets(string name, Type type) { var o = LoadAsset(name, type); return o == null ? new Object[0] : new[] { o }; }

        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return Request(() => { var o = LoadAsset(name, type); return o == null ? new Object[0] : new[] { o }; }); }
        public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name) { return LoadAssetWithSubAssetsAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) { return LoadAssetWithSubAssetsAsync(name, typeof(T)); }
        public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name, Type type) { return Request(() => LoadAssetWithSubAssets(name, type)); }
        static AssetBundleRequest Request(Func<Object[]> load)
        {
            var r = new AssetBundleRequest { load = load };
            EngineLoop.operations.Add(r);
            return r;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var o in loaded.Values) if (o) EngineLoop.DestroyNow(o);
            loaded.Clear(); entries.Clear(); destroyed = true;
        }

        // Turns an asset file's bytes into an object of the asked type: text, a decoded PNG, or a blank placeholder named after the asset (a prefab filled by the builder registered for it).
        internal static Object MakeAsset(string name, string extension, byte[] bytes, Type type)
        {
            extension = extension.ToLowerInvariant();
            if (type == typeof(Object) || type == typeof(Texture))
                type = extension == ".png" ? typeof(Texture2D) : extension == ".prefab" ? typeof(GameObject) : extension == ".mp3" || extension == ".ogg" || extension == ".wav" ? typeof(AudioClip)
                    : extension == ".anim" ? typeof(AnimationClip) : typeof(TextAsset);
            Object o;
            if (type == typeof(TextAsset)) o = new TextAsset(bytes);
            else if (extension == ".png" && (type == typeof(Texture2D) || type == typeof(Sprite)))
            {
                var tex = new Texture2D(2, 2) { name = name };
                if (!tex.LoadImage(bytes)) return null;
                o = type == typeof(Sprite) ? (Object)Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : tex;
            }
            else if (type == typeof(GameObject)) { o = new GameObject(name, false) { isAsset = true }; EngineLoop.BuildPrefab((GameObject)o); }
            else
            {
                // A type that does not fit the file still gets an empty instance here, whereas
                // Unity's LoadAsset returns null when the asset is not of the requested type.
                try { o = (Object)Activator.CreateInstance(type, true); }
                catch (MissingMethodException) { o = (Object)FormatterServices.GetUninitializedObject(type); }
            }
            o.name = name;
            return o;
        }
    }
}
