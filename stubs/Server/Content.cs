// Stand-in for the game's content build: turns plain files into the asset bundles and script packs that the upgrade server serves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace Servers
{
    /// <summary>
    /// Writes <c>&lt;content&gt;/bundles/&lt;bundle name&gt;</c> for every bundle that UpgradeMgr.FinishPro loads, in the
    /// engine stand-in's format (32 header bytes, then a zip with one entry per asset, named by its lower-case asset path).
    /// Script bundles <c>script/&lt;x&gt;.ab</c> hold one script pack <c>assets/modular/script/&lt;x&gt;.bytes</c> made from the
    /// Lua files of the program's <c>Modular/</c> folder and of <c>&lt;content&gt;/lua/</c> (which wins): top-level files go
    /// to <c>script/main.ab</c>, files under <c>&lt;x&gt;/</c> to <c>script/&lt;x&gt;.ab</c> (x one of FinishPro's script bundles), each named by its module
    /// ("x.y" for x/y.lua). The other bundles hold the assets listed in <see cref="Assets"/>.
    /// The same files give the same bytes, so a bundle's CRC changes only when its sources do.
    /// </summary>
    public static class Content
    {
        static readonly string[] Scripts = { "configentity", "frame", "main", "modules", "platform", "skins", "games_slot", "games_challenge", "games_cave" };

        /// <summary>Bundle name, then its assets: a PNG for .png, the asset's path as its bytes for anything else.</summary>
        public static readonly Dictionary<string, string[]> Assets = new Dictionary<string, string[]>
        {
            { "main/res/view/public_res.ab", new[] { "assets/modular/main/res/view/public/icon.png", "assets/modular/main/res/view/public/plane.fbx" } },
            { "main/res/view/public_pfb.ab", new[] { "assets/modular/main/res/view/public/itemview.prefab" } },
            { "platform/res/audio_res.ab", new[] { "assets/modular/platform/res/audio/click.mp3" } },
            { "platform/res/font_res.ab", new[] { "assets/modular/platform/res/font/main.ttf" } },
            { "platform/res/shaders_res.ab", new[] { "assets/modular/platform/res/shaders/ui.shader" } },
            { "platform/res/view/base_res.ab", new[] { "assets/modular/platform/res/view/base/bg.png" } },
            { "platform/res/view/system_pfb.ab", new[] { "assets/modular/platform/res/view/system/loadinglayer.prefab" } },
            { "platform/res/view/system_res.ab", new[] { "assets/modular/platform/res/view/system/loading.png" } },
            { "scene/gamescene.ab", new[] { "assets/modular/scene/gamescene.unity" } },
            { "scene/gameshakescene.ab", new[] { "assets/modular/scene/gameshakescene.unity" } },
            { "scene/loginscene.ab", new[] { "assets/modular/scene/loginscene.unity" } },
            { "scene/mainscene.ab", new[] { "assets/modular/scene/mainscene.unity" } },
            { "modules/public_res.ab", new[] { "assets/modular/modules/public/frame.png" } },
            { "modules/public_pfb.ab", new[] { "assets/modular/modules/public/tipview.prefab" } },
            { "skins/default/res/audio_res.ab", new[] { "assets/modular/skins/default/res/audio/bgm.mp3" } },
            { "skins/default/res/upgrade_res.ab", new[] { "assets/modular/skins/default/res/upgrade/upgradebg.png" } },
            { "skins/default/res/upgrade_pfb.ab", new[] { "assets/modular/skins/default/res/upgrade/upgradebglayer.prefab" } },
            { "skins/default/res/login_res.ab", new[] { "assets/modular/skins/default/res/login/loginbg.png" } },
            { "skins/default/res/login_pfb.ab", new[] { "assets/modular/skins/default/res/login/loginview.prefab" } },
            { "upgrade/downloadlayer_res.ab", new[] { "assets/modular/upgrade/downloadlayer/probar.png" } },
            { "upgrade/downloadlayer_pfb.ab", new[] { "assets/modular/upgrade/downloadlayer/downloadlayer.prefab" } },
        };

        /// <summary>A 2x2 RGBA PNG: red and green on its first (top) row, blue and white below.</summary>
        public static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAYAAABytg0kAAAAEklEQVR42mP4z8DwHwyBNBgAAEnICfcD2WTxAAAAAElFTkSuQmCC");

        /// <summary>Builds every bundle into <c>&lt;contentDir&gt;/bundles/</c>; without assets, only the script bundles.</summary>
        public static void Build(string contentDir, bool assets = true)
        {
            var lua = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
            foreach (string root in new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Modular"), Path.Combine(contentDir, "lua") })
                if (Directory.Exists(root))
                    foreach (string f in Directory.GetFiles(root, "*.lua", SearchOption.AllDirectories))
                        lua[f.Substring(root.Length + 1, f.Length - root.Length - 5).Replace('\\', '/')] = File.ReadAllBytes(f);
            foreach (string s in Scripts)
            {
                var pack = lua.Where(kv => s == "main" ? !kv.Key.Contains("/") : kv.Key.StartsWith(s + "/")).ToDictionary(kv => kv.Key.Replace('/', '.'), kv => kv.Value);
                Write(contentDir, "script/" + s + ".ab", new Dictionary<string, byte[]> { { "assets/modular/script/" + s + ".bytes", ScriptPack(pack) } });
            }
            if (assets)
                foreach (var b in Assets)
                    Write(contentDir, b.Key, b.Value.ToDictionary(a => a, a => a.EndsWith(".png") ? Png : Encoding.UTF8.GetBytes(a)));
            Console.WriteLine("[content] {0} bundles, {1} Lua files", Scripts.Length + (assets ? Assets.Count : 0), lua.Count);
        }

        static void Write(string contentDir, string name, Dictionary<string, byte[]> assets)
        {
            string path = Path.Combine(contentDir, "bundles", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Bundle(assets));
        }

        /// <summary>A bundle file: 32 header bytes, then a zip of the assets in name order (fixed entry times).</summary>
        public static byte[] Bundle(IDictionary<string, byte[]> assets)
        {
            MemoryStream ms = new MemoryStream();
            ms.Write(Encoding.ASCII.GetBytes("bundle".PadRight(32, '\0')), 0, 32);
            using (ZipOutputStream zip = new ZipOutputStream(ms))
                foreach (var a in assets.OrderBy(a => a.Key, StringComparer.Ordinal))
                {
                    zip.PutNextEntry(new ZipEntry(a.Key) { DateTime = new DateTime(2020, 1, 1), Size = a.Value.Length });
                    zip.Write(a.Value, 0, a.Value.Length);
                    zip.CloseEntry();
                }
            return ms.ToArray();
        }

        /// <summary>The script pack ResourceMgr reads: file count, then per file its name and content, each led by a little-endian int32 length.</summary>
        public static byte[] ScriptPack(IDictionary<string, byte[]> files)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(files.Count);
            foreach (var f in files.OrderBy(f => f.Key, StringComparer.Ordinal))
            {
                byte[] name = Encoding.UTF8.GetBytes(f.Key);
                w.Write(name.Length);
                w.Write(name);
                w.Write(f.Value.Length);
                w.Write(f.Value);
            }
            return ms.ToArray();
        }
    }
}
