using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IxvoNo.DTS.Products;
using IxvoNo.Utility;
using Xunit;
using Image = IxvoNo.DTS.Image;
using RootOf = IxvoNo.Root.Root;

namespace IxvoNo.Tests
{
    /// <summary>
    /// issue 13 through the host: the options of a selected product (size, colour from presets or the picker, material,
    /// curved panels, bend) and a product banner's artwork, kept in the document
    /// </summary>
    [Collection(PlayerLoopCollection.Name)]
    public class ArtworkTests
    {
        private const string Menu = "OptionsMenu(Clone)/fullLayoutGroup/";

        [Fact]
        public void ProductOptionsAreChosenInTheMenuAndComeBackWhenTheDocumentReopens()
        {
            using var run = new ProgramRun();
            ReportsProgramTests.OpenDocument(run);

            // a material chosen and then cancelled goes back to the one before
            OpenFullMenu(run, Place(run, "Reception counter"));
            // ChooseMaterial waits for the item's label, so a wrong index fails there rather than
            // choosing silently
            ChooseMaterial(run, 2, "White gloss");
            // the scene shows the material before the menu is accepted
            Assert.Contains("option material MaterialSwitcher=MaterialWhiteGloss", run.Do("scene"));
            run.Ok("click OptionsMenu(Clone)/Cancel(Clone)/button");
            // the counter was placed with oak; cancelling brings it back
            WaitForScene(run, scene => scene.Contains("option material MaterialSwitcher=MaterialOak"));

            // size, a preset colour and a material
            OpenFullMenu(run, ScreenOf(run, "Reception counter"));
            // a width of 2 shows in the scene as Sizer=2;1;1
            run.Ok("type " + Menu + "Dimensions(Clone)/inputXroot/inputX 2");
            run.Ok("click " + Menu + "ProductOptionColor(Clone)/Button");
            run.WaitForScreen("ColorSelector(Clone)/SelectorPopup(Clone)/panel/ProductOptionColor(Clone)#3/Button [button, interactable]");
            run.Ok("click ColorSelector(Clone)/SelectorPopup(Clone)/panel/ProductOptionColor(Clone)#3/Button");
            ChooseMaterial(run, 3, "Black");
            CloseMenu(run);

            // a bend, and a colour from the picker (dragging right on the palette adds saturation to the white)
            OpenFullMenu(run, Place(run, "Bent wall"));
            run.Ok("type " + Menu + "SliderControl(Clone)/valueInput -30");
            run.Ok("click " + Menu + "ProductOptionColor(Clone)/Button");
            run.WaitForScreen("ColorPicker(Clone)/ColorInformer text=\"#FFFFFF\"");
            // dragging 40 pixels right turns the white into #FF9999; 0x99 is 153, and 153 / 255 =
            // 0.6, hence Color=1;0.6;0.6 below
            run.Ok("down ColorPicker(Clone)/HueSlider 500 500");
            run.Ok("drag ColorPicker(Clone)/HueSlider 540 500");
            run.Ok("up ColorPicker(Clone)/HueSlider 540 500");
            run.WaitForScreen("ColorPicker(Clone)/ColorInformer text=\"#FF9999\"");
            run.Ok("click ColorPicker(Clone)/SubmitButton");
            CloseMenu(run);

            // curved panels: five across, two and a half high
            OpenFullMenu(run, Place(run, "Curved wall"));
            // five panels and a height of 2.5 show as PanelCurvedConstructor=5;2.5;0
            run.Ok("type " + Menu + "SliderControl(Clone)/valueInput 5");
            run.Ok("type " + Menu + "SliderControl(Clone)#2/valueInput 2.5");
            CloseMenu(run);

            // (.|\n)* lets one pattern span lines, so the counter, the bent wall and the curved
            // wall must appear in that order
            string expected = @"option size Sizer=2;1;1(.|\n)*option color Color=0.8;0.1;0.1\n\s*option material MaterialSwitcher=MaterialBlack"
                + @"(.|\n)*option bend BendedMesh=-30\n\s*option color Color=1;0.6;0.6"
                + @"(.|\n)*Curved wall.* size=\(4.441, 2.5, 0.983\)(.|\n)*option panels PanelCurvedConstructor=5;2.5;0";
            // \r is dropped so \n matches whatever line endings the scene uses
            Assert.Matches(expected, run.Do("scene").Replace("\r", ""));

            Save(run);
            // after the restart the same pattern must match the reloaded document
            run.Restart();
            LogInAgain(run);
            WaitForScene(run, scene => Regex.IsMatch(scene.Replace("\r", ""), expected));
        }

