/*
 * Tests the viewer's texture features by driving the app through a `Play` script runner. Each test
 * copies a Spine model folder from the test data and may repaint its page PNG first. It then loads
 * the model with a scripted `LoadSpine` call and invokes a `TextureControl` command or component.
 * Saves finish in later frames, so file results are checked by polling `Until` against the file's
 * earlier bytes, not read right away. Pixels are compared as `Color32`, so each expected value is
 * an exact byte.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Player;
using Xunit;

namespace Viewer.Tests
{
    /// <summary>Textures and thumbnails: the current model's pages edited, parts cut out, screenshots and thumbnails.</summary>
    public class TexturesTests
    {
        /// <summary>
        /// Opaque red, the colour of the test page's body region and of the left half painted in
        /// the resize test.
        /// </summary>
        static readonly Color32 Red = new Color32(255, 0, 0, 255);

        // A model folder copied from the test data, its page replaced when a painter is given.
        static string Model(string version, int size = 64, Func<int, int, Color32> paint = null)
        {
            // `Play.Data` gives the folder path; any painter below writes into that folder, not
            // into the test data itself.
            var folder = Play.Data("spine/" + version);
            // Only the page image is replaced; the skeleton JSON and atlas stay as in the test
            // data.
            if (paint != null) File.WriteAllBytes(Path.Combine(folder, "hero.png"), Png(size, paint));
            return Path.Combine(folder, "hero.json");
        }

        static byte[] Png(int size, Func<int, int, Color32> paint)
        {
            var texture = new Texture2D(size, size);
            // Index i maps to x = i % size and y = i / size, so for size 64, i = 130 gives (2, 2).
            // Unity lays pixel arrays out from the bottom row up, so y = 0 is the bottom edge.
            texture.SetPixels32(Enumerable.Range(0, size * size).Select(i => paint(i % size, i / size)).ToArray());
            return texture.EncodeToPNG();
        }

        static Texture2D Load(string file)
        {
            // The 2×2 size is a placeholder; `LoadImage` resizes the texture to the decoded image,
            // and the assert fails the test if the bytes do not decode.
            var texture = new Texture2D(2, 2);
            Assert.True(texture.LoadImage(File.ReadAllBytes(file)));
            return texture;
        }

        static Play Loaded(string skel, bool autoSave)
        {
            var play = new Play();
            // The model path is quoted so the script sees it as one argument; the short wait lets
            // the load start.
            play.Run($"call SpineCreateControl SpineCreateControl.LoadSpine \"{skel}\"", "wait 0.2");
            // The `?.` covers frames before any control exists; the test goes on only once the
            // animation transform is built.
            Assert.True(play.Until(() => SpineCreateControl.Instance.curControl?.curSpineAnimTF != null));
            // With AutoSave on, the texture commands below write their results back to the files
            // on disk.
            if (autoSave) play.Run("toggle TexturePanel/AutoSave on");
            return play;
        }

        static SpineControlBase Current => SpineCreateControl.Instance.curControl;

        // Runs frames until the file has been written over (the save runs on in later frames).
        static Color32 SavedPixel(Play play, string file, byte[] before, int x, int y)
        {
            // Reading the pixel only after `Written` is true keeps the test from seeing the old
            // file or a half-written one.
            Assert.True(play.Until(() => Written(file, before)));
            return (Color32)Load(file).GetPixel(x, y);
        }

        static bool Written(string file, byte[] before)
        {
            // A file counts as written once its bytes differ from `before` and still decode. A
            // missing, locked or partly written file throws `IOException` or fails `LoadImage`, so
            // polling simply goes on.
            try { return !File.ReadAllBytes(file).SequenceEqual(before) && new Texture2D(2, 2).LoadImage(File.ReadAllBytes(file)); }
            catch (IOException) { return false; }
        }

        [Fact]
        public void PremultipliedPageIsSavedOverThePng()
        {
            // The bottom half (y < 32) is half-transparent and the top half is opaque, so one half
            // shows the change and the other must stay the same.
            var skel = Model("3.8", 64, (x, y) => y < 32 ? new Color32(200, 100, 50, 128) : new Color32(10, 20, 30, 255));
            var page = Path.Combine(Path.GetDirectoryName(skel), "hero.png");
            var play = Loaded(skel, autoSave: true);
            var before = File.ReadAllBytes(page);

            play.Run("call TextureControl TextureControl.OnToPMA");

            // Premultiplying scales each colour by alpha/255: 200·128/255 ≈ 100, 100·128/255 ≈ 50,
            // 50·128/255 ≈ 25, and alpha stays 128.
            Assert.Equal(new Color32(100, 50, 25, 128), SavedPixel(play, page, before, 5, 5));
            // With alpha 255 the factor is 1, so the opaque half is saved unchanged.
            Assert.Equal(new Color32(10, 20, 30, 255), (Color32)Load(page).GetPixel(5, 40));
            Assert.Equal(new Color32(100, 50, 25, 128), (Color32)Current.textures2[0].GetPixel(5, 5));
            // The edited page keeps the name of the file it came from.
            Assert.Equal("hero", Current.textures2[0].name);
        }

        [Fact]
        public void StraightAlphaUndoesPremultiplicationOnce()
        {
            var skel = Model("3.8", 64, (x, y) => new Color32(100, 50, 25, 128));
            var page = Path.Combine(Path.GetDirectoryName(skel), "hero.png");
            var play = Loaded(skel, autoSave: false);

            play.Run("call TextureControl TextureControl.OnToStraightAlpha");
            // The expected values are each channel times 255/128, truncated: 100 → 199, 50 → 99,
            // 25 → 49.
            Assert.Equal(new Color32(199, 99, 49, 128), (Color32)Current.textures2[0].GetPixel(0, 0));
            play.Run("wait 0.2");
            // Without AutoSave the file on disk still holds the original pixel after the wait.
            Assert.Equal(new Color32(100, 50, 25, 128), (Color32)Load(page).GetPixel(0, 0));
        }

        [Fact]
        public void PagesAreResizedToTheAtlasSize()
        {
            // A 32-pixel page, red on the left half and blue on the right, loaded by an atlas that
            // declares a larger size.
            var skel = Model("3.8", 32, (x, y) => x < 16 ? new Color32(255, 0, 0, 255) : new Color32(0, 0, 255, 255));
            var page = Path.Combine(Path.GetDirectoryName(skel), "hero.png");
            var play = Loaded(skel, autoSave: true);
            var before = File.ReadAllBytes(page);

            play.Run("call TextureControl TextureControl.OnResizeSpineTexture");

            // The page in memory is now 64 × 64.
            Assert.Equal((64, 64), (Current.textures2[0].width, Current.textures2[0].height));
            // At double size, saved pixel (20, 10) comes from source pixel (10, 5), which lies in
            // the red half.
            Assert.Equal(Red, SavedPixel(play, page, before, 20, 10));
            Assert.Equal((64, 64), (Load(page).width, Load(page).height));
        }

        // The page of the test data: body (red) at the top left, body_alt (green) at the top right,
        // cape (blue) at the bottom left. A part holds its own region's pixels only.
        [Theory]
        [InlineData("2.1")]
        [InlineData("2.1", true)]
        [InlineData("3.8")]
        public void ModelIsSplitIntoPartImages(string version, bool plainMesh = false)
        {
            var skel = Model(version);
            if (plainMesh)
            {
                // The 2.1 cape as a plain mesh: its corners where the weighted mesh puts them.
                var json = JObject.Parse(File.ReadAllText(skel));
                // In the 2.1 data the cape attachment sits under skin `default`, slot `cape`,
                // attachment `cape`.
                var cape = json["skins"]["default"]["cape"]["cape"];
                cape["type"] = "mesh";
                // Four x, y pairs make an unweighted 160 × 40 rectangle centred on the origin.
                cape["vertices"] = new JArray(-80, -20, 80, -20, 80, 20, -80, 20);
                File.WriteAllText(skel, json.ToString());
            }
            // Parts are written to a `hero/imge` folder beside the skeleton file.
            var parts = Path.Combine(Path.GetDirectoryName(skel), "hero", "imge");
            var play = Loaded(skel, autoSave: true);

            // The text returned by `Run` is passed to the next assert as its failure message.
            var shown = play.Run("call TextureControl TextureControl.OnSplitTexture false");

            // An empty `before` means any decodable `outTexture.png` counts, so the arrival of
            // that file marks the end of the split.
            Assert.True(play.Until(() => Written(Path.Combine(parts, "outTexture.png"), Array.Empty<byte>())), shown);
            // Only body and cape get part images; body_alt gets none.
            Assert.Equal(new[] { "body.png", "cape.png", "outTexture.png" }, Directory.GetFiles(parts).Select(Path.GetFileName).OrderBy(n => n));
            var body = Load(Path.Combine(parts, "body.png"));
            // 32 pixels of region, one more for the rotation; row and column 0 stay clear.
            Assert.Equal((33, 33), (body.width, body.height));
            // No green or blue from the neighbouring regions may bleed into the body part.
            Assert.DoesNotContain(body.GetPixels32(), p => p.g > 0 || p.b > 0);
            // Red on column 1 and on row 1 shows the region starts right after the clear row and
            // column 0.
            Assert.Equal(Red, (Color32)body.GetPixel(1, 16));
            Assert.Equal(Red, (Color32)body.GetPixel(16, 1));
            Assert.Equal(new Color32(0, 0, 255, 255), (Color32)Load(Path.Combine(parts, "cape.png")).GetPixel(16, 16));
            // Two part meshes are shown, one each for body and cape.
            Assert.Equal(2, GameObject.Find("spinePartMeshObj").transform.childCount);
        }

        [Fact]
        public void SplitCutsTheCurrentOfTwoModels()
        {
            var first = Model("2.1");
            // The second copy's page is painted yellow so its parts can be told apart from the
            // first model's.
            var second = Model("2.1", 64, (x, y) => new Color32(255, 255, 0, 255));
            var play = Loaded(first, autoSave: true);
            play.Run("call TextureControl TextureControl.OnSplitTexture false");
            Assert.True(play.Until(() => Written(Path.Combine(Path.GetDirectoryName(first), "hero", "imge", "outTexture.png"), Array.Empty<byte>())));
            play.Run($"call SpineCreateControl SpineCreateControl.LoadSpine \"{second}\" null null true", "wait 0.2");
            // Polling until the current page reads yellow confirms that the second model is now
            // the current one.
            Assert.True(play.Until(() => (Color32)Current.textures2[0].GetPixel(0, 0) is { r: 255, g: 255, b: 0 }));

            play.Run("call TextureControl TextureControl.OnSplitTexture false");

            var body = Path.Combine(Path.GetDirectoryName(second), "hero", "imge", "body.png");
            Assert.True(play.Until(() => Written(Path.Combine(Path.GetDirectoryName(body), "outTexture.png"), Array.Empty<byte>())));
            // A yellow body part proves the split cut the second model's page, not the first
            // one's.
            Assert.Equal(new Color32(255, 255, 0, 255), (Color32)Load(body).GetPixel(16, 16));
        }

        [Fact]
        public void SplitWithoutAutoSaveOnlyShowsTheParts()
        {
            var skel = Model("3.8");
            var play = Loaded(skel, autoSave: false);

            play.Run("call TextureControl TextureControl.OnSplitTexture false", "wait 0.5");

            Assert.Equal(2, GameObject.Find("spinePartMeshObj").transform.childCount);
            // Without AutoSave no part folder is created at all.
            Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(skel), "hero")));
            // Once the parts have been shown, the camera is back at (0, 0, -10).
            Assert.Equal(new Vector3(0, 0, -10), Camera.main.transform.position);

            // Split again while the parts are still being shown: the camera goes back all the same.
            play.Run("call TextureControl TextureControl.OnSplitTexture false", "call TextureControl TextureControl.OnSplitTexture false", "wait 0.5");
            Assert.Equal(2, GameObject.Find("spinePartMeshObj").transform.childCount);
            Assert.Equal(new Vector3(0, 0, -10), Camera.main.transform.position);
        }

        [Fact]
        public void ScreenshotIsSavedBesideTheModelAtTheModelsAspect()
        {
            var skel = Model("3.8");
            var play = Loaded(skel, autoSave: false);
            // Bounds are read before the screenshot so the expected aspect comes from the model as
            // loaded.
            var bounds = Current.curSpineAnimTF.GetComponent<MeshRenderer>().bounds;

            var shown = play.Run("call TextureControl TextureControl.OnCreateScreenShot 800", "show LogList");

            var shot = Directory.GetFiles(Path.GetDirectoryName(skel), "hero_capture_*.png").Single();
            var image = Load(shot);
            // Width is fixed at 800 and height is 800 · extents.y / extents.x, truncated; extents
            // of 2 by 1 would give 800 × 400.
            Assert.Equal((800, (int)(800 / bounds.extents.x * bounds.extents.y)), (image.width, image.height));
            // Every pixel is fully transparent in alpha.
            Assert.All(image.GetPixels32(), p => Assert.Equal(0, p.a));
            // `show LogList` puts the log in the returned text, which must name the saved file.
            Assert.Contains("Screenshots generated:" + shot, shown);
        }

        [Fact]
        public void ListThumbnailIsSetAsTheRowsSprite()
        {
            var skel = Model("3.8");
            var play = new Play();
            // A list row as the lists make them: an icon under the first child, a title.
            var row = Scene.Node("Row", Scene.Canvas.transform, typeof(CreateThumbnail));
            var icon = Scene.Node<Image>("Icon", Scene.Node("Frame", row.transform).transform);
            var title = Scene.Label("Title", row.transform, "hero");
            var thumbnail = row.GetComponent<CreateThumbnail>();
            // A row whose icon is hidden until its thumbnail is set.
            var hiddenRow = Scene.Node("HiddenRow", Scene.Canvas.transform, typeof(CreateThumbnail));
            var hiddenIcon = Scene.Node<Image>("Icon", Scene.Node("Frame", hiddenRow.transform).transform);
            hiddenIcon.gameObject.SetActive(false);

            // Asks for a 120 × 90 thumbnail of the model.
            thumbnail.UpdataData(skel, 120, 90, true);
            thumbnail.HideTitleText(title);
            hiddenRow.GetComponent<CreateThumbnail>().UpdataData(skel, 120, 90, true);

            // The sprites are set in later frames, so the test polls for both.
            Assert.True(play.Until(() => icon.sprite != null && hiddenIcon.sprite != null));
            Assert.Equal((120, 90), (icon.sprite.texture.width, icon.sprite.texture.height));
            // Setting the thumbnail makes the hidden icon active again.
            Assert.True(hiddenIcon.gameObject.activeSelf);
            Assert.False(title.gameObject.activeSelf);
            play.Run("wait 0.1");
            // After a short wait, no object named after the model file is left in the scene.
            Assert.Null(GameObject.Find("hero.json"));
        }

        [Fact]
        public void MeshThumbnailIsSquareAtTheDefaultHeight()
        {
            var play = Loaded(Model("3.8"), autoSave: false);
            var go = Current.curSpineAnimTF.gameObject;

            var image = TextureControl.Instance.CreateThumbnail(go.GetComponent<MeshFilter>().mesh, go.GetComponent<MeshRenderer>().materials);

            // With no size given, the thumbnail is 100 × 100.
            Assert.Equal((100, 100), (image.width, image.height));
            // The centre pixel is fully transparent.
            Assert.Equal(0, image.GetPixel(50, 50).a);
        }

        [Fact]
        public void SavePngFilesWritesEachTextureAndSkipsNull()
        {
            var play = Loaded(Model("3.8"), autoSave: false);
            // The save folder sits beside the version folders, outside the model's own folder.
            var folder = Path.Combine(Path.GetDirectoryName(Play.Data("spine/3.8")), "saved");
            // Activating the object is what starts the save.
            var save = Session.Find("SavePNGFiles");
            var component = save.GetComponent<SavePNGFiles>();
            component.saveDirectory = folder;
            // A folder of the file's name is in the way of the first write, which fails.
            Directory.CreateDirectory(Path.Combine(folder, "texture_page.png"));
            component.texturesToSave = new[] { new Texture2D(2, 2) { name = "page" }, Current.textures2[0], null };

            save.SetActive(true);
            play.Run("wait 0.2");

            // The failed first write and the null entry do not stop the page named "hero" from
            // being saved. Pixel (0, 63) is the top-left corner, inside the red body region.
            Assert.Equal(Red, (Color32)Load(Path.Combine(folder, "texture_hero.png")).GetPixel(0, 63));
        }
    }
}
