/*
 * drives the program through a ProgramRun as a user would, with text commands such as click, type,
 * wait and scene, and checks what the server stored by reading its JSON data file. Each test first
 * logs in to a document; each step then waits for its control to show as interactable before
 * acting, so the steps follow the program's pace rather than fixed delays. WaitForServer polls the
 * data file, reduced to document name → revision count, and the tests compare those counts to tell
 * a save from none. Tests about what survives a restart call Restart, then LogInAgain on the short
 * login form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace IxvoNo.Tests
{
    /// <summary>
    /// the documents as a user works them: the list, create and open, rename or save as new, save and autosave, delete,
    /// the document options, the doc viewer; and a saved document reopening after the program restarts
    /// </summary>
    [Collection(PlayerLoopCollection.Name)]
    public class DocumentTests
    {
        /// <summary>
        /// path prefix of the documents list's elements; as the checks read the screen, a second
        /// element of the same name carries a "#2" suffix
        /// </summary>
        private const string List = "DocumentsList(Clone)/MinimizableList(Clone)/contentScrollRect/Viewport/fullLayoutGroup/";
        /// <summary>
        /// path prefix of the document options menu's fields
        /// </summary>
        private const string Options = "OptionsMenu(Clone)/fullLayoutGroup/";

        /// <summary>
        /// one save gives the server exactly one revision; the list then shows a single element,
        /// captioned "Current state" and marked as available offline
        /// </summary>
        [Fact]
        public void MyDocumentsListsTheSavedDocumentWithItsAvailability()
        {
            using var run = new ProgramRun();
            LogInToDocument(run);
            Click(run, "Document(Clone)/SaveButton(Clone)/button");
            // the list is opened only once the file holds the save, so it lists a document the
            // server already has
            WaitForServer(run, documents => documents.Values.Sum() == 1);

            OpenMyDocuments(run);
            string screen = run.WaitForScreen(List + "DocumentsListElement(Clone)/captionText text=\"Current state\"");
            // the trailing newline matches the marker's own line, not the path of something under
            // it
            Assert.Contains(List + "DocumentsListElement(Clone)/AvailableOfflineMarker\n", screen);
            Assert.DoesNotContain(List + "DocumentsListElement(Clone)#2", screen);
        }

        /// <summary>
        /// the document is saved as "Stand A", then a new one is made from the documents list
        /// </summary>
        private static void SaveStandAAndMakeANewDocument(ProgramRun run)
        {
            // leaves the new document's options menu open: callers either accept it unnamed or
            // type a name first
            LogInToDocument(run);
            NameDocument(run, "Stand A");
            Click(run, "OptionsMenu(Clone)/Accept(Clone)/button");
            // accepting the options saves the named document; it must be on the server before the
            // list is opened
            WaitForServer(run, documents => documents.ContainsKey("Stand A"));
            OpenMyDocuments(run);
            Click(run, List + "NewDocumentsListElement(Clone)/button");
        }

        [Fact]
        public void TheListSearchMatchesTheNameOrTheId()
        {
            using var run = new ProgramRun();
            SaveStandAAndMakeANewDocument(run);
            Click(run, "OptionsMenu(Clone)/Accept(Clone)/button");
            // the second document was accepted with no name, which ServerDocuments keys as ""
            WaitForServer(run, documents => documents.ContainsKey("Stand A") && documents.ContainsKey(""));

            OpenMyDocuments(run);
            // both elements must be listed before searching, or the filter's effect could not be
            // told from a list still loading
            run.WaitForScreen(List + "DocumentsListElement(Clone)#2/captionText");
            // typed in lower case: the check below needs "Stand A" to match, so the search ignores
            // case
            run.Ok("type " + List + "SearchPanel(Clone)/input stand a");
            string screen = run.WaitForScreen(s => !s.Contains(List + "DocumentsListElement(Clone)#2/"));
            Assert.Contains(List + "DocumentsListElement(Clone)/captionText text=\"Stand A\"", screen);

            // the unnamed document's id is read from the server's file, as the screen does not
            // show it
            using var data = JsonDocument.Parse(File.ReadAllText(run.Server.DataFile));
            string unnamedId = data.RootElement.GetProperty("Documents").EnumerateArray()
                .Single(d => d.GetProperty("Name").GetString() == "").GetProperty("Id").GetString();
            // the id's first 8 characters alone must find the unnamed document, which the list
            // captions "Current state"
            run.Ok("type " + List + "SearchPanel(Clone)/input " + unnamedId.Substring(0, 8));
            run.WaitForScreen(List + "DocumentsListElement(Clone)/captionText text=\"Current state\"");
        }

        /// <summary>
        /// a named document keeps its products over a restart, and each save that changes something
        /// adds exactly one revision
        /// </summary>
        [Fact]
        public void ANewDocumentOpensAndReopensAfterARestartWithWhatItHeld()
        {
            using var run = new ProgramRun();
            LogInToDocument(run);
            OpenMyDocuments(run);
            Click(run, List + "NewDocumentsListElement(Clone)/button");
            // a new document's options open with an empty name field
            run.WaitForScreen(Options + "TitledInput(Clone)/input input=\"\"");
            run.Ok("type " + Options + "TitledInput(Clone)/input Stand A");
            Click(run, "OptionsMenu(Clone)/Accept(Clone)/button");
            run.WaitForScreen("Document(Clone)/DocumentNameText text=\"Stand A\"");
            // accepting the options saved the named document
            WaitForServer(run, documents => documents.GetValueOrDefault("Stand A") == 1);
            PlaceProduct(run);
            // and a curved wall, whose banner option holds an empty list
            Click(run, "Document(Clone)/ChooseProductForPlaceButton");
            // exactly one line must end with the third element's "Curved wall" caption, so the
            // click below opens that product and no other
            run.WaitForScreen(screen => screen.Split('\n').Count(line => line.EndsWith("ProductsListElement(Clone)#3/Name text=\"Curved wall\"")) == 1);
            run.Ok("click ProductsListElement(Clone)#3/ButtonOpen");
            // as the tests read it, the scene text holds a "product <name>" entry for each placed
            // product
            WaitForScene(run, scene => scene.Contains("product Curved wall"));
            Click(run, "Document(Clone)/SaveButton(Clone)/button");
            // revision 1 came from accepting the options, revision 2 is this save with both
            // products
            WaitForServer(run, documents => documents.GetValueOrDefault("Stand A") == 2);

            // after the restart the last document opens straight after the short login, as the
            // waits below expect
            run.Restart();
            LogInAgain(run);
            run.WaitForScreen("Document(Clone)/DocumentNameText text=\"Stand A\"");
            WaitForScene(run, scene => scene.Contains("product Wall panel 100 cm") && scene.Contains("product Curved wall"));

            // reopened as it was saved: nothing to save; a change saved after it is the one new revision
            Click(run, "Document(Clone)/SaveButton(Clone)/button");
            // the save button is interactable again once the click is handled; the count checked
            // at the end shows this unchanged save added no revision
            run.WaitForScreen("Document(Clone)/SaveButton(Clone)/button [button, interactable]");
            Click(run, "Document(Clone)/DocumentOptionsButton");
            // the X size field starts at 5 and must be editable before 8 is typed
            run.WaitForScreen("Dimensions(Clone)/inputXroot/inputX input=\"5\" [input, interactable]");
            run.Ok("type Dimensions(Clone)/inputXroot/inputX 8");
            Click(run, "OptionsMenu(Clone)/Accept(Clone)/button");
            // the floor size sits as JSON text inside the data, so once serialized its quotes
            // appear escaped, as in FloorSize\":{\"x\":8.0
            run.WaitForData(data => Newtonsoft.Json.JsonConvert.SerializeObject(data).Contains("FloorSize\\\":{\\\"x\\\":8.0"));
            // 3 = 1 (named) + 1 (both products) + 1 (size changed); the unchanged save in between
            // added none
            Assert.Equal(3, ServerDocuments(run)["Stand A"]);
        }

        [Fact]
        public void ANewNameRenamesOrSavesAsANewDocument()
        {
            using var run = new ProgramRun();
            LogInToDocument(run);
            NameDocument(run, "Stand A");
            Click(run, "OptionsMenu(Clone)/Accept(Clone)/button");
            // the renamed document must be on the server before a second name is tried
            Click(run, "Document(Clone)/SaveButton(Clone)/button");
            WaitForServer(run, documents => documents.ContainsKey("Stand A"));

            // save as new: a second document, the first keeps its name
            NameDocument(run, "Stand B");
            // the popup's second centered button saves as new: "Stand B" reaches the server
            // without a save click
            Click(run, "RenameOrSaveAsNew(Clone)/OneColumnPopup(Clone)/panel/CenteredButton(Clone)#2/button");
            WaitForServer(run, documents => documents.ContainsKey("Stand A") && documents.ContainsKey("Stand B"));

            // rename: the same document under the new name once saved
            Click(run, "OptionsMenu(Clone)/Accept(Clone)/button");
            NameDocument(run, "Stand C");
            // the popup's first centered button renames the open document, which is now "Stand B"
            Click(run, "RenameOrSaveAsNew(Clone)/OneColumnPopup(Clone)/panel/CenteredButton(Clone)/button");
            Click(run, "OptionsMenu(Clone)/Accept(Clone)/button");
            run.WaitForScreen("Document(Clone)/DocumentNameText text=\"Stand C\"");
            Click(run, "Document(Clone)/SaveButton(Clone)/button");
            var all = WaitForServer(run, documents => documents.ContainsKey("Stand C"));
            // "Stand B" is gone and "Stand A" kept: the rename applied to the document that had
            // been saved as new
            Assert.Equal(new[] { "Stand A", "Stand C" }, all.Keys.OrderBy(name => name));
        }

        [Fact]
        public void ARevisionIsSavedFromTheMenuAndByAutosaveOnlyWhenSomethingChanged()
        {
            using var run = new ProgramRun();
            LogInToDocument(run);
            PlaceProduct(run);
            Click(run, "Document(Clone)/SaveButton(Clone)/button");
            WaitForServer(run, documents => documents.Values.Sum() == 1);
            // a second click with nothing changed must add no revision
            Click(run, "Document(Clone)/SaveButton(Clone)/button");
            run.WaitForScreen("Document(Clone)/SaveButton(Clone)/button [button, interactable]");
            // gives a late save two seconds to reach the file before the count is checked
            run.Ok("wait 2");
            Assert.Equal(1, ServerDocuments(run).Values.Sum());

            // a change is saved by the autosave (every minute) without a click
            PlaceProduct(run);
            // 90 seconds covers a whole autosave interval of a minute with slack; the default 30
            // would not
            WaitForServer(run, documents => documents.Values.Sum() == 2, 90);

            // and the menu button saves before the menu opens
            Click(run, "Document(Clone)/ChooseProductForPlaceButton");
            // the second products element, "Wall panel 50 cm", is placed so there is a new change
            // for the menu button to save
            run.WaitForScreen("ProductsListElement(Clone)#2/ButtonOpen [selectable, interactable]");
            run.Ok("click ProductsListElement(Clone)#2/ButtonOpen");
            WaitForScene(run, scene => scene.Contains("product Wall panel 50 cm"));
            Click(run, "Document(Clone)/MenuButton");
            // clicking the menu button, with no save click, raises the count to 3
            WaitForServer(run, documents => documents.Values.Sum() == 3);
        }

        [Fact]
        public void ADocumentIsDeletedAfterTheQuestion()
        {
            using var run = new ProgramRun();
            LogInToDocument(run);
            NameDocument(run, "Stand A");
            Click(run, "OptionsMenu(Clone)/Accept(Clone)/button");
            Click(run, "Document(Clone)/SaveButton(Clone)/button");
            WaitForServer(run, documents => documents.ContainsKey("Stand A"));

            OpenMyDocuments(run);
            run.WaitForScreen(List + "DocumentsListElement(Clone)/captionText text=\"Stand A\"");
            // the list's delete button comes first, then the element to delete, then the
            // confirmation popup's dotted button
            Click(run, "DocumentsList(Clone)/Delete(Clone)/button");
            run.Ok("click " + List + "DocumentsListElement(Clone)/button");
            Click(run, "MessageConfirmDocumentDelete(Clone)/OneColumnPopup(Clone)/panel/DottedButton(Clone)/button");
            // no document is left at all, not even an unnamed one
            WaitForServer(run, documents => documents.Count == 0);
            run.WaitForScreen(screen => !screen.Contains("captionText text=\"Stand A\""));
        }

        [Fact]
        public void ADocumentThatCannotLoadStaysLockedButTheUserLogsOutAndOpensAnother()
        {
            using var run = new ProgramRun();
            SaveStandAAndMakeANewDocument(run);
            run.WaitForScreen(Options + "TitledInput(Clone)/input input=\"\"");
            run.Ok("type " + Options + "TitledInput(Clone)/input Stand B");
            Click(run, "OptionsMenu(Clone)/Accept(Clone)/button");
            // both documents at one revision each; "Stand B" is the later one and the one that
            // reopens
            WaitForServer(run, documents => documents.GetValueOrDefault("Stand A") == 1 && documents.GetValueOrDefault("Stand B") == 1);

            // Stand B's preview image is gone from the server: the last document no longer loads and stays locked
            run.StopServer();
            string file = File.ReadAllText(run.Server.DataFile);
            // the last "PreviewImageId" in the file belongs to "Stand B", the last document
            int standB = file.LastIndexOf("PreviewImageId");
            // only the first GUID-shaped text after that point, the preview id, is replaced by a
            // fresh GUID that names no image
            File.WriteAllText(run.Server.DataFile, file.Substring(0, standB) + new System.Text.RegularExpressions.Regex("[0-9a-f]{8}(-[0-9a-f]{4}){3}-[0-9a-f]{12}")
                .Replace(file.Substring(standB), Guid.NewGuid().ToString(), 1));
            run.StartServer();
            run.Restart();
            LogInAgain(run);
            // the trailing newline matches the locker element itself, not a path under it
            run.WaitForScreen("Document(Clone)/DocumentLocker\n");

            Click(run, "Document(Clone)/MenuButton");
            // leaving from the main menu logs out; logging in again lands on the same locked
            // document
            Click(run, "MainMenu(Clone)/Exit(Clone)/button");
            LogInAgain(run);
            run.WaitForScreen("Document(Clone)/DocumentLocker\n");

            OpenMyDocuments(run);
            // waits until both elements are listed, as their order is not fixed
            run.WaitForScreen(List + "DocumentsListElement(Clone)#2/captionText");
            // the line of whichever element is captioned "Stand A"
            string stand = run.WaitForScreen("captionText text=\"Stand A\"").Split('\n').First(line => line.Contains("captionText text=\"Stand A\""));
            // the element path is the caption line up to "/captionText"; its button opens the
            // document
            run.Ok("click " + stand.Substring(0, stand.IndexOf("/captionText")) + "/button");
            // "Stand A" opens and the locker is gone
            run.WaitForScreen(screen => screen.Contains("Document(Clone)/DocumentNameText text=\"Stand A\"") && !screen.Contains("Document(Clone)/DocumentLocker\n"));
        }

        [Fact]
        public void TheDocumentOptionsAreKeptInTheSavedDocument()
        {
            using var run = new ProgramRun();
            LogInToDocument(run);
            NameDocument(run, "Stand A");
            run.Ok("type " + Options + "Dimensions(Clone)/inputXroot/inputX 8");
            run.Ok("click " + Options + "ToggleIxvoNoVerticalLayoutGreenBackground(Clone)/toggle");
            // the green background toggle hides the material selector; its title must disappear
            // before going on
            run.WaitForScreen(screen => !screen.Contains(Options + "MaterialSelector(Clone)/title"));
            run.Ok("click " + Options + "MeasurementUnitSwitcher(Clone)/feetButton");
            Click(run, "OptionsMenu(Clone)/Accept(Clone)/button");
            Click(run, "Document(Clone)/SaveButton(Clone)/button");
            WaitForServer(run, documents => documents.ContainsKey("Stand A"));

            run.Restart();
            LogInAgain(run);
            run.WaitForScreen("Document(Clone)/DocumentNameText text=\"Stand A\"");
            Click(run, "Document(Clone)/DocumentOptionsButton");
            // the X size of 8 entered in metres shows in feet as 8 / 0.3048 = 26.2467…, to three
            // decimals 26.247
            string screen = run.WaitForScreen(Options + "Dimensions(Clone)/inputXroot/inputX input=\"26.247\"");
            // the feet button, the chosen unit, shows as not interactable
            Assert.Contains(Options + "MeasurementUnitSwitcher(Clone)/feetButton [button, not interactable]", screen);
            Assert.DoesNotContain(Options + "MaterialSelector(Clone)/title", screen);
        }

        [Fact]
        public void TheDocViewerOpensTheDocumentOfItsAddress()
        {
            using var run = new ProgramRun();
            LogInToDocument(run);
            NameDocument(run, "Stand A");
            Click(run, "OptionsMenu(Clone)/Accept(Clone)/button");
            Click(run, "Document(Clone)/SaveButton(Clone)/button");
            WaitForServer(run, documents => documents.ContainsKey("Stand A"));
            OpenMyDocuments(run);
            Click(run, List + "NewDocumentsListElement(Clone)/button");
            Click(run, "OptionsMenu(Clone)/Accept(Clone)/button");
            // the new document is open, so after the restart only the address can select "Stand A"
            run.WaitForScreen("Document(Clone)/DocumentNameText text=\"Name of the new document\"");

            // a doc viewer build, opened at an address naming the first document
            using var data = JsonDocument.Parse(File.ReadAllText(run.Server.DataFile));
            string docId = data.RootElement.GetProperty("Documents").EnumerateArray()
                .Single(d => d.GetProperty("Name").GetString() == "Stand A").GetProperty("Id").GetString();
            // a BuildConfig.json under the run's folder, copied from the test output's resources
            // with docViewerMode turned on
            string buildConfig = Path.Combine(run.Folder, "resources", "IxvoNo", "Common", "BuildConfig.json");
            Directory.CreateDirectory(Path.GetDirectoryName(buildConfig));
            File.WriteAllText(buildConfig, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "IxvoNo", "Common", "BuildConfig.json"))
                .Replace("\"docViewerMode\": false", "\"docViewerMode\": true"));
            // the address is passed quoted, with the document's id as docid
            run.Restart("\"https://viewer.example/?docid=" + docId + "\"");
            LogInAgain(run);

            string screen = run.WaitForScreen("Document(Clone)/DocumentNameText text=\"Stand A\"");
            // in the viewer the save button and the product chooser are not offered as buttons
            Assert.DoesNotContain("Document(Clone)/SaveButton(Clone)/button [button", screen);
            Assert.DoesNotContain("Document(Clone)/ChooseProductForPlaceButton [button", screen);
        }

        /// <summary>
        /// from the start to the first document (the first login shows the tutorial before it)
        /// </summary>
        private static void LogInToDocument(ProgramRun run)
        {
            // waits until the menu button is interactable, past the tutorial of the first login
            run.LogIn();
            run.WaitForScreen("Document(Clone)/MenuButton [button, interactable]");
        }

        /// <summary>
        /// after a restart: the last user's password on the short login form
        /// </summary>
        private static void LogInAgain(ProgramRun run)
        {
            // the password field must be interactable before typing into it
            WaitUntilInteractable(run, "LoginHalf(Clone)/OneColumnPopup(Clone)/panel/TitledInput(Clone)/input");
            // ProgramRun.AdminPassword is the password typed on the short login form
            run.Ok("type LoginHalf(Clone)/OneColumnPopup(Clone)/panel/TitledInput(Clone)/input " + ProgramRun.AdminPassword);
            Click(run, "LoginHalf(Clone)/Accept(Clone)/button");
        }

        private static void WaitUntilInteractable(ProgramRun run, string path)
        {
            // "path " with a space keeps paths under the element from matching; the ",
            // interactable]" ending accepts any element kind
            run.WaitForScreen(screen => screen.Split('\n').Any(line => line.StartsWith(path + " ") && line.TrimEnd().EndsWith(", interactable]")));
        }

        private static void Click(ProgramRun run, string path)
        {
            // waits until the path shows as an interactable button, then clicks it
            run.WaitForScreen(path + " [button, interactable]");
            run.Ok("click " + path);
        }

        private static void OpenMyDocuments(ProgramRun run)
        {
            Click(run, "Document(Clone)/MenuButton");
            // the main menu's first toggle, shown off, opens the documents list
            run.WaitForScreen("MainMenu(Clone)/layoutGroup/MainMenuButtonIndent0(Clone)/toggle [off] [toggle, interactable]");
            run.Ok("click MainMenu(Clone)/layoutGroup/MainMenuButtonIndent0(Clone)/toggle");
            // the list is ready once its new-document button is interactable
            run.WaitForScreen(List + "NewDocumentsListElement(Clone)/button [button, interactable]");
        }

        /// <summary>
        /// the document options in the full menu: a name, then accepted
        /// </summary>
        private static void NameDocument(ProgramRun run, string name)
        {
            Click(run, "Document(Clone)/DocumentOptionsButton");
            // "input=" with no value matches the name field whatever it holds
            run.WaitForScreen(Options + "TitledInput(Clone)/input input=");
            run.Ok("type " + Options + "TitledInput(Clone)/input " + name);
        }

        private static void PlaceProduct(ProgramRun run)
        {
            Click(run, "Document(Clone)/ChooseProductForPlaceButton");
            // the first products element, whose placing puts "Wall panel 100 cm" in the scene
            run.WaitForScreen("ProductsListElement(Clone)/ButtonOpen [selectable, interactable]");
            run.Ok("click ProductsListElement(Clone)/ButtonOpen");
            WaitForScene(run, scene => scene.Contains("product Wall panel 100 cm"));
        }

        /// <summary>
        /// asks for the scene, then waits 0.3 s of program time, until the condition holds; fails
        /// after 30 s of wall time, showing the last scene
        /// </summary>
        private static string WaitForScene(ProgramRun run, Func<string, bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                string scene = run.Do("scene");
                if (condition(scene)) return scene;
                Assert.True(clock.Elapsed.TotalSeconds < 30, "timed out; last scene:\n" + scene);
                run.Do("wait 0.3");
            }
        }

        /// <summary>
        /// the server's documents: name → number of saved revisions
        /// </summary>
        private static Dictionary<string, int> ServerDocuments(ProgramRun run)
        {
            // documents with the same name are merged and their revision arrays summed: two
            // unnamed documents with 1 and 2 revisions give ""=3
            using var data = JsonDocument.Parse(File.ReadAllText(run.Server.DataFile));
            return data.RootElement.GetProperty("Documents").EnumerateArray()
                .GroupBy(d => d.GetProperty("Name").GetString() ?? "")
                .ToDictionary(g => g.Key, g => g.Sum(d => d.GetProperty("Revisions").GetArrayLength()));
        }

        /// <summary>
        /// reads the file every 300 ms until the condition holds; on timeout the message lists each
        /// name=count
        /// </summary>
        private static Dictionary<string, int> WaitForServer(ProgramRun run, Func<Dictionary<string, int>, bool> condition, double seconds = 30)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                var documents = ServerDocuments(run);
                if (condition(documents)) return documents;
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out; server documents: " + string.Join(", ", documents.Select(p => p.Key + "=" + p.Value)));
                Thread.Sleep(300);
            }
        }
    }
}