        [Fact]
        public void CurvedPanelsOfMoreThan65535VerticesAreBakedWith32BitIndices()
        {
            var panels = new UnityEngine.GameObject("Panels");
            panels.AddComponent<UnityEngine.MeshFilter>();
            var baker = panels.AddComponent<IxvoNo.Graphics.MeshBaker>();
            for (int i = 0; i < 2; i++)
            {
                var panel = new UnityEngine.GameObject("Panel");
                panel.transform.SetParent(panels.transform, false);
                // two panels of 40000 vertices make 80000, above 65535, so 16-bit indices can't
                // hold them
                panel.AddComponent<UnityEngine.MeshFilter>().sharedMesh = new UnityEngine.Mesh
                {
                    vertices = new UnityEngine.Vector3[40000],
                    triangles = new[] { 0, 1, 39999 }
                };
            }
            baker.Bake(panels.transform);
            var baked = panels.GetComponent<UnityEngine.MeshFilter>().sharedMesh;
            Assert.Equal(UnityEngine.Rendering.IndexFormat.UInt32, baked.indexFormat);
            // the second panel's index 39999 is offset by the first panel's 40000 vertices: 40000
            // + 39999 = 79999
            Assert.Equal(79999, baked.triangles.Max());
            UnityEngine.Object.Destroy(panels);
        }

        [Fact]
        public void AnImageFromDiskOnAProductBannerIsUploadedComposedAndKept()
        {
            using var run = new ProgramRun();
            ReportsProgramTests.OpenDocument(run);
            string image = Path.Combine(run.Folder, "logo.png");
            // a 64 by 32 picture; the element's size must read back as x 64, y 32
            File.WriteAllBytes(image, new UnityEngine.Texture2D(64, 32).EncodeToPNG());

            OpenFullMenu(run, Place(run, "Roll-up banner"));
            run.WaitForScreen(Menu + "ArtboardButton(Clone)/button [button, interactable]");
            run.Ok("click " + Menu + "ArtboardButton(Clone)/button");
            run.WaitForScreen("Artboard(Clone)/headerText text=\"Roll-up banner\"");
            run.WaitForScreen("Artboard(Clone)/addButton [button, interactable]");

            // a file that can't be read: the message says so (its file goes to the developers), OK asks for another file
            string unreadable = Path.Combine(run.Folder, "photo.jpg");
            // a .jpg name holding text fails to decode
            File.WriteAllText(unreadable, "not a picture");
            run.Ok("file " + unreadable);
            run.Ok("click Artboard(Clone)/addButton");
            run.WaitForScreen("MessageOK(Clone)/OneColumnPopup(Clone)/panel/DialogueText(Clone)/label text=\"The image could not be read.\"");
            Assert.Contains("photo.jpg", ReportsProgramTests.WaitForMail(run, "SystemLog", 30, "Image failed to decompress"));
            // the next file answer is set before OK, since OK asks for another file
            run.Ok("file " + image);
            run.Ok("click MessageOK(Clone)/OneColumnPopup(Clone)/panel/DottedButton(Clone)/button");
            run.WaitForScreen("Artboard(Clone)/workArea/Decal(Clone)");
            run.WaitForScreen("Artboard(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click Artboard(Clone)/Accept(Clone)/button");
            run.WaitForScreen(screen => !screen.Contains("Artboard(Clone)/Accept"));
            CloseMenu(run);

            // the element on the banner, its image on the server, the banner's texture composed at the artboard's size, its back a
            // copy down-scaled 64 times (to the smallest texture, 16 pixels)
            var element = new Regex(@"option banner BannerMulti=.*""textureId"":\{""value"":""([-0-9a-f]+)"".*""size"":\{""x"":64\.0,""y"":32\.0\}");
            string scene = WaitForScene(run, shown => element.IsMatch(shown));
            string imageId = element.Match(scene).Groups[1].Value;
            // 1024 / 64 = 16 and 512 / 64 = 8, raised to the smallest texture, 16, hence 16x16
            Assert.Contains("texture BannerSurface 512x1024", scene);
            Assert.Contains("texture BannerBack 16x16", scene);
            Assert.Contains(imageId, WaitForData(run, imageId));

            Save(run);
            run.Restart();
            LogInAgain(run);
            scene = WaitForScene(run, shown => shown.Contains("texture BannerSurface 512x1024"));
            // the reloaded banner must point at the same uploaded image
            Assert.Equal(imageId, element.Match(scene).Groups[1].Value);
            OpenFullMenu(run, ScreenOf(run, "Roll-up banner"));
            run.WaitForScreen(Menu + "ArtboardButton(Clone)/button [button, interactable]");
            run.Ok("click " + Menu + "ArtboardButton(Clone)/button");
            run.WaitForScreen("Artboard(Clone)/workArea/Decal(Clone)");
        }

