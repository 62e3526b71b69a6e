/*
 * End-to-end scene tests run the program through ProgramRun's text commands and read its "scene"
 * and "screen" dumps with regexes. They wait between reads, because the app changes state over
 * several frames. Helpers sign in, open the document, place a product, and drag or click at screen
 * points. The tests then check selection, moving, undo, save and restart, rotation, resizing, copy
 * and paste, grouping, snapping, camera moves and floor options. Two tests build GameObjects
 * directly and destroy them in finally. The collection attribute keeps these tests from running in
 * parallel with the others in that collection.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace IxvoNo.Tests
{
    /// <summary>
    /// the product scene through the host: place a product from the products list, select it with the pointer, move it, delete
    /// and undo, save the document and find the product where it was after a restart
    /// </summary>
    [Collection(PlayerLoopCollection.Name)]
    public class SceneTests
    {
        /// <summary>
        /// Button in the open document that opens the products list for placing.
        /// </summary>
        private const string Place = "Document(Clone)/ChooseProductForPlaceButton";

        /// <summary>
        /// One parsed "product" line of the scene dump: world position, selection flag and position
        /// on screen.
        /// </summary>
        private struct SceneProduct
        {
            public float X, Y, Z, ScreenX, ScreenY;
            public bool Selected;
        }

        /// <summary>
        /// Reads only lines that start with "product ", in the order the dump lists them. Callers
        /// rely on that order for indexes such as [0] and [1].
        /// </summary>
        private static SceneProduct[] Products(ProgramRun run)
        {
            var found = Regex.Matches(run.Do("scene"),
                @"^product .* position=\(([-\d.]+), ([-\d.]+), ([-\d.]+)\) .* selected=(True|False) screen=\(([-\d.]+), ([-\d.]+)\)", RegexOptions.Multiline);
            return found.Select(m => new SceneProduct
            {
                X = F(m.Groups[1].Value), Y = F(m.Groups[2].Value), Z = F(m.Groups[3].Value),
                Selected = m.Groups[4].Value == "True",
                ScreenX = F(m.Groups[5].Value), ScreenY = F(m.Groups[6].Value)
            }).ToArray();
        }

        /// <summary>
        /// The invariant culture keeps "." as the decimal point whatever the machine's locale is.
        /// </summary>
        private static float F(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// Polls up to 100 times, 0.2 s apart, until exactly count products exist, then returns
        /// them. Otherwise it fails with the scene dump. Assert.Fail throws, so the final return
        /// only satisfies the signature.
        /// </summary>
        private static SceneProduct[] WaitForProducts(ProgramRun run, int count)
        {
            for (int i = 0; i < 100; i++)
            {
                var products = Products(run);
                if (products.Length == count)
                    return products;
                run.Do("wait 0.2");
            }
            Assert.Fail("the scene never held " + count + " products:\n" + run.Do("scene"));
            return null;
        }

        /// <summary>
        /// signs in on whichever login form shows (the full one, or the remembered user's), once the server answers
        /// </summary>
        private static void LogIn(ProgramRun run)
        {
            const string input = "LoginFull(Clone)/OneColumnPopup(Clone)/panel/TitledInput(Clone)/input";
            const string Half = "LoginHalf(Clone)/OneColumnPopup(Clone)/panel/TitledInput(Clone)/input";
            // Three starting screens are possible: the full form with an empty e-mail input, the
            // sign-up or sign-in popup with its link button, or the half form for a remembered
            // user. The wait has a limit of 60.
            string screen = run.WaitForScreen(shown => shown.Contains(input + " input=\"\" placeholder=\"\" [input, interactable]")
                || shown.Contains("LinkButton(Clone)/button [button, interactable]") || shown.Contains(Half + " input=\"\" placeholder=\"\" [input, interactable]"), 60);
            // The remembered user's form asks only for the password.
            if (screen.Contains(Half))
            {
                run.Ok("type " + Half + " " + ProgramRun.AdminPassword);
                run.WaitForScreen("LoginHalf(Clone)/Accept(Clone)/button [button, interactable]");
                run.Ok("click LoginHalf(Clone)/Accept(Clone)/button");
                return;
            }
            // No empty e-mail input shown means the sign-up or sign-in popup is up, and its link
            // switches to the full form.
            if (!screen.Contains(input))
            {
                run.Ok("click SignUpSignIn(Clone)/OneColumnPopup(Clone)/panel/LinkButton(Clone)/button");
                run.WaitForScreen(input + " input=\"\" placeholder=\"\" [input, interactable]", 60);
            }
            run.Ok("type " + input + " " + ProgramRun.AdminEMail);
            // "#2" picks the second titled input, the password field.
            run.Ok("type LoginFull(Clone)/OneColumnPopup(Clone)/panel/TitledInput(Clone)#2/input " + ProgramRun.AdminPassword);
            run.WaitForScreen("LoginFull(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click LoginFull(Clone)/Accept(Clone)/button");
        }

        private static void OpenDocument(ProgramRun run)
        {
            // A tutorial popup may show before the document does, and it is accepted first.
            string screen = run.WaitForScreen(shown => shown.Contains(Place + " [button, interactable]") || shown.Contains("Tutorial(Clone)/Accept(Clone)/button [button, interactable]"), 60);
            if (!screen.Contains(Place + " [button, interactable]"))
            {
                run.Ok("click Tutorial(Clone)/Accept(Clone)/button");
                run.WaitForScreen(Place + " [button, interactable]", 60);
            }
        }

        /// <summary>
        /// Presses at the start, drags through four evenly spaced points and releases at the end,
        /// rounded to whole pixels. For example, 100 to 300 drags at 150, 200, 250 and 300. With
        /// equal start and end points it acts as a click.
        /// </summary>
        private static void Pointer(ProgramRun run, float x0, float y0, float x1, float y1)
        {
            run.Ok(FormattableString.Invariant($"down ClickThrough(Clone) {x0:0} {y0:0}"));
            for (int i = 1; i <= 4; i++)
                run.Ok(FormattableString.Invariant($"drag ClickThrough(Clone) {x0 + (x1 - x0) * i / 4:0} {y0 + (y1 - y0) * i / 4:0}"));
            run.Ok(FormattableString.Invariant($"up ClickThrough(Clone) {x1:0} {y1:0}"));
            run.Do("wait 0.3");
        }

        [Fact]
        public void APlacedProductIsSelectedMovedDeletedRestoredSavedAndReopened()
        {
            using var run = new ProgramRun();
            LogIn(run);
            OpenDocument(run);

            run.Ok("click " + Place);
            run.WaitForScreen("ProductsListElement(Clone)/ButtonOpen");
            run.Ok("click ProductsListElement(Clone)/ButtonOpen");
            var placed = WaitForProducts(run, 1)[0];
            // A newly placed product stands on the floor at height 0.
            Assert.Equal(0f, placed.Y);

            // a click on the product selects it: the options menu shows its size, the ring and handlers appear
            Pointer(run, placed.ScreenX, placed.ScreenY, placed.ScreenX, placed.ScreenY);
            Assert.True(Products(run)[0].Selected);
            string scene = run.Do("scene");
            Assert.Contains("rotation ring at", scene);
            Assert.Contains("scale handler at", scene);

            // dragging it moves it over the floor
            Pointer(run, placed.ScreenX, placed.ScreenY, placed.ScreenX + 150, placed.ScreenY);
            var moved = Products(run)[0];
            // A move counts when the product travelled more than 0.5 along X and Z together, and
            // it must stay on the floor.
            Assert.True(System.Math.Abs(moved.X - placed.X) + System.Math.Abs(moved.Z - placed.Z) > 0.5f, run.Do("scene"));
            Assert.Equal(0f, moved.Y);

            // delete, then undo
            run.Ok("key Delete");
            WaitForProducts(run, 0);
            run.Ok("key LeftControl+Z");
            var restored = WaitForProducts(run, 1)[0];
            // The undo has to bring the product back to where it was moved, not where it was first
            // placed. The check uses 2 decimal places.
            Assert.Equal(moved.X, restored.X, 2);
            Assert.Equal(moved.Z, restored.Z, 2);

            // saved, it comes back after a restart where it was
            run.Ok("click Document(Clone)/SaveButton(Clone)/button");
            string data = System.IO.Path.Combine(run.Folder, "server", "data.json");
            // Polls up to 100 times, 0.2 s apart, until the server's data file exists and holds a
            // product, so the restart only comes after the save reached disk.
            for (int i = 0; i < 100 && !(System.IO.File.Exists(data) && System.IO.File.ReadAllText(data).Contains("BaseProductId")); i++)
                run.Do("wait 0.2");
            Assert.Contains("BaseProductId", System.IO.File.ReadAllText(data));
            // Restart keeps run.Folder, so the saved data is loaded again.
            run.Restart();
            LogIn(run);
            OpenDocument(run);
            var reopened = WaitForProducts(run, 1)[0];
            Assert.Equal(moved.X, reopened.X, 2);
            Assert.Equal(moved.Z, reopened.Z, 2);
        }

        [Fact]
        public void TheRingTurnsTheHandlerResizesCopyPastesAndTheCameraSwitchesTo2D()
        {
            using var run = new ProgramRun();
            LogIn(run);
            OpenDocument(run);
            run.Ok("click " + Place);
            run.WaitForScreen("ProductsListElement(Clone)/ButtonOpen");
            run.Ok("click ProductsListElement(Clone)/ButtonOpen");
            var placed = WaitForProducts(run, 1)[0];
            Pointer(run, placed.ScreenX, placed.ScreenY, placed.ScreenX, placed.ScreenY);

            // dragging the ring sideways turns the product
            var grip = Regex.Match(run.Do("scene"), @"rotation ring at .* grip screen=\(([-\d.]+), ([-\d.]+)\)");
            Assert.True(grip.Success, run.Do("scene"));
            Pointer(run, F(grip.Groups[1].Value), F(grip.Groups[2].Value), F(grip.Groups[1].Value) + 100, F(grip.Groups[2].Value));
            var turned = Regex.Match(run.Do("scene"), @"^product .* rotationY=([-\d.]+)", RegexOptions.Multiline);
            Assert.NotEqual(0f, F(turned.Groups[1].Value));

            // dragging the top handler upwards makes the product taller
            var top = Regex.Match(run.Do("scene"), @"scale handler at .* axis=\(0, 1, 0\) screen=\(([-\d.]+), ([-\d.]+)\)");
            Assert.True(top.Success, run.Do("scene"));
            Pointer(run, F(top.Groups[1].Value), F(top.Groups[2].Value), F(top.Groups[1].Value), F(top.Groups[2].Value) + 60);
            var scale = Regex.Match(run.Do("scene"), @"^product .* scale=\(([-\d.]+), ([-\d.]+), ([-\d.]+)\)", RegexOptions.Multiline);
            Assert.True(F(scale.Groups[2].Value) > 1.1f, run.Do("scene"));

            // the handler stands on top of the taller product: a second pull there resizes again, the product stays
            top = Regex.Match(run.Do("scene"), @"scale handler at .* axis=\(0, 1, 0\) screen=\(([-\d.]+), ([-\d.]+)\)");
            var before = Products(run)[0];
            Pointer(run, F(top.Groups[1].Value), F(top.Groups[2].Value), F(top.Groups[1].Value), F(top.Groups[2].Value) + 60);
            var again = Regex.Match(run.Do("scene"), @"^product .* scale=\(([-\d.]+), ([-\d.]+), ([-\d.]+)\)", RegexOptions.Multiline);
            // The second pull has to add more than 0.1 to the scale from the first, while X stays
            // the same to 3 decimals.
            Assert.True(F(again.Groups[2].Value) > F(scale.Groups[2].Value) + 0.1f, run.Do("scene"));
            Assert.Equal(before.X, Products(run)[0].X, 3);

            // copy and paste: a second product one metre further
            run.Ok("key LeftControl+C");
            run.Ok("key LeftControl+V");
            var both = WaitForProducts(run, 2);
            // Read again after a short wait, because the pasted product's position may still be
            // settling right after the count reaches 2. The copy sits 1 m away along Z, within
            // 0.01.
            run.Do("wait 0.5");
            both = Products(run);
            Assert.True(System.Math.Abs(System.Math.Abs(both[1].Z - both[0].Z) - 1f) < 0.01f, run.Do("scene"));

            // the copy is a product of its own: moved, Ctrl+Z puts it back where it was pasted
            var copy = both.Single(p => p.Selected);
            bool whereCopyWasPasted(SceneProduct p) => System.Math.Abs(p.X - copy.X) + System.Math.Abs(p.Z - copy.Z) < 0.01f;
            Pointer(run, copy.ScreenX, copy.ScreenY, copy.ScreenX + 150, copy.ScreenY);
            Assert.DoesNotContain(Products(run), whereCopyWasPasted);
            run.Ok("key LeftControl+Z");
            // Polls until the undo brings the copy back to its pasted spot. The last assert also
            // checks that no third product appeared.
            for (int i = 0; i < 100 && !Products(run).Any(whereCopyWasPasted); i++)
                run.Do("wait 0.2");
            Assert.Contains(WaitForProducts(run, 2), whereCopyWasPasted);

            // the 2-D view looks down orthographically, the 3-D view comes back
            run.Ok("click Document(Clone)/PerspectiveSwitchButton2D");
            Assert.Contains("orthographic=True", WaitForCamera(run, "view=ViewMode2D"));
            run.Ok("click Document(Clone)/PerspectiveSwitchButton3D");
            Assert.Contains("orthographic=False", WaitForCamera(run, "view=ViewMode3D"));
        }

        [Fact]
        public void APartResizedFromAJointPointKeepsItAndAnEmptySizeResetsToTheInitialSize()
        {
            // Built directly, without ProgramRun, to test the scaling math on a bare hierarchy.
            var product = new UnityEngine.GameObject("Product");
            try
            {
                var controller = product.AddComponent<SceneControllers.ProductController>();
                var part = new UnityEngine.GameObject("Part").transform;
                part.SetParent(product.transform, false);
                part.localPosition = new UnityEngine.Vector3(1, 0, 0);

                // a part scaled from a joint point keeps that point where it was
                var joint = new UnityEngine.Vector3(0.5f, 0, 0);
                // The joint is stored in the part's local space before scaling. Part at x=1, joint
                // at world 0.5, local -0.5. Scaled by 2 in place it would map to world 0, so
                // keeping it at 0.5 needs the part moved to x=1.5.
                var localJoint = part.InverseTransformPoint(joint);
                controller.ApplyNewScale(part, false, new UnityEngine.Vector3(2, 1, 1), joint);
                Assert.Equal(0f, (part.TransformPoint(localJoint) - joint).magnitude, 3);

                // an empty stored size gives the part its initial size, whatever the axis' value offset
                var sizer = product.AddComponent<SceneControllers.ProductControllerOptionPartialSizer>();
                sizer.InitialSize = UnityEngine.Vector3.one;
                // The offset of 0.5 must not change the result: an empty value still gives
                // InitialSize.
                sizer.AxisXSettings = new SceneControllers.ProductControllerOptionPartialSizer.AxisSettings { Scale = true, InternalValueOffset = 0.5f };
                sizer.TransformToScale = part;
                sizer.Value = "";
                // One frame is run before the check so the empty value takes effect.
                UnityEngine.PlayerLoop.RunFrame();
                Assert.Equal(UnityEngine.Vector3.one, part.localScale);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(product);
            }
        }

        [Fact]
        public void TheDocumentOptionsResizeTheFloor()
        {
            using var run = new ProgramRun();
            LogIn(run);
            OpenDocument(run);
            // The floor starts at 5 along each axis, and typing 8 in the X input changes only X.
            Assert.Contains("floor size=(5, 5, 5) enabled=True", run.Do("scene"));
            run.Ok("click Document(Clone)/DocumentOptionsButton");
            run.WaitForScreen("Dimensions(Clone)/inputXroot/inputX input=\"5\" [input, interactable]");
            run.Ok("type Dimensions(Clone)/inputXroot/inputX 8");
            run.Do("wait 0.5");
            Assert.Contains("floor size=(8, 5, 5) enabled=True", run.Do("scene"));
            Assert.Contains("shown=True", run.Do("scene"));
        }
        /// <summary>
        /// Press and release at one point with no drag in between, then half a second for the app
        /// to react.
        /// </summary>
        private static void Click(ProgramRun run, float x, float y)
        {
            run.Ok(FormattableString.Invariant($"down ClickThrough(Clone) {x:0} {y:0}"));
            run.Ok(FormattableString.Invariant($"up ClickThrough(Clone) {x:0} {y:0}"));
            run.Do("wait 0.5");
        }

        /// <summary>
        /// the camera's line of the scene once it stands still
        /// </summary>
        private static string Camera(ProgramRun run)
        {
            // Returns the camera line once two reads 0.2 s apart match, so a camera still moving
            // is not compared. After 50 tries it returns the last read as it is.
            string last = null;
            for (int i = 0; i < 50; i++)
            {
                string now = Regex.Match(run.Do("scene"), @"^camera at .*$", RegexOptions.Multiline).Value;
                if (now == last)
                    return now;
                last = now;
                run.Do("wait 0.2");
            }
            return last;
        }

        /// <summary>
        /// the camera's line once it stands still showing what is awaited
        /// </summary>
        private static string WaitForCamera(ProgramRun run, string shown)
        {
            // Up to 100 more tries until the steady camera line shows the awaited text, then an
            // assert that it does.
            string camera = Camera(run);
            for (int i = 0; i < 100 && !camera.Contains(shown); i++)
            {
                run.Do("wait 0.2");
                camera = Camera(run);
            }
            Assert.Contains(shown, camera);
            return camera;
        }

        /// <summary>
        /// The second rotation component, the turn about the vertical axis.
        /// </summary>
        private static float TurnY(string camera) => F(Regex.Match(camera, @"rotation=\([-\d.]+, ([-\d.]+),").Groups[1].Value);

        private static void PlaceProduct(ProgramRun run)
        {
            run.Ok("click " + Place);
            run.WaitForScreen("ProductsListElement(Clone)/ButtonOpen");
            run.Ok("click ProductsListElement(Clone)/ButtonOpen");
        }

        [Fact]
        public void SelectAllGroupsUngroupsAndDeletesTheSelection()
        {
            using var run = new ProgramRun();
            run.LogIn();
            PlaceProduct(run);
            var placed = WaitForProducts(run, 1)[0];
            Pointer(run, placed.ScreenX, placed.ScreenY, placed.ScreenX, placed.ScreenY);

            // duplicate: copy and paste
            run.Ok("key LeftControl+C");
            run.Ok("key LeftControl+V");
            WaitForProducts(run, 2);
            run.Do("wait 0.5");
            var two = Products(run);

            // a click on empty space clears the selection, Ctrl+A selects both
            Click(run, 100, 100);
            Assert.DoesNotContain(Products(run), p => p.Selected);
            run.Ok("key LeftControl+A");
            run.Do("wait 0.3");
            Assert.All(Products(run), p => Assert.True(p.Selected));

            // grouped, a click on one selects both; ungrouped, only the one clicked
            run.Ok("key LeftControl+G");
            Click(run, 100, 100);
            Pointer(run, two[0].ScreenX, two[0].ScreenY, two[0].ScreenX, two[0].ScreenY);
            Assert.All(Products(run), p => Assert.True(p.Selected));
            run.Ok("key LeftControl+G");
            Click(run, 100, 100);
            Pointer(run, two[0].ScreenX, two[0].ScreenY, two[0].ScreenX, two[0].ScreenY);
            Assert.Single(Products(run), p => p.Selected);

            // delete of the whole selection
            run.Ok("key LeftControl+A");
            run.Ok("key Delete");
            WaitForProducts(run, 0);

            // Ctrl+A on the emptied scene selects nothing, and fails nowhere
            run.Ok("key LeftControl+A");
            run.Do("wait 0.3");
            // The run's log must not mention ProductsGroup after Ctrl+A on an empty scene.
            Assert.DoesNotContain("ProductsGroup", run.Log);
        }

        [Fact]
        public void TheCameraOrbitsZoomsFocusesOnAProductAndPans()
        {
            using var run = new ProgramRun();
            run.LogIn();
            string start = Camera(run);

            // a drag on empty space turns the camera about the scene: the screen's width (1920) is half a turn
            Pointer(run, 100, 100, 300, 100);
            string orbited = Camera(run);
            Assert.NotEqual(start, orbited);
            // Adding 360 and taking the remainder handles the wrap past 0. A 200 px drag is
            // expected to turn 200/1920*180 = 18.75 degrees. For example, 350 to 8.75 gives 18.75.
            float turned = (TurnY(orbited) - TurnY(start) + 360) % 360;
            Assert.True(System.Math.Abs(turned - 200f / 1920 * 180) < 1, start + "\n" + orbited);

            // scrolling brings it nearer
            run.Ok("scroll ClickThrough(Clone) 5");
            run.Do("wait 1");
            string zoomed = Camera(run);
            Assert.NotEqual(orbited, zoomed);
            // Zooming must keep the first two rotation components, so only the distance changes.
            Assert.Equal(Regex.Match(orbited, @"rotation=\([^,]*, [^,]*").Value, Regex.Match(zoomed, @"rotation=\([^,]*, [^,]*").Value);

            // a double click on a product looks at it
            PlaceProduct(run);
            var placed = WaitForProducts(run, 1)[0];
            zoomed = Camera(run);
            // Two quick press and release pairs with no wait between them make the double click.
            for (int i = 0; i < 2; i++)
            {
                run.Ok(FormattableString.Invariant($"down ClickThrough(Clone) {placed.ScreenX:0} {placed.ScreenY:0}"));
                run.Ok(FormattableString.Invariant($"up ClickThrough(Clone) {placed.ScreenX:0} {placed.ScreenY:0}"));
            }
            string focused = Camera(run);
            Assert.NotEqual(zoomed, focused);
            var seen = Products(run)[0];
            // After focusing, the product must sit within a tenth of the 1920x1080 screen's width
            // and height of its centre (960, 540).
            Assert.True(System.Math.Abs(seen.ScreenX - 960) < 96 && System.Math.Abs(seen.ScreenY - 540) < 54, run.Do("scene"));

            // in the 2-D view a drag on empty space moves the camera sideways without turning it
            run.Ok("click Document(Clone)/PerspectiveSwitchButton2D");
            string top = WaitForCamera(run, "view=ViewMode2D");
            Pointer(run, 100, 100, 300, 150);
            string panned = Camera(run);
            Assert.NotEqual(top, panned);
            // Panning in 2-D changes the camera line but not its first two rotation components.
            Assert.Equal(Regex.Match(top, @"rotation=\([^,]*, [^,]*").Value, Regex.Match(panned, @"rotation=\([^,]*, [^,]*").Value);
        }

        [Fact]
        public void ACameraResetOnANarrowScreenKeepsTheFieldOfView()
        {
            // A square 1000x1000 screen is set for this test. The finally block restores
            // 1920x1080, which other tests assume, for example the centre point above.
            UnityEngine.Screen.SetResolution(1000, 1000, false);
            var go = new UnityEngine.GameObject("Camera", typeof(UnityEngine.Camera));
            try
            {
                var controller = go.AddComponent<CameraController.CameraController_old>();
                // Reset twice: the second reset must leave the field of view the first one gave,
                // to 3 decimals.
                controller.ResetCamera();
                float fieldOfView = go.GetComponent<UnityEngine.Camera>().fieldOfView;
                controller.ResetCamera();
                Assert.Equal(fieldOfView, go.GetComponent<UnityEngine.Camera>().fieldOfView, 3);
            }
            finally
            {
                UnityEngine.Screen.SetResolution(1920, 1080, false);
                UnityEngine.Object.DestroyImmediate(go);
            }
        }
        [Fact]
        public void AProductDroppedBesideAnotherSnapsToIt()
        {
            using var run = new ProgramRun();
            run.LogIn();
            PlaceProduct(run);
            var a = WaitForProducts(run, 1)[0];
            Click(run, a.ScreenX, a.ScreenY);

            // where one metre along X towards the middle is on the screen: twice the way to the handler at that side
            var right = Regex.Matches(run.Do("scene"), @"scale handler at \(([-\d.]+), [-\d.]+, [-\d.]+\) axis=\(1, 0, 0\) screen=\(([-\d.]+), ([-\d.]+)\)")
                .First(m => (F(m.Groups[1].Value) > a.X) == (a.X < 0));
            // The point twice as far as that handler stands for one metre along X. For example,
            // product at 900 and handler at 950 gives 1000.
            float targetX = a.ScreenX + 2 * (F(right.Groups[2].Value) - a.ScreenX), targetY = a.ScreenY + 2 * (F(right.Groups[3].Value) - a.ScreenY);

            // a copy one metre behind, dropped about one metre beside the first, snaps side to side
            run.Ok("key LeftControl+C");
            run.Ok("key LeftControl+V");
            WaitForProducts(run, 2);
            run.Do("wait 0.5");
            // dragged towards that place until it lands there (a drag turns pixels into metres as at the view's centre)
            var snapped = Products(run);
            // Up to six drags toward the target, stopping once the gap along X is 1 within 0.001.
            // Index 1 is taken to be the pasted copy.
            for (int i = 0; i < 6 && System.Math.Abs(System.Math.Abs(snapped[1].X - snapped[0].X) - 1) > 0.001f; i++)
            {
                Pointer(run, snapped[1].ScreenX, snapped[1].ScreenY, targetX, targetY);
                snapped = Products(run);
            }
            // Snapped means exactly 1 m apart along X and level along Z.
            Assert.True(System.Math.Abs(System.Math.Abs(snapped[1].X - snapped[0].X) - 1) < 0.001f && System.Math.Abs(snapped[1].Z - snapped[0].Z) < 0.001f,
                run.Do("scene"));
        }
        /// <summary>
        /// Opens the document options, switches to the full menu and waits for the floor materials.
        /// It returns the screen dump after half a second so the slider text can be read.
        /// </summary>
        private static string OpenFullDocumentOptions(ProgramRun run)
        {
            run.Ok("click Document(Clone)/DocumentOptionsButton");
            run.WaitForScreen("SmallButtonsFooterHandler(Clone)/fullMenuButton [button, interactable]");
            run.Ok("click SmallButtonsFooterHandler(Clone)/fullMenuButton");
            run.WaitForScreen("MaterialSelector(Clone)/itemsContainer/FloorWood [button, interactable]");
            run.Do("wait 0.5");
            return run.Do("screen");
        }

        [Fact]
        public void TheFloorMaterialAndBrightnessAreKeptInTheDocument()
        {
            using var run = new ProgramRun();
            run.LogIn();
            // Brightness starts at 100%, and the click on the slider must change it.
            Assert.Contains("fullLayoutGroup/Slider(Clone)/valueText text=\"100%\"", OpenFullDocumentOptions(run));
            run.Ok("click MaterialSelector(Clone)/itemsContainer/FloorWood");
            run.Ok("click fullLayoutGroup/Slider(Clone)/slider");
            run.Do("wait 0.5");
            Assert.Contains("floor size=(5, 5, 5) enabled=True material=FloorWood", run.Do("scene"));
            // The whole value text is kept, to compare it after the restart.
            string brightness = Regex.Match(run.Do("screen"), @"fullLayoutGroup/Slider\(Clone\)/valueText text=""[^""]*""").Value;
            Assert.DoesNotContain("100%", brightness);

            run.Ok("click OptionsMenu(Clone)/Accept(Clone)/button");
            run.WaitForScreen("Document(Clone)/SaveButton(Clone)/button [button, interactable]");
            run.Ok("click Document(Clone)/SaveButton(Clone)/button");
            // Waits until the serialized saved data holds the chosen material before restarting.
            run.WaitForData(data => Newtonsoft.Json.JsonConvert.SerializeObject(data).Contains("FloorWood"));
            run.Restart();
            // The program's own LogIn is not used here, since after a restart the helper has to
            // handle the remembered user's form.
            LogIn(run);
            OpenDocument(run);
            // The brightness and the material both come back from the saved document.
            Assert.Contains(brightness, OpenFullDocumentOptions(run));
            Assert.Contains("material=FloorWood", run.Do("scene"));
        }
    }
}
