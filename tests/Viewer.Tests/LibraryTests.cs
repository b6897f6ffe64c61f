using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Player;
using UnityEngine;
using Xunit;

namespace Viewer.Tests
{
    /// <summary>The model library: scan patterns, the root scan and its trees, selecting models,
    /// motions and packages, dropping files, playing all models, and the file organizer.</summary>
    public class LibraryTests
    {
        // A model library: two Spine models (hero.json 3.8, knight.json 4.2), a Live2D model with a
        // motion and a sound its settings do not name, an .lpk collection of two costumes and a .wpk.
        static string Library(bool packages = true)
        {
            var root = Path.Combine(Path.GetDirectoryName(Play.Data("spine/3.8")), "models");
            Directory.CreateDirectory(Path.Combine(root, "spine"));
            Directory.Move(Play.Data("spine/3.8"), Path.Combine(root, "spine", "hero38"));
            var knight = Path.Combine(root, "spine", "hero42");
            Directory.Move(Play.Data("spine/4.2"), knight);
            File.Move(Path.Combine(knight, "hero.json"), Path.Combine(knight, "knight.json"));
            File.Move(Path.Combine(knight, "hero.atlas"), Path.Combine(knight, "knight.atlas"));
            var live2d = Path.Combine(root, "live2d", "sample");
            Directory.CreateDirectory(Path.GetDirectoryName(live2d));
            Directory.Move(Play.Data("live2d"), live2d);
            File.Copy(Path.Combine(live2d, "motions", "idle_00.mtn"), Path.Combine(live2d, "motions", "extra_00.mtn"));
            File.Copy(Path.Combine(live2d, "sounds", "tap_00.wav"), Path.Combine(live2d, "sounds", "extra.wav"));
            if (packages)
            {
                Directory.CreateDirectory(Path.Combine(root, "pkg"));
                File.WriteAllBytes(Path.Combine(root, "pkg", "sample.lpk"), Lpk("", "201_1", "201_2"));
                Directory.CreateDirectory(Path.Combine(root, "wpk"));
                File.WriteAllBytes(Path.Combine(root, "wpk", "single.wpk"), Zip(
                    ("project.json", Encoding.UTF8.GetBytes("{\"type\":\"live2d\",\"file\":\"inner.lpk\"}")),
                    ("inner.lpk", Lpk("", "301"))));
            }
            return root;
        }

        // An .lpk of the Live2D test model: its files, a character config, and one model JSON entry
        // per costume (the first with every motion group, the others with "tap" only).
        static byte[] Lpk(string encrypt, params string[] costumes)
        {
            var source = Play.Data("live2d");
            var entries = Directory.GetFiles(source, "*", SearchOption.AllDirectories)
                .Select(f => (Path.GetRelativePath(source, f).Replace('\\', '/'), File.ReadAllBytes(f))).ToList();
            var json = JObject.Parse(File.ReadAllText(Path.Combine(source, "sample.model.json")));
            var costumeList = new JArray();
            for (int i = 0; i < costumes.Length; i++)
            {
                if (i == 1) ((JObject)json["motions"]).Remove("idle");
                entries.Add(($"c{i}.bin", Encoding.UTF8.GetBytes(json.ToString())));
                costumeList.Add(new JObject { ["name"] = costumes[i], ["path"] = $"c{i}.bin" });
            }
            var cfg = new JObject { ["type"] = "STD2_0", ["encrypt"] = encrypt, ["list"] = new JArray { new JObject { ["character"] = "201", ["costume"] = costumeList } } };
            entries.Add(("config.mlve", Encoding.UTF8.GetBytes(cfg.ToString())));
            return Zip(entries.ToArray());
        }

        static byte[] Zip(params (string name, byte[] data)[] entries)
        {
            using var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                foreach (var (name, data) in entries)
                    using (var s = zip.CreateEntry(name).Open()) s.Write(data);
            return stream.ToArray();
        }

        static string Scan(string folder) => $"call ConfigController ConfigController.OnSelectRootFolder NFD_OKAY \"{folder}\" null";

        static List<string> Texts(string path)
            => Session.Find(path).GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text).ToList();