        [Fact]
        public void ABannerDrawnAgainWhileItsImageLoadsIsReadyOnceTheImageIsIn()
        {
            using var world = new DataWorld();
            world.LoginAsAdmin();
            var image = Image.Create(new UnityEngine.Texture2D(4, 4));
            world.Wait(RootOf.Data.Images.Post(image));
            // the first client waits until nothing is deferred, so the image is on the server
            // before it closes
            world.RunUntil(() => !RootOf.ServerConnector.HasDeferredData.Value);
            world.CloseClient();

            // a client without the image in its cache: its load from the server is under way when the banner is drawn again
            using var again = new DataWorld(world.Folder + "-second", startServer: false, port: world.Port);
            again.LoginAsAdmin();
            var local = Image.Create(new UnityEngine.Texture2D(4, 4));
            // the local image is in the cache and ready at once, unlike the server's
            RootOf.Data.Images.CacheLocal(local);
            bool loaded = false;
            RootOf.Data.Images.Get(image.id).Done(_ => loaded = true);
            var combiner = new ImageCombiner(new UnityEngine.Vector2Int(64, 64), ImageCombiner.CombineMode.ArtboardSurface);
            // the first draw starts the server image's load; its callback is not counted
            combiner.Update(null, new[] { new ArtboardElement { textureId = image.id } }, true, () => { });
            var readyWithImage = new List<bool>();
            // the second draw records, each time it reports ready, whether the server image had
            // loaded by then
            combiner.Update(null, new[] { new ArtboardElement { textureId = image.id }, new ArtboardElement { textureId = local.id } }, false,
                () => readyWithImage.Add(loaded));
            again.RunUntil(() => loaded);
            // two more frames let a late or repeated ready callback show up
            UnityEngine.PlayerLoop.RunFrames(2);
            // exactly one ready call, and only after the image was in
            Assert.Equal(new[] { true }, readyWithImage);
            again.CloseClient();
        }

        /// <summary>
        /// places the product found by its name from the products list; where it is on the screen
        /// </summary>
        private static string Place(ProgramRun run, string name)
        {
            run.WaitForScreen("Document(Clone)/ChooseProductForPlaceButton [button, interactable]");
            run.Ok("click Document(Clone)/ChooseProductForPlaceButton");
            run.WaitForScreen("ProductsList(Clone)/searchInput");
            run.Ok("type ProductsList(Clone)/searchInput " + name);
            // one result only, so the first list element is the product searched for
            run.WaitForScreen(screen => screen.Contains("ProductsListElement(Clone)/Name text=\"" + name + "\"") && !screen.Contains("ProductsListElement(Clone)#2"));
            run.Ok("click ProductsListElement(Clone)/ButtonOpen");
            WaitForScene(run, scene => scene.Contains("product " + name + "(Clone)"));
            run.Do("wait 0.5");
            return ScreenOf(run, name);
        }

        private static string ScreenOf(ProgramRun run, string name)
        {
            // the product's line carries screen=(x, y); "x y" is what down and up take as a point
            var place = Regex.Match(WaitForScene(run, scene => scene.Contains("product " + name + "(Clone)")),
                "^product " + Regex.Escape(name) + @"\(Clone\) .* screen=\(([-\d.]+), ([-\d.]+)\)", RegexOptions.Multiline);
            return place.Groups[1].Value + " " + place.Groups[2].Value;
        }

