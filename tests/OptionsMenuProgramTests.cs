/*
 * Drives the running program by text commands to check that the document options menu keeps what
 * is accepted: a name, feet as the unit, a width of 20 and a wood floor. It also checks that a
 * material change is undone on Cancel and that an image added on the floor's artboard stays there.
 * Each command is sent with Ok and followed by a WaitForScreen, which blocks until the screen text
 * shows the expected element and so keeps the clicks in step with the interface.
 */
using System.IO;
using Xunit;

namespace IxvoNo.Tests
{
    /// <summary>
    /// issue 13 through the host: the document options menu and the floor artwork
    /// </summary>
    [Collection(PlayerLoopCollection.Name)]
    public class OptionsMenuProgramTests
    {
        /// <summary>
        /// Prefix of every field inside the menu; screen lines are matched as this prefix plus the
        /// element path and its state.
        /// </summary>
        private const string Menu = "OptionsMenu(Clone)/fullLayoutGroup/";

        [Fact]
        public void DocumentNameUnitsFloorSizeMaterialAndArtworkAreKept()
        {
            using var run = new ProgramRun();
            ReportsProgramTests.OpenDocument(run);

            OpenOptions(run);
            run.Ok("type " + Menu + "TitledInput(Clone)/input Booth 12");
            run.Ok("click " + Menu + "MeasurementUnitSwitcher(Clone)/feetButton");
            // Waits for the unit symbol to read Feet before the width is typed, so the 20 is
            // entered after the switch has taken effect.
            run.WaitForScreen(Menu + "Dimensions(Clone)/inputXroot/inputXUnitSymbol text=\"Feet\"");
            run.Ok("type " + Menu + "Dimensions(Clone)/inputXroot/inputX 20");
            run.Ok("click " + Menu + "MaterialSelector(Clone)/itemsContainer/FloorWood");
            run.Ok("click OptionsMenu(Clone)/Accept(Clone)/button");
            run.WaitForScreen("Document(Clone)/DocumentNameText text=\"Booth 12\"");

            // a change that is cancelled is undone
            OpenOptions(run);
            run.Ok("click " + Menu + "MaterialSelector(Clone)/itemsContainer/FloorCarpetBlue");
            run.Ok("click OptionsMenu(Clone)/Cancel(Clone)/button");
            // The menu counts as closed once its Cancel button is no longer listed as an
            // interactable button.
            run.WaitForScreen(screen => !screen.Contains("OptionsMenu(Clone)/Cancel(Clone)/button [button, interactable]"));

            string screen = OpenOptions(run);
            Assert.Contains(Menu + "Dimensions(Clone)/inputXroot/inputX input=\"20\"", screen);
            Assert.Contains(Menu + "MeasurementUnitSwitcher(Clone)/feetButton [button, not interactable]", screen);
            Assert.Contains(Menu + "MaterialSelector(Clone)/valueText text=\"Wood\"", screen);

            // the floor's artwork: an image uploaded on the document's artboard stays on it
            string image = Path.Combine(run.Folder, "logo.png");
            File.WriteAllBytes(image, new UnityEngine.Texture2D(64, 32).EncodeToPNG());
            run.Ok("click " + Menu + "ArtboardButton(Clone)/button");
            run.WaitForScreen("Artboard(Clone)/addButton [button, interactable]");
            run.Ok("file " + image);
            run.Ok("click Artboard(Clone)/addButton");
            run.WaitForScreen("Artboard(Clone)/workArea/Decal(Clone)");
            run.WaitForScreen("Artboard(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click Artboard(Clone)/Accept(Clone)/button");
            run.WaitForScreen(screen2 => !screen2.Contains("Artboard(Clone)/Accept"));

            // Accepting the artboard may or may not leave the options menu on screen, so the menu
            // is opened again only when its artboard button is missing.
            if (!run.Do("screen").Contains(Menu + "ArtboardButton(Clone)/button [button, interactable]"))
                OpenOptions(run);
            run.WaitForScreen(Menu + "ArtboardButton(Clone)/button [button, interactable]");
            run.Ok("click " + Menu + "ArtboardButton(Clone)/button");
            run.WaitForScreen("Artboard(Clone)/workArea/Decal(Clone)");
        }

        private static string OpenOptions(ProgramRun run)
        {
            run.WaitForScreen("Document(Clone)/DocumentOptionsButton [button, interactable]");
            run.Ok("click Document(Clone)/DocumentOptionsButton");
            // An input= value on the title field marks the menu as filled in; the whole screen
            // text is returned so callers can assert on it.
            return run.WaitForScreen(Menu + "TitledInput(Clone)/input input=");
        }
    }
}
