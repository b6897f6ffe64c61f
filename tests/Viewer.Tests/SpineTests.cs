/*
 * Loads a test hero skeleton under each Spine runtime version and checks what the viewer builds
 * from it: the animation and skin lists, the track that plays, its layer and bounds, and the
 * messages failed loads write to the log. Skeletons come from fresh copies of Data/spine/VERSION,
 * so tests may rename, rewrite or delete the files freely. Models load either through
 * SpineCreateControl.LoadSpine from a Player line or through ModelManager's queue, and each path
 * then waits until the load reports done. Anim is typed dynamic because each version's
 * SkeletonAnimation is a different type, so its members are looked up at run time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Viewer.Tests
{
    public class SpineTests
    {
        /// <summary>
        /// The singleton the Player scene creates; its curControl is the controller of the model
        /// shown last.
        /// </summary>
        static SpineCreateControl Spine => SpineCreateControl.Instance;

        // A fresh copy of Data/spine/VERSION (hero.json, hero.atlas, hero.png); returns the skeleton's path.
        static string Hero(string version) => Path.Combine(Play.Data("spine/" + version), "hero.json");

        // The same skeleton named knight (knight.json, knight.atlas, hero.png).
        static string Knight(string version)
        {
            // Only the skeleton and the atlas are renamed; the atlas still names its page
            // hero.png, so the texture keeps that name.
            var dir = Play.Data("spine/" + version);
            File.Move(Path.Combine(dir, "hero.json"), Path.Combine(dir, "knight.json"));
            File.Move(Path.Combine(dir, "hero.atlas"), Path.Combine(dir, "knight.atlas"));
            return Path.Combine(dir, "knight.json");
        }

        // Loads the skeleton from the Player as a bound button does; 2.1 loads in the background.
        static SpineControlBase Load(Play play, string skeleton)
        {
            play.Run($"call SpineCreateControl SpineCreateControl.LoadSpine {skeleton}");
            // Until keeps running frames with real pauses until curControl is set and reports
            // loaded; it gives up after 10 s, which fails the assert.
            Assert.True(play.Until(() => Spine.curControl != null && Spine.curControl.loaded));
            return Spine.curControl;
        }

        // The model's SkeletonAnimation, of whichever runtime version.
        static dynamic Anim(SpineControlBase control) => control.curSpineAnimTF.GetComponent("SkeletonAnimation");

        /// <summary>
        /// Null when the track holds no entry; the ?. keeps an empty track from throwing.
        /// </summary>
        static string Track(SpineControlBase control, int track) => Anim(control).state.GetCurrent(track)?.Animation.Name;

        static Bounds Bounds(SpineControlBase control) => control.curSpineAnimTF.GetComponent<MeshRenderer>().bounds;

        // The model's bounds in the main camera's viewport (0 to 1 inside the view).
        static (Vector3 min, Vector3 max) Viewport(SpineControlBase control)
            => (Camera.main.WorldToViewportPoint(Bounds(control).min), Camera.main.WorldToViewportPoint(Bounds(control).max));

        /// <summary>
        /// Run returns only what this show printed, so each call gets the whole log list anew.
        /// </summary>
        static string Log(Play play) => play.Run("show LogList");

        // Loads through ModelManager's queue, as the library does.
        static SpineControlBase Enter(Play play, string skeleton, bool isAdd)
        {
            // With isAdd true the model joins those already loaded; with false it replaces them,
            // as the replace test shows with a single entry.
            ModelManager.Instance.LoadModel_EnterQueue(skeleton, null, isAdd);
            Assert.True(play.Until(() => !ModelManager.Instance.isLoading));
            // The queue being idle comes first; the 0.6 s of frames after it runs before
            // curControl is read.
            play.Run("wait 0.6");
            return ModelManager.Instance.curControl;
        }

        [Theory]
        [InlineData("2.1")]
        [InlineData("3.0")]
        [InlineData("3.4")]
        [InlineData("3.5")]
        [InlineData("3.6")]
        [InlineData("3.7")]
        [InlineData("3.8")]
        [InlineData("4.0")]
        [InlineData("4.1")]
        [InlineData("4.2")]
        public void LoadsEachVersionWithListsFirstAnimationAndModelInView(string version)
        {
            var play = new Play();
            var control = Load(play, Hero(version));
            play.Run("wait 0.1");

            Assert.Equal(new[] { "idle", "walk" }, control.anims2);
            Assert.Equal(new[] { "default", "alt" }, control.skins2);
            Assert.Equal(new[] { "idle", "walk" }, Spine.anims2);
            // GetVersion begins with "Spine:" and the version, nine characters for an X.Y version:
            // "Spine:" is six and "3.8" is three.
            Assert.Equal("Spine:" + version, Spine.GetVersion().Substring(0, 9));
            Assert.Equal("idle", Track(control, 0));
            // The model is put on the Tap layer.
            Assert.Equal(LayerMask.NameToLayer("Tap"), control.curSpineAnimTF.gameObject.layer);
            Assert.True(Bounds(control).size.y > 0);
            var (min, max) = Viewport(control);
            // Viewport coordinates from 0 to 1 on both axes for both corners mean the whole mesh
            // is on screen; on failure the message prints both corners.
            Assert.True(min.x >= 0 && min.y >= 0 && max.x <= 1 && max.y <= 1, $"{min} {max}");

            // A skeleton without animations loads too, playing none, looped or not.
            var still = Hero(version);
            var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(still));
            json.Remove("animations");
            File.WriteAllText(still, json.ToString());
            control = Load(play, still);
            Assert.Empty(control.anims2);
            // Turning looping on with no animation to loop must not throw; reaching the end of the
            // test is the check.
            control.SetSingleLoop(true);
        }

        [Fact]
        public void FailedLoadsAreLoggedAndAddNoModel()
        {
            var play = new Play();
            var dir = Play.Data("spine/3.0");
            var unsupported = Path.Combine(dir, "old.json");
            // Only the version text changes, to 3.1.08, and the atlas is copied beside the file,
            // so the version alone stops the load.
            File.WriteAllText(unsupported, File.ReadAllText(Path.Combine(dir, "hero.json")).Replace("\"3.0.10\"", "\"3.1.08\""));
            File.Copy(Path.Combine(dir, "hero.atlas"), Path.Combine(dir, "old.atlas"));
            play.Run($"call SpineCreateControl SpineCreateControl.LoadSpine {unsupported}");
            Assert.Contains("Spine 3.1.08 is not supported", Log(play));

            // Binary skeletons: the stand-in reads the version header only.
            var binary = Path.Combine(dir, "hero.skel");
            // A .skel file of eight zero bytes, a length byte and a version text; the load refuses
            // it, logs a hint to export JSON, and keeps no controller.
            File.WriteAllBytes(binary, new byte[8].Concat(new byte[] { 7 }).Concat("4.2.43"u8.ToArray()).ToArray());
            play.Run($"call SpineCreateControl SpineCreateControl.LoadSpine {binary}");
            Assert.Contains("export the skeleton as JSON", Log(play));
            Assert.Empty(Spine.ControllerDict);

            File.Delete(Path.Combine(dir, "hero.atlas"));
            play.Run($"call SpineCreateControl SpineCreateControl.LoadSpine {Path.Combine(dir, "hero.json")}");
            // With hero.atlas deleted, the logged path is hero.atlas.txt, a name the loader also
            // looks for.
            Assert.Contains("Atlas file not found: " + Path.Combine(dir, "hero.atlas.txt"), Log(play));
        }

        [Fact]
        public void ThumbnailQueueGoesOnAfterAFailedLoad()
        {
            var play = new Play();
            var dir = Play.Data("spine/3.0");
            var unsupported = Path.Combine(dir, "hero.json");
            // Version 2.0.0 makes this copy unsupported.
            File.WriteAllText(unsupported, File.ReadAllText(unsupported).Replace("\"3.0.10\"", "\"2.0.0\""));
            var done = new List<string>();
            Spine.EnterQueue(Path.Combine(dir, "missing.json"), () => done.Add("missing"));
            Spine.EnterQueue(unsupported, () => done.Add("old"));
            Spine.EnterQueue(Hero("3.8"), () => done.Add("hero"));
            // Until returns as soon as any callback has run, within 2 s. A single "hero" entry
            // then shows that the missing and the unsupported loads never called back, and the
            // queue still went on to the third.
            Assert.True(play.Until(() => done.Count > 0, 2));
            Assert.Equal(new[] { "hero" }, done);
            Assert.Empty(Spine.ControllerDict);
        }

        [Fact]
        public void AtlasBesideIsFoundWithOneMoreExtensionStripped()
        {
            var play = new Play();
            var dir = Play.Data("spine/3.8");
            // Beside hero.v2.json there is no hero.v2.atlas; stripping one more extension leads to
            // hero.atlas, and the log notes a deep scan.
            File.Move(Path.Combine(dir, "hero.json"), Path.Combine(dir, "hero.v2.json"));
            var control = Load(play, Path.Combine(dir, "hero.v2.json"));
            // The model's object is named after the skeleton file, full extension included.
            Assert.Equal("hero.v2.json", control.curSpineAnimTF.name);
            Assert.Contains("Try deep scanning", Log(play));
        }

        [Fact]
        public void PlaysPicksSkinSpeedLoopFlipSizeShaderAndShadows()
        {
            var play = new Play();
            var control = Load(play, Hero("4.2"));
            // PlayAnim plays walk with looping off, and SelectSkin applies alt.
            play.Run("call SpineCreateControl SpineCreateControl.PlayAnim walk", "call SpineCreateControl SpineCreateControl.SelectSkin alt");
            Assert.Equal("walk", Track(control, 0));
            Assert.False(Anim(control).state.GetCurrent(0).Loop);
            Assert.Equal("alt", (string)Anim(control).skeleton.Skin.Name);
            // Under alt the mesh is 1 high on each side of its center, to three decimals; the same
            // value after packing shows the skin stayed whole.
            Assert.Equal(1f, Bounds(control).extents.y, 3);
            // Packed into one texture, the picked skin stays whole in the data for a later pick.
            ((SpineCreateControl42)control).OptimizeSkin();
            play.Run("call SpineCreateControl SpineCreateControl.SelectSkin default", "call SpineCreateControl SpineCreateControl.SelectSkin alt");
            Assert.Equal(1f, Bounds(control).extents.y, 3);

            // Speed 2 sets timeScale to 2, while GetAnimDuration still reports walk's own 1.25 s.
            control.SetSpeed(2);
            Assert.Equal(2f, (float)Anim(control).timeScale);
            Assert.Equal(1.25f, control.GetAnimDuration("walk"));
            // Turning looping on keeps walk on track 0 and sets its entry's Loop.
            control.SetSingleLoop(true);
            Assert.Equal("walk", Track(control, 0));
            Assert.True(Anim(control).state.GetCurrent(0).Loop);

            // FlipX mirrors the model through a negative x scale.
            control.FlipX();
            Assert.Equal(-1f, control.curSpineAnimTF.localScale.x);
            control.FlipY();
            // SetSize 0 fits the model to the view: after a frame's wait its height spans 0.95 of
            // the viewport and sizeScale reads 0.
            control.SetSize(0);
            play.Run("wait 0.1");
            var (min, max) = Viewport(control);
            Assert.Equal(0.95f, max.y - min.y, 2);
            Assert.Equal(0f, Spine.sizeScale);
            // Fitting to the view drops both flips.
            Assert.True(control.curSpineAnimTF.localScale.x > 0 && control.curSpineAnimTF.localScale.y > 0, control.curSpineAnimTF.localScale.ToString());

            // The shader is checked by name, Spine/Skeleton Tint, and shadows switch casting on;
            // skin and animation are unchanged by the rebuild.
            play.Run("call SpineCreateControl SpineCreateControl.SelectShader \"Dark Circles\"", "call SpineCreateControl SpineCreateControl.SetShadows true");
            var renderer = control.curSpineAnimTF.GetComponent<MeshRenderer>();
            Assert.Equal("Spine/Skeleton Tint", renderer.sharedMaterial.shader.name);
            Assert.Equal(UnityEngine.Rendering.ShadowCastingMode.On, renderer.shadowCastingMode);
            Assert.Equal("alt", (string)Anim(control).skeleton.Skin.Name);
            Assert.Equal("walk", Track(control, 0));

            // The model rebuilt for a shader keeps the picked skin in the older runtimes too.
            foreach (var version in new[] { "2.1", "3.4" })
            {
                // The older runtimes rebuild the model for the shader; alt is picked before the
                // rebuild and must still be applied after it.
                control = Load(play, Hero(version));
                play.Run("call SpineCreateControl SpineCreateControl.SelectSkin alt", "call SpineCreateControl SpineCreateControl.SelectShader \"Dark Circles\"");
                Assert.Equal("alt", (string)Anim(control).skeleton.Skin.Name);
            }
        }

        [Fact]
        public void PlaysAllAnimationsOnceInOrder()
        {
            var play = new Play();
            var control = Load(play, Hero("3.4"));
            // Half a second in, idle plays; by 1.5 s walk plays and the run is not over; after 2.5
            // s more, near 4 s, all animations have finished.
            play.Run("call SpineCreateControl SpineCreateControl.PlayAllAnims", "wait 0.5");
            Assert.Equal("idle", Track(control, 0));
            play.Run("wait 1");
            Assert.Equal("walk", Track(control, 0));
            Assert.False(Spine.IsAllAnimsFinished());
            play.Run("wait 2.5");
            Assert.True(Spine.IsAllAnimsFinished());

            // Played all twice, each animation still plays in turn; then, with looping on, a picked animation loops.
            foreach (var version in new[] { "2.1", "3.4", "4.2" })
            {
                control = Load(play, Hero(version));
                control.SetSingleLoop(true);
                // The run is started twice in a row with looping on. By 1.5 s walk plays and the
                // run is not over; 2.5 s later it is over, and a PlayAnim after that loops.
                play.Run("call SpineCreateControl SpineCreateControl.PlayAllAnims", "call SpineCreateControl SpineCreateControl.PlayAllAnims", "wait 1.5");
                Assert.Equal("walk", Track(control, 0));
                Assert.False(Spine.IsAllAnimsFinished());
                play.Run("wait 2.5", "call SpineCreateControl SpineCreateControl.PlayAnim walk");
                Assert.True(Spine.IsAllAnimsFinished());
                Assert.True(Anim(control).state.GetCurrent(0).Loop);
            }
        }

        [Fact]
        public void CombinesSkinsOfTheMixBarsAndLayersAnimationsOnTracks()
        {
            var play = new Play();
            var control = Load(play, Hero("3.6"));
            // Each bar's GameObject holds one skin pick; the controller merges the picks into a
            // single skin named CombinedSkin.
            Spine.OnSwitchMixedSkinItem(new GameObject("Bar1"), "default");
            Spine.OnSwitchMixedSkinItem(new GameObject("Bar2"), "alt");
            play.Run("wait 0.1");
            Assert.Equal("CombinedSkin", (string)Anim(control).skeleton.Skin.Name);
            Assert.Equal(0.8f, Bounds(control).extents.x, 3);
            Assert.Equal(1f, Bounds(control).extents.y, 3);

            // List entry i goes on track i; "<Empty>" gives the runtime's empty animation, named
            // <empty>.
            control.CombineAnim(new List<string> { "walk", "<Empty>", "idle" });
            Assert.Equal("walk", Track(control, 0));
            Assert.Equal("<empty>", Track(control, 1));
            Assert.Equal("idle", Track(control, 2));

            // Every version's controller plays each entry on its own track and empties the track
            // of an "<Empty>" entry, which held walk (the older runtimes clear it).
            foreach (var version in new[] { "2.1", "3.0", "3.4", "3.5", "3.7", "3.8", "4.0", "4.1", "4.2" })
            {
                var other = Load(play, Hero(version));
                // The first call puts walk on track 1, so the second call's "<Empty>" on that
                // track has something to clear.
                other.CombineAnim(new List<string> { "idle", "walk" });
                other.CombineAnim(new List<string> { "walk", "<Empty>", "idle" });
                Assert.Equal("walk", Track(other, 0));
                // Either result is accepted, null for a cleared track or <empty> for an empty
                // entry, depending on the runtime.
                Assert.Contains(Track(other, 1), new[] { null, "<empty>" });
                Assert.Equal("idle", Track(other, 2));
            }
        }

        [Fact]
        public void SplitsIntoOnePartPerSlotAndUnfoldsAlongX()
        {
            var play = new Play();
            var control = Load(play, Hero("4.2"));
            // ModelToParts makes a part per slot, and the Unfold slider at 1 spreads them one unit
            // apart along x, the first part one unit left of the model.
            play.Run("call SpineCreateControl SpineCreateControl.ModelToParts", "slide Unfold 1");
            Assert.Equal(new[] { "cape", "body" }, control.partGos.Select(p => p.name));
            // A separator slot starts its part: the part before the first slot draws nothing.
            Assert.Empty(control.curSpineAnimTF.Find("0 Renderer").GetComponent<MeshFilter>().sharedMesh.vertices);
            // The parts stay children of the model's transform, so they move with it.
            Assert.All(control.partGos, p => Assert.Same(control.curSpineAnimTF, p.transform.parent));
            var x = control.curSpineAnimTF.position.x;
            Assert.Equal(new[] { x - 1, x }, control.partGos.Select(p => p.transform.position.x));

            // Picked slots (as tap areas pick them): the picked slot and the one after it each make a part.
            foreach (var version in new[] { "3.6", "3.7", "3.8", "4.0", "4.1" })
            {
                control = Load(play, Hero(version));
                // Passing only cape picks that slot; together with the slot after it, the split
                // again gives cape and body.
                control.ModelToParts(new List<string> { "cape" });
                Assert.Equal(new[] { "cape", "body" }, control.partGos.Select(p => p.name));
            }
        }

        [Fact]
        public void AddsASecondModelSelectsHighlightsAndDeletes()
        {
            var play = new Play();
            var hero = Enter(play, Hero("3.8"), true);
            var knight = Enter(play, Knight("4.2"), true);
            // Keys join a running index and the skeleton's name; the first model stays active in
            // the scene after the second is added, and the newest becomes current.
            Assert.Equal(new[] { "0/hero", "1/knight" }, ModelManager.Instance.CtrlDict.Keys);
            Assert.True(hero.curSpineAnimTF.gameObject.activeInHierarchy);
            Assert.Same(knight, ModelManager.Instance.curControl);

            // The @hero.json form sets SpineCreateControl's current control. The key form 0/hero,
            // after a frame, sets ModelManager's as well.
            play.Run("call ModelManager ModelManager.OnSelectModel @hero.json null");
            Assert.Same(hero, Spine.curControl);
            play.Run("call ModelManager ModelManager.OnSelectModel 0/hero", "wait 0.1");
            Assert.Same(hero, ModelManager.Instance.curControl);
            // The selected model is drawn with Skeleton Fill to mark it, while the other keeps
            // Spine/Skeleton.
            Assert.Equal("Spine/Skeleton Fill", hero.curSpineAnimTF.GetComponent<MeshRenderer>().sharedMaterial.shader.name);
            Assert.Equal("Spine/Skeleton", knight.curSpineAnimTF.GetComponent<MeshRenderer>().sharedMaterial.shader.name);

            // The object is kept before the delete; Unity's bool test on a destroyed object gives
            // false, which the later assert relies on.
            var heroObject = hero.curSpineAnimTF.gameObject;
            play.Run("call ModelManager ModelManager.DelCurModel", "wait 0.1");
            Assert.Equal(new[] { "1/knight" }, ModelManager.Instance.CtrlDict.Keys);
            Assert.Same(knight, ModelManager.Instance.curControl);
            Assert.Same(knight, Spine.curControl);
            Assert.False(heroObject);
            Assert.DoesNotContain(hero, Spine.ControllerDict);
        }

        [Fact]
        public void ReplacingAModelWithOneOfTheSameVersionKeepsTheNewModel()
        {
            var play = new Play();
            // Without isAdd the second load of the same version replaces the first; the new
            // controller must keep an active object and play idle.
            Enter(play, Hero("3.8"), false);
            var second = Enter(play, Hero("3.8"), false);
            Assert.Single(ModelManager.Instance.CtrlDict);
            Assert.True(second.curSpineAnimTF && second.curSpineAnimTF.gameObject.activeInHierarchy);
            Assert.Equal("idle", Track(second, 0));
        }

        [Fact]
        public void ModelManagerLoadsWithTheModelsSavedConfigAndNamesRowsByModel()
        {
            var play = new Play();
            var dir = Play.Data("spine/3.8");
            Directory.CreateDirectory(Path.Combine(dir, "atlas"));
            File.Move(Path.Combine(dir, "hero.atlas"), Path.Combine(dir, "atlas/hero.atlas"));
            File.Move(Path.Combine(dir, "hero.png"), Path.Combine(dir, "atlas/hero.png"));
            // The atlas and texture sit in a subfolder named only in hero.cfg.json, by paths
            // relative to the model, so the load must take them from the config.
            File.WriteAllText(Path.Combine(dir, "hero.cfg.json"), "{\"model\":\"hero.json\",\"atlasPath\":\"atlas/hero.atlas\",\"textures\":[\"atlas/hero.png\"]}");
            var hero = Enter(play, Path.Combine(dir, "hero.json"), true);
            Assert.True(hero.loaded);
            // The config's atlasPath is stored joined to the model's folder.
            Assert.Equal(Path.Combine(dir, "atlas/hero.atlas"), hero.modeCfg.atlasPath);

            Enter(play, Knight("4.0"), true);
            // Each key is named after the model it loads, knight here for the second.
            Assert.Equal(new[] { "0/hero", "1/knight" }, ModelManager.Instance.CtrlDict.Keys);
        }

        [Fact]
        public void PlaysAVoiceFromTheSkeletonsFolder()
        {
            var play = new Play();
            var skeleton = Hero("3.8");
            // The silent placeholder clip (0.5 s) that the Player's data brings.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources/AudioClip/se/AutomaticDoor_1.wav"), Path.Combine(Path.GetDirectoryName(skeleton), "voice.wav"));
            Load(play, skeleton);
            play.Run("call SpineCreateControl SpineCreateControl.PlaySound voice.wav");
            Assert.Equal(0.5f, Spine.asVoice.clip.length, 3);
            Assert.True(Spine.asVoice.isPlaying);
        }

        [Fact]
        public void ImportWizardTakesSkeletonAtlasTexturesAndArchives()
        {
            var play = new Play();
            var dir = Play.Data("spine/3.8");
            // The skeleton, atlas and texture go into three separate folders, so the wizard has to
            // be given each path.
            foreach (var sub in new[] { "raw", "atlases", "pngs" }) Directory.CreateDirectory(Path.Combine(dir, sub));
            File.Move(Path.Combine(dir, "hero.json"), Path.Combine(dir, "raw/hero.json"));
            File.Move(Path.Combine(dir, "hero.atlas"), Path.Combine(dir, "atlases/hero.atlas"));
            File.Move(Path.Combine(dir, "hero.png"), Path.Combine(dir, "pngs/hero.png"));

            play.Run($"type ImportWizard/ModelPath {dir}/raw/hero.json", $"type AtlasPath {dir}/atlases/hero.atlas");
            var shown = play.Run("show ImportWizard");
            // show prints each text with its value. RequiredTexture lists hero.png with the 64 by
            // 64 size from the atlas, and the archiving panel is not shown yet.
            Assert.Contains("ModelAvailable \"available!\"", shown);
            Assert.Contains("AtlasAvailable \"available!\"", shown);
            // Carriage returns are removed so the check holds with either line ending.
            Assert.Contains("RequiredTexture \"required Texture:\\n    hero.png    64,64\\n\"", shown.Replace("\r", ""));
            Assert.DoesNotContain("ArchivingPanel", shown);

            play.Run($"type TexturePath {dir}/pngs/hero.png", $"type OutputPath {dir}/out");
            // Once texture and output path are given, the model loads from the three folders and
            // the panel lists the new paths: skeleton and .atlas.txt in out, texture in out/hero.
            Assert.Equal("hero.json", Spine.ControllerDict.Single(c => c.loaded).curSpineAnimTF.name);
            Assert.Equal($"----new path----\n{dir}/out/hero.json\n{dir}/out/hero.atlas.txt\n\n{dir}/out/hero/hero.png\n",
                Session.Find("ArchivingFiles").GetComponent<Text>().text.Replace("\r", ""));

            play.Run("call ImportWizard LoadModel.OnClickFileArchiving");
            // Archiving moves the files: the new ones exist and the raw skeleton is gone.
            Assert.True(File.Exists($"{dir}/out/hero.json") && File.Exists($"{dir}/out/hero.atlas.txt") && File.Exists($"{dir}/out/hero/hero.png"));
            Assert.False(File.Exists($"{dir}/raw/hero.json"));
        }

        [Fact]
        public void ImportWizardMatchesAtlasesInAFolderOrAJsonFileAndTexturesBySize()
        {
            var play = new Play();
            var dir = Play.Data("spine/3.8");
            Directory.CreateDirectory(Path.Combine(dir, "atlases"));
            // a.atlas names another page and region and matches none of the hero's; b.atlas is a
            // copy of hero.atlas.
            File.WriteAllText(Path.Combine(dir, "atlases/a.atlas"), "\nother.png\nsize: 64,64\nformat: RGBA8888\nfilter: Linear,Linear\nrepeat: none\nhat\n  xy: 0, 0\n");
            File.Copy(Path.Combine(dir, "hero.atlas"), Path.Combine(dir, "atlases/b.atlas"));
            // A 32 by 32 PNG, a size that no page of the hero's atlas has.
            var image = new Texture2D(32, 32);
            File.WriteAllBytes(Path.Combine(dir, "atlases/small.png"), image.EncodeToPNG());

            // Matching against the folder picks b.atlas and fills AtlasPath; a.atlas still shows
            // in the file list, named without its extension.
            play.Run($"type ImportWizard/ModelPath {dir}/hero.json", $"call ImportWizard LoadModel.OnMatchAtlas NFD_OKAY {dir}/atlases null", "wait 0.1");
            Assert.Equal("MATCH!", Session.Find("AtlasMatch").GetComponent<Text>().text);
            Assert.Equal($"{dir}/atlases/b.atlas", Session.Find("AtlasPath").GetComponent<InputField>().text);
            Assert.Contains("Text \"a\"", play.Run("show FileList"));

            // The atlases folder holds only the 32 by 32 image, so nothing matches; the model's
            // folder holds hero.png at 64 by 64.
            play.Run($"call ImportWizard LoadModel.OnMatchTexture NFD_OKAY {dir}/atlases null", "wait 0.1");
            Assert.Equal("Unmatch", Session.Find("TexturesMatch").GetComponent<Text>().text);
            play.Run($"call ImportWizard LoadModel.OnMatchTexture NFD_OKAY {dir} null", "wait 0.1");
            Assert.Equal("matching textures", Session.Find("TexturesMatch").GetComponent<Text>().text);
            // Clicking the size heading row adds nothing to the selection; clicking the hero.png
            // row adds it, and with every texture chosen the archiving panel shows.
            play.Run("click \"-----Size 64,64\"");
            Assert.DoesNotContain("-----Size", Session.Find("SelectedTextures").GetComponent<Text>().text);
            play.Run($"click {dir}/hero.png");
            Assert.Contains($"{dir}/hero.png", Session.Find("SelectedTextures").GetComponent<Text>().text);
            Assert.True(Session.Find("ArchivingPanel").activeInHierarchy);

            // An atlas text inside a JSON file (CRLF lines, as assets dumps hold them) is written out beside the model.
            var text = File.ReadAllText(Path.Combine(dir, "hero.atlas")).Replace("\n", "\r\n");
            // The dump's assets array holds one entry: name is the atlas name and script is its
            // text with CRLF lines.
            File.WriteAllText(Path.Combine(dir, "dump.json"), Newtonsoft.Json.JsonConvert.SerializeObject(new { assets = new[] { new { name = "hero", script = text } } }));
            play.Run($"call ImportWizard LoadModel.OnMatchAtlasFromFile NFD_OKAY {dir}/dump.json null", "wait 0.1");
            Assert.Equal("MATCH!", Session.Find("AtlasMatch").GetComponent<Text>().text);
            // The text is written out exactly, CRLF kept, to hero.atlas.txt in a folder named out-
            // under the data folder.
            Assert.Equal(text, File.ReadAllText(Path.Combine(dir, "out-", "hero.atlas.txt")));
        }

        [Fact]
        public void ModelListRowsSelectAndMarkTheLeadingRole()
        {
            var play = new Play();
            var hero = Enter(play, Hero("3.8"), true);
            var knight = Enter(play, Hero("4.0"), true);
            // A row prints its key and that it is a button.
            Assert.Contains("0/hero [button]", play.Run("show ModelList"));

            play.Run("click 0/hero", "call SpineCreateControl SpineCreateControl.PlayAnim walk");
            Assert.Same(hero, ModelManager.Instance.curControl);
            Assert.Equal("walk", Track(hero, 0));
            // The selected row takes a cyan tint at alpha 100, and the other row white at alpha
            // 160.
            Assert.Equal(new Color32(0, 255, 255, 100), (Color32)Session.Find("0/hero").GetComponent<Image>().color);
            Assert.Equal(new Color32(255, 255, 255, 160), (Color32)Session.Find("1/hero").GetComponent<Image>().color);

            // OnSetLeadingRole shows the LeaderIcon on the selected row only.
            play.Run("call ModelList ListController.OnSetLeadingRole");
            Assert.True(Session.Find("0/hero").transform.Find("LeaderIcon").gameObject.activeSelf);
            Assert.False(Session.Find("1/hero").transform.Find("LeaderIcon").gameObject.activeSelf);
            string leader = null;
            // The call fills leader with the leading model's file and returns a scene config
            // holding both models.
            var scene = ModelManager.Instance.CreateLeadingRoleModelCfg(ref leader);
            Assert.Equal(hero.modeCfg.model, leader);
            Assert.Equal(2, scene.Models.Count);

            // Rows of the same model: deleting the selected one removes its own row.
            play.Run("click 1/hero", "call ModelManager ModelManager.DelCurModel", "wait 0.1");
            // Both rows load a hero.json; with 1/hero selected, the delete removes that row and
            // not the first row of the same model.
            var rows = play.Run("show ModelList");
            Assert.Contains("0/hero", rows);
            Assert.DoesNotContain("1/hero", rows);
        }
    }
}