        private static void ChooseMaterial(ProgramRun run, int index, string name)
        {
            string item = "OptionsListPopup(Clone)/SelectorPopup(Clone)/panel/ProductsListCategory(Clone)#" + index;
            run.WaitForScreen(Menu + "SimpleButtonTripleValue(Clone)/button [button, interactable]");
            run.Ok("click " + Menu + "SimpleButtonTripleValue(Clone)/button");
            run.WaitForScreen(item + "/label text=\"" + name + "\"");
            run.Ok("click " + item + "/button");
            run.WaitForScreen(Menu + "SimpleButtonTripleValue(Clone)/buttonLabel3 text=\"" + name + "\"");
        }

        /// <summary>
        /// selects the product with a click where it is on the screen and opens the full options menu
        /// </summary>
        private static void OpenFullMenu(ProgramRun run, string screenPoint)
        {
            // a press and release on the product's screen point selects it
            run.Ok("down ClickThrough(Clone) " + screenPoint);
            run.Ok("up ClickThrough(Clone) " + screenPoint);
            run.WaitForScreen("SmallButtonsFooterHandler(Clone)/fullMenuButton [button, interactable]");
            run.Ok("click SmallButtonsFooterHandler(Clone)/fullMenuButton");
            run.WaitForScreen("OptionsMenu(Clone)/Accept(Clone)/button [button, interactable]");
        }

        private static void CloseMenu(ProgramRun run)
        {
            run.WaitForScreen("OptionsMenu(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click OptionsMenu(Clone)/Accept(Clone)/button");
            run.WaitForScreen(screen => !screen.Contains("OptionsMenu(Clone)/Accept(Clone)/button [button, interactable]"));
            // a click on nothing clears the selection
            run.Ok("down ClickThrough(Clone) 20 20");
            run.Ok("up ClickThrough(Clone) 20 20");
            run.Do("wait 0.3");
        }

        private static void Save(ProgramRun run)
        {
            run.WaitForScreen("Document(Clone)/SaveButton(Clone)/button [button, interactable]");
            string before = Data(run);
            run.Ok("click Document(Clone)/SaveButton(Clone)/button");
            // up to 100 waits of 0.2 s, 20 s in all, for data.json to change, then half a second
            // more
            for (int i = 0; i < 100 && Data(run) == before; i++)
                run.Do("wait 0.2");
            run.Do("wait 0.5");
        }

        private static string Data(ProgramRun run)
        {
            string data = Path.Combine(run.Folder, "server", "data.json");
            // a missing file reads as empty, so the first save still counts as a change
            return File.Exists(data) ? File.ReadAllText(data) : "";
        }

        private static string WaitForData(ProgramRun run, string text)
        {
            for (int i = 0; i < 100 && !Data(run).Contains(text); i++)
                run.Do("wait 0.2");
            return Data(run);
        }

        private static string WaitForScene(ProgramRun run, System.Func<string, bool> condition)
        {
            // 150 tries of 0.2 s, about 30 s; Assert.Fail throws, so the return after it is never
            // reached
            for (int i = 0; i < 150; i++)
            {
                string scene = run.Do("scene");
                if (condition(scene))
                    return scene;
                run.Do("wait 0.2");
            }
            Assert.Fail("the scene never showed what was awaited:\n" + run.Do("scene"));
            return null;
        }

        /// <summary>
        /// after a restart the remembered user only gives the password
        /// </summary>
        private static void LogInAgain(ProgramRun run)
        {
            const string input = "LoginHalf(Clone)/OneColumnPopup(Clone)/panel/TitledInput(Clone)/input";
            // the restart takes longer, so this wait allows 60 seconds
            run.WaitForScreen(input + " input=\"\" placeholder=\"\" [input, interactable]", 60);
            run.Ok("type " + input + " " + ProgramRun.AdminPassword);
            run.WaitForScreen("LoginHalf(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click LoginHalf(Clone)/Accept(Clone)/button");
        }
    }
}