        // Job 1: a preset and a pattern of one's own are listed and handed to ConfigController.
        [Fact]
        public void ScanPatternsAreListedAndHandedOn()
        {
            var play = new Play();
            play.Run("toggle Scanner/Spine on", "type Scanner/ScanInput *.skel.txt", "type Scanner/RenameInput *.skel", "click Scanner/Add");
            Assert.Equal(new[] { "*.skel", "*.skel.bytes", "*.json", "*.skel.txt" }, Texts("Scanner/ScanList/Content"));
            Assert.Equal(new[] { "*.skel", "*.skel.bytes", "*.json", "*.skel.txt" }, ConfigController.Instance.allowedStrings);
            Assert.Equal("*.skel", ConfigController.Instance.renameStrings[3]);
            play.Run("toggle Scanner/LPK on");
            Assert.Equal(new[] { "*.lpk", "*.wpk" }, ConfigController.Instance.allowedStrings);
        }

        // A rename typed after a preset pairs with its own pattern, not with the preset's first one.
        [Fact]
        public void RenameAfterPresetRenamesOnlyItsPattern()
        {
            var play = new Play();
            var root = Library();
            File.WriteAllText(Path.Combine(root, "spine", "hero38", "extra.skel.txt"), "x");
            play.Run("toggle Scanner/LPK on", "type Scanner/ScanInput *.skel.txt", "type Scanner/RenameInput *.skel", "click Scanner/Add", Scan(root));
            Assert.True(File.Exists(Path.Combine(root, "pkg", "sample.lpk")));
            Assert.True(File.Exists(Path.Combine(root, "spine", "hero38", "extra.skel")));
        }

        // Cleared patterns reach ConfigController, whose scan then takes every kind of model.
        [Fact]
        public void ClearedPatternsScanEveryKind()
        {
            var play = new Play();
            var root = Library();
            play.Run("toggle Scanner/LPK on", "click Scanner/Clear", Scan(root));
            Assert.Empty(Texts("Scanner/ScanList/Content"));
            Assert.Empty(ConfigController.Instance.allowedStrings);
            Assert.Contains(ConfigController.Instance.config.modelConfigs, m => m.mocFile.EndsWith("knight.json"));
        }

        // Job 2: the model tree lists each model under its folders with its type's icon.
        [Fact]
        public void RootScanFillsModelTree()
        {
            var play = new Play();
            var root = Library();
            bool finished = false;
            ConfigController.Instance.OnScanRootFininshed += () => finished = true;
            var shown = play.Run(Scan(root), "show Library/ModelTree");
            Assert.True(finished);
            Assert.Contains("  hero38\n    TogImg\n    Text \"hero38\"\n  hero.json\n    TogImg <spineJson>\n    Text \"hero\"\n", shown);
            Assert.Contains("  sample.moc\n    TogImg <live2d>\n    Text \"sample\"\n", shown);
            Assert.Contains("  sample.lpk\n    TogImg <lpk>\n", shown);
            Assert.Contains("  single.wpk\n    TogImg <lpk>\n", shown);
        }

        // Job 3: a Spine model loads; a Live2D model loads and lists its motions and other files.
        [Fact]
        public void SelectingModelsLoadsThem()
        {
            var play = new Play();
            var root = Library(false);
            play.Run(Scan(root), "click ModelTree/knight.json", "wait 1");
            Assert.Equal(1f, SpineCreateControl.Instance.process);
            Assert.EndsWith("knight.json", SpineCreateControl.Instance.curSkelPath);
            Assert.True(SpineCreateControl.Instance.curControl.loaded);
            // The role config that the load wrote beside the model is no model of the next scan.
            Assert.True(File.Exists(Path.Combine(root, "spine", "hero42", "knight.cfg.json")));
            play.Run(Scan(root));
            Assert.DoesNotContain(ConfigController.Instance.config.modelConfigs, m => m.mocFile.EndsWith("cfg.json"));

            play.Run("click ModelTree/sample.moc");
            Assert.NotNull(LAppModelProxy5.Instance.GetModel()?.GetLive2DModelUnity());
            Assert.Equal(new[] { "motion_idle", "idle_00", "motion_tap", "tap_00", "--otherMotion", "extra_00", "--otherSound", "extra" },
                Texts("Library/RelatedFileTree").Where(t => t != "").ToArray());
        }

        // Job 4: a node with a motion, a voice and a caption plays and shows all three.
        [Fact]
        public void SelectingMotionNodePlaysMotionVoiceAndCaption()
        {
            var play = new Play();
            play.Run(Scan(Library(false)), "click ModelTree/sample.moc", "click RelatedFileTree/tap_00", "wait 0.5");
            Assert.Equal("Hello there", Session.Find("Canvas/Dialogue").GetComponent<UnityEngine.UI.Text>().text);
            var voice = LAppModelProxy5.Instance.GetComponent<AudioSource>();
            Assert.True(voice.isPlaying);
            Assert.Equal("tap_00\n  TogImg <anim>\n  Text \"tap_00\"\n  Icon1 <sound>\n  Icon2 <text>\n", play.Run("show RelatedFileTree/tap_00"));
            // The tap motion opens the mouth; the idle motion does not move it.
            Assert.True(LAppModelProxy5.Instance.GetModel().GetLive2DModelUnity().getParamFloat("PARAM_MOUTH_OPEN_Y") > 0.3f);
        }

        // Job 5: an .lpk collection lists its entries; an entry loads; unpack writes its files.
        [Fact]
        public void PackageCollectionListsEntriesAndUnpacks()
        {
            Session.PutStubsOnPath();
            var play = new Play();
            var root = Library();
            Assert.False(Session.Find("Library/UnpackLpk").activeSelf);
            play.Run(Scan(Path.Combine(root, "pkg")), "click ModelTree/sample.lpk", "wait 0.1");
            Assert.Equal(new[] { "201_1", "201_2" }, Texts("Library/PackageTree"));
            play.Run("click PackageTree/201_2");
            Assert.NotNull(LAppModelProxy5.Instance.GetModel()?.GetLive2DModelUnity());
            Assert.Equal(new[] { "MotionG_tap", "tap_00" }, Texts("Library/RelatedFileTree").Where(t => t != "").ToArray());

            play.Run("click Library/UnpackLpk", "wait 0.1");
            var unpacked = Path.Combine(root, "pkg", "sample");
            Assert.True(File.Exists(Path.Combine(unpacked, "201_1.model.json")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(root, "live2d", "sample", "sample.moc")), File.ReadAllBytes(Path.Combine(unpacked, "sample.moc")));
            Assert.True(File.Exists(Path.Combine(unpacked, "sounds", "tap_00.wav")));
        }

        // A .wpk holding one package shows that package's model at once, with no entry tree.
        [Fact]
        public void WpkShowsItsOnlyEntry()
        {
            var play = new Play();
            play.Run(Scan(Path.Combine(Library(), "wpk")), "click ModelTree/single.wpk", "wait 0.1");
            Assert.False(Session.Find("Library/PackageTree").activeInHierarchy);
            Assert.Equal(new[] { "MotionG_idle", "idle_00", "MotionG_tap", "tap_00" }, Texts("Library/RelatedFileTree").Where(t => t != "").ToArray());
            Assert.NotNull(LAppModelProxy5.Instance.GetModel()?.GetLive2DModelUnity());
        }

        // An encrypted package is refused with a message, and its progress still ends.
        [Fact]
        public void EncryptedPackageIsRefused()
        {
            var play = new Play();
            var folder = Path.Combine(Library(false), "pkg");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "locked.lpk"), Lpk("true", "a"));
            play.Run(Scan(folder), "click ModelTree/locked.lpk", "wait 0.1");
            Assert.Contains(Texts("LogList/Content"), t => t.StartsWith("Encrypted package"));
            Assert.Equal(1f, ConfigController.Instance.config.GetLpkLoderProces());
            Assert.Null(LAppModelProxy5.Instance.GetModel());
        }

        // Job 6: a dropped folder is scanned, a dropped model file is added and selected as a click
        // on its tree row selects it (a Live2D model lists its related files, a package opens); the
        // drop still works after the window's library was hidden and shown again.
        [Fact]
        public void DroppedFolderAndFileAreTaken()
        {
            var play = new Play();
            var root = Library(false);
            play.Run($"drop \"{Path.Combine(root, "spine")}\"");
            Assert.Equal(2, ConfigController.Instance.config.modelConfigs.Length);
            var library = Session.Find("Library");
            library.SetActive(false);
            library.SetActive(true);
            var shown = play.Run($"drop \"{Path.Combine(root, "live2d", "sample", "sample.moc")}\"");
            Assert.DoesNotContain("nothing takes", shown);
            Assert.Equal(3, ConfigController.Instance.config.modelConfigs.Length);
            Assert.NotNull(LAppModelProxy5.Instance.GetModel()?.GetLive2DModelUnity());
            Assert.Contains("tap_00", Texts("Library/RelatedFileTree"));
            var lpk = Path.Combine(root, "sample.lpk");
            File.WriteAllBytes(lpk, Lpk("", "201_1", "201_2"));
            play.Run($"drop \"{lpk}\"", "wait 0.1");
            Assert.Equal(new[] { "201_1", "201_2" }, Texts("Library/PackageTree"));
        }

        // Job 7: play all loads each Spine model in turn and plays all its animations; Live2D
        // models, packages and JSONs that are no skeleton are passed over.
        [Fact]
        public void PlayAllPlaysEachSpineModel()
        {
            var play = new Play();
            play.Run(Scan(Library()), "click Library/PlayAll");
            var seen = new List<string>();
            for (int i = 0; i < 400 && !(seen.Count == 2 && SpineCreateControl.Instance.IsAllAnimsFinished()); i++)
            {
                play.Run("wait 0.03");
                var path = SpineCreateControl.Instance.curSkelPath;
                if (SpineCreateControl.Instance.process >= 1 && path != null && !seen.Contains(path)) seen.Add(path);
            }
            Assert.Equal(new[] { "hero.json", "knight.json" }, seen.Select(Path.GetFileName));
            Assert.True(SpineCreateControl.Instance.IsAllAnimsFinished());
        }

        // Job 8: the organizer previews the grouping, then Done moves the files into
        // <out>/<first part>/<first part>_<second part>/; a file that two patterns match is
        // listed and moved once.
        [Fact]
        public void OrganizerPreviewsAndMovesFiles()
        {
            var play = new Play();
            var folder = Path.Combine(Path.GetDirectoryName(Play.Data("spine/3.8")), "in");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            foreach (var name in new[] { "115166_02_a.png", "115166_03_a.png", "200001_01_a.png", "sub/115166_03_c.png" })
                File.WriteAllText(Path.Combine(folder, name), name);
            var output = Path.GetFullPath(Path.Combine(folder, "..", "out"));
            play.Run("type Organizer/AllowedInput *.png", "type Organizer/SplitInput _", $"type Organizer/OutputInput \"{output}\"",
                $"call Organizer FileOrganizer.OnSelectRootFolder NFD_OKAY \"{folder}\" null");
            Assert.True(play.Until(() => Session.Find("Organizer/ResultTree").transform.childCount > 1));
            Assert.Equal(new[] { "115166", "115166_02", "115166_02_a.png", "115166_03", "115166_03_a.png", "115166_03_c.png", "200001", "200001_01", "200001_01_a.png" },
                Texts("Organizer/ResultTree").Where(t => t != "").OrderBy(t => t, StringComparer.Ordinal));
            play.Run("click Organizer/Done");
            Assert.True(File.Exists(Path.Combine(output, "115166", "115166_03", "115166_03_c.png")));
            Assert.True(File.Exists(Path.Combine(output, "200001", "200001_01", "200001_01_a.png")));
            Assert.False(File.Exists(Path.Combine(folder, "115166_02_a.png")));
        }

        // With the one default separator, the text after it names the second folder.
        [Fact]
        public void OrganizerDefaultSeparatorKeepsLastPart()
        {
            var play = new Play();
            var folder = Path.Combine(Path.GetDirectoryName(Play.Data("spine/3.8")), "in");
            Directory.CreateDirectory(folder);
            foreach (var name in new[] { "115166_02.png", "115166_03.png" })
                File.WriteAllText(Path.Combine(folder, name), name);
            var output = Path.GetFullPath(Path.Combine(folder, "..", "out"));
            play.Run($"type Organizer/OutputInput \"{output}\"", $"call Organizer FileOrganizer.OnSelectRootFolder NFD_OKAY \"{folder}\" null");
            Assert.True(play.Until(() => Session.Find("Organizer/ResultTree").transform.childCount > 1));
            play.Run("click Organizer/Done");
            Assert.True(File.Exists(Path.Combine(output, "115166", "115166_02", "115166_02.png")));
            Assert.True(File.Exists(Path.Combine(output, "115166", "115166_03", "115166_03.png")));
        }

        // A folder that is not there gives a message instead of a scan that never ends.
        [Fact]
        public void OrganizerReportsMissingFolder()
        {
            var play = new Play();
            play.Run("call Organizer FileOrganizer.OnSelectRootFolder NFD_OKAY /no/such/folder null");
            Assert.True(play.Until(() => Texts("LogList/Content").Contains("Scan failed: /no/such/folder")));
        }
    }
}
