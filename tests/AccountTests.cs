/*
 * Drives the whole program through its account screens, with a fresh ProgramRun for each test.
 * Each test sends text commands (click, type, down, drag, up, wait) through Ok and blocks on
 * WaitForScreen until the screen text shows an expected line or passes a predicate. The screen
 * text has one line per object path, with attributes such as "[button, interactable]" or
 * text="..." after the path. Most steps first wait for their target to show as interactable, so a
 * command is only sent to a control that is ready for it. Some tests also read or edit files the
 * run exposes (the mail outbox, the server's data file, a client setting file) and stop or restart
 * the server.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace IxvoNo.Tests
{
    /// <summary>
    /// the account screens as a user works them: login, password reset, first login, main menu, accounts list, logout
    /// </summary>
    [Collection(PlayerLoopCollection.Name)]
    public class AccountTests
    {
        /// <summary>
        /// Path prefix of the login popup's panel; tests append a child path such as
        /// TitledInput(Clone)#2/input to it to address one field.
        /// </summary>
        private const string Login = "LoginFull(Clone)/OneColumnPopup(Clone)/panel/";

        /// <summary>
        /// Waits for the sign-in link, clicks it, then waits until the field that later takes the
        /// password is interactable, so callers can type into the form right away.
        /// </summary>
        private static void OpenLoginForm(ProgramRun run)
        {
            run.WaitForScreen("LinkButton(Clone)/button [button, interactable]");
            run.Ok("click SignUpSignIn(Clone)/OneColumnPopup(Clone)/panel/LinkButton(Clone)/button");
            WaitUntilInteractable(run, Login + "TitledInput(Clone)#2/input");
        }

        /// <summary>
        /// Matches a line whose path is the given path, or ends with "/" plus it, followed by a
        /// space, so a short path cannot match the tail of a longer segment name. The line must
        /// also end with ", interactable]": "[button, not interactable]" ends in "not
        /// interactable]" and fails because it lacks the comma.
        /// </summary>
        private static void WaitUntilInteractable(ProgramRun run, string path)
        {
            run.WaitForScreen(screen => screen.Split('\n').Any(line => (line.StartsWith(path + " ") || line.Contains("/" + path + " ")) && line.TrimEnd().EndsWith(", interactable]")));
        }

        /// <summary>
        /// Accept stays disabled until both fields hold text; a wrong password shows the error, and
        /// the reset flow opens with the typed e-mail already filled in.
        /// </summary>
        [Fact]
        public void LoginNeedsBothFieldsAndAWrongPasswordLeadsToTheResetMail()
        {
            using var run = new ProgramRun();
            OpenLoginForm(run);

            run.Ok("type " + Login + "TitledInput(Clone)/input " + ProgramRun.AdminEMail);
            // With only the e-mail typed, Accept must show as not interactable.
            run.WaitForScreen("LoginFull(Clone)/Accept(Clone)/button [button, not interactable]");
            run.Ok("type " + Login + "TitledInput(Clone)#2/input wrong");
            run.WaitForScreen("LoginFull(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click LoginFull(Clone)/Accept(Clone)/button");

            // The screen text returned once the reset link is ready must still hold the login
            // form, so the failed login did not leave it.
            string screen = run.WaitForScreen("TitledButton(Clone)/button [button, interactable]");
            Assert.Contains("LoginFull(Clone)", screen);
            run.WaitForScreen("ErrorMessage(Clone)/text(Clone) text=\"Unknown e-mail address or wrong password.\"");

            run.Ok("click " + Login + "TitledButton(Clone)/button");
            // The reset screen must carry the e-mail from the login form as its input value.
            Assert.Contains("input=\"" + ProgramRun.AdminEMail + "\"", run.WaitForScreen("ResetPassword(Clone)/Accept(Clone)/button [button, interactable]"));
            run.Ok("click ResetPassword(Clone)/Accept(Clone)/button");
            // Back on the login form once the reset is accepted; only then is the outbox read.
            WaitUntilInteractable(run, Login + "TitledInput(Clone)#2/input");

            // Every file under the outbox, at any depth, is read as text; Single fails the test
            // unless exactly one file holds the quoted ResetPassword marker, so a second reset
            // mail would fail it too.
            string mail = Directory.GetFiles(run.Outbox, "*", SearchOption.AllDirectories)
                .Select(File.ReadAllText).Single(text => text.Contains("\"ResetPassword\""));
            Assert.Contains(ProgramRun.AdminEMail, mail);
        }

        [Fact]
        public void TheAdminSeesTheAccountsAndLogsOut()
        {
            using var run = new ProgramRun();
            OpenLoginForm(run);
            run.Ok("type " + Login + "TitledInput(Clone)/input " + ProgramRun.AdminEMail);
            run.Ok("type " + Login + "TitledInput(Clone)#2/input " + ProgramRun.AdminPassword);
            run.WaitForScreen("LoginFull(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click LoginFull(Clone)/Accept(Clone)/button");

            // the first login on this device shows the tutorial, then the document
            run.WaitForScreen("Tutorial(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click Tutorial(Clone)/Accept(Clone)/button");
            run.WaitForScreen("Document(Clone)/MenuButton [button, interactable]");
            run.Ok("click Document(Clone)/MenuButton");

            // The menu must list User accounts; the toggle at #6 is then waited for on its own,
            // because a ready Exit button does not show that the toggle is ready.
            string menu = run.WaitForScreen("MainMenu(Clone)/Exit(Clone)/button [button, interactable]");
            Assert.Contains("text=\"User accounts\"", menu);
            WaitUntilInteractable(run, "MainMenu(Clone)/layoutGroup/MainMenuButtonIndent0(Clone)#6/toggle");
            run.Ok("click MainMenu(Clone)/layoutGroup/MainMenuButtonIndent0(Clone)#6/toggle");
            // The accounts list is open once the admin's e-mail shows as a caption.
            run.WaitForScreen("AccountsListElement(Clone)/captionText text=\"" + ProgramRun.AdminEMail + "\"");

            // The list's menu button returns to the main menu, whose Exit logs out; the
            // half-height login form then shows the name text Administrator.
            run.Ok("click AccountsList(Clone)/MinimizableList(Clone)/menuButton");
            run.WaitForScreen("MainMenu(Clone)/Exit(Clone)/button [button, interactable]");
            run.Ok("click MainMenu(Clone)/Exit(Clone)/button");
            run.WaitForScreen("LoginHalf(Clone)/OneColumnPopup(Clone)/panel/User(Clone)/nameText text=\"Administrator\"");
        }

        /// <summary>
        /// Signing up needs the four fields and the toggle in the team column; Accept stays
        /// disabled after the fields are typed until the toggle is clicked.
        /// </summary>
        [Fact]
        public void ANewUserSignsUpAndPicksALanguage()
        {
            using var run = new ProgramRun();
            run.WaitForScreen("CenteredButton(Clone)/button [button, interactable]");
            run.Ok("click SignUpSignIn(Clone)/OneColumnPopup(Clone)/panel/CenteredButton(Clone)/button");

            // User fields sit in the second vertical group of the first horizontal group, team
            // fields in the second vertical group of the second horizontal group.
            const string user = "SignUp(Clone)/OneColumnPopup(Clone)/panel/HorizontalLayoutGroup/VerticalLayoutGroup#2/";
            const string team = "SignUp(Clone)/OneColumnPopup(Clone)/panel/HorizontalLayoutGroup#2/VerticalLayoutGroup#2/";
            WaitUntilInteractable(run, team + "TitledInput(Clone)/input");
            run.Ok("type " + user + "TitledInput(Clone)/input Eve");
            run.Ok("type " + user + "TitledInput(Clone)#2/input eve@example.com");
            run.Ok("type " + user + "TitledInput(Clone)#3/input secret");
            run.Ok("type " + team + "TitledInput(Clone)/input Eves");
            run.WaitForScreen("SignUp(Clone)/Accept(Clone)/button [button, not interactable]");
            run.Ok("click " + team + "ToggleIxvoNoVerticalLayoutNoBackground(Clone)/toggle");
            run.WaitForScreen("SignUp(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click SignUp(Clone)/Accept(Clone)/button");

            run.WaitForScreen("Tutorial(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click Tutorial(Clone)/Accept(Clone)/button");
            run.WaitForScreen("Document(Clone)/MenuButton [button, interactable]");
            run.Ok("click Document(Clone)/MenuButton");
            // The menu's user name must be the one just signed up with.
            Assert.Contains("User(Clone)/nameText text=\"Eve\"", run.WaitForScreen("MainMenu(Clone)/SelectLanguageButton(Clone)/button [button, interactable]"));

            run.Ok("click MainMenu(Clone)/SelectLanguageButton(Clone)/button");
            // The screen must show a Deutsch entry before the selector's second entry is clicked.
            Assert.Contains("text=\"Deutsch\"", run.WaitForScreen("ProductsListCategory(Clone)#2/button [button, interactable]"));
            run.Ok("click LanguageSelector(Clone)/SelectorPopup(Clone)/panel/ProductsListCategory(Clone)#2/button");
            // The selector is closed once no line of the screen mentions it.
            run.WaitForScreen(screen => !screen.Contains("LanguageSelector(Clone)"));

            // The predicate ignores the screen and reads the server's data file each time it is
            // checked, so the test ends only once the saved language is 2.
            run.WaitForScreen(screen => File.ReadAllText(run.Server.DataFile).Contains("\"Language\": 2"));
        }

        [Fact]
        public void AWorkingLanguageIsKeptWhenTheUsersLanguageFailsToLoad()
        {
            using var run = new ProgramRun();
            // the admin's language (German) names a language pack that the server lacks
            run.StopServer();
            // The file is edited while the server is stopped. The first Replace sets the stored
            // language from 1 to 2. The second rewrites a settings value that is JSON kept inside
            // a string, which is why its quotes are backslash-escaped, so that its pack list names
            // de instead of en. Replace leaves the text unchanged when nothing matches, so a
            // change to the file's format would turn this into a plain login test.
            File.WriteAllText(run.Server.DataFile, File.ReadAllText(run.Server.DataFile).Replace("\"Language\": 1,", "\"Language\": 2,")
                .Replace("{\\\"Language\\\":2,\\\"LanguagePackNames\\\":[\\\"en\\\"]}", "{\\\"Language\\\":2,\\\"LanguagePackNames\\\":[\\\"de\\\"]}"));
            // The server starts first, then the program, so the program comes up against the
            // server running on the edited file.
            run.StartServer();
            run.Restart();

            run.LogIn();
            run.Ok("click Document(Clone)/MenuButton");
            // The menu still reads User accounts, so the language that worked before is kept.
            Assert.Contains("text=\"User accounts\"", run.WaitForScreen("MainMenu(Clone)/Exit(Clone)/button [button, interactable]"));
        }
    

        [Fact]
        public void TheAdminAddsAnAccountMergesItsTeamAndLogsInAsItsSpy()
        {
            using var run = new ProgramRun();
            // the test tools setting that the login form reads for its spy field
            string typedCache = Path.Combine(run.Folder, "client", "TypedCache");
            // Written before the login form opens; the spy field typed into at the end is
            // TitledInput(Clone)#3.
            Directory.CreateDirectory(typedCache);
            File.WriteAllText(Path.Combine(typedCache, "IxvoNo.Configuration.TestTools.json"), "{\"enableSpyLogin\": true}");

            OpenLoginForm(run);
            run.Ok("type " + Login + "TitledInput(Clone)/input " + ProgramRun.AdminEMail);
            run.Ok("type " + Login + "TitledInput(Clone)#2/input " + ProgramRun.AdminPassword);
            run.WaitForScreen("LoginFull(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click LoginFull(Clone)/Accept(Clone)/button");
            run.WaitForScreen("Tutorial(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click Tutorial(Clone)/Accept(Clone)/button");
            run.WaitForScreen("Document(Clone)/MenuButton [button, interactable]");
            run.Ok("click Document(Clone)/MenuButton");

            // a new account, with its own team
            WaitUntilInteractable(run, "MainMenu(Clone)/layoutGroup/MainMenuButtonIndent0(Clone)#6/toggle");
            run.Ok("click MainMenu(Clone)/layoutGroup/MainMenuButtonIndent0(Clone)#6/toggle");
            WaitUntilInteractable(run, "NewAccountsListElement(Clone)/button");
            run.Ok("click NewAccountsListElement(Clone)/button");
            const string user = "SignUp(Clone)/OneColumnPopup(Clone)/panel/HorizontalLayoutGroup/VerticalLayoutGroup#2/";
            const string team = "SignUp(Clone)/OneColumnPopup(Clone)/panel/HorizontalLayoutGroup#2/VerticalLayoutGroup#2/";
            WaitUntilInteractable(run, team + "TitledInput(Clone)/input");
            run.Ok("type " + user + "TitledInput(Clone)/input Carl");
            run.Ok("type " + user + "TitledInput(Clone)#2/input carl@example.com");
            run.Ok("type " + user + "TitledInput(Clone)#3/input secret");
            run.Ok("type " + team + "TitledInput(Clone)/input Carls");
            run.WaitForScreen("SignUp(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click SignUp(Clone)/Accept(Clone)/button");
            // Waits until the new account's caption shows and exactly one screen line is just
            // AccountsList(Clone), with nothing after the path.
            run.WaitForScreen(screen => screen.Contains("captionText text=\"carl@example.com\"") && screen.Split('\n').Count(line => line == "AccountsList(Clone)") == 1);

            // the teams: Carl's team dropped onto the other one, which is kept
            run.Ok("click AccountsList(Clone)/MinimizableList(Clone)/menuButton");
            // The toggle at #5 opens the teams list, while the one at #6 opens the accounts list.
            WaitUntilInteractable(run, "MainMenu(Clone)/layoutGroup/MainMenuButtonIndent0(Clone)#5/toggle");
            run.Ok("click MainMenu(Clone)/layoutGroup/MainMenuButtonIndent0(Clone)#5/toggle");
            string teams = run.WaitForScreen("captionText text=\"Carls\"");
            // Takes the path part of the line with the Carls caption, the text before its first
            // space, and swaps /captionText for /button; this relies on the path holding no
            // spaces.
            string carls = teams.Split('\n').Single(line => line.Contains("captionText text=\"Carls\"")).Split(' ')[0].Replace("/captionText", "/button");
            WaitUntilInteractable(run, carls);
            // Press, hold through the wait, then move and release on the same button; the merge
            // popup waited for next must follow from this gesture.
            run.Ok("down " + carls + " 960 540");
            run.Ok("wait 1.5");
            run.Ok("drag " + carls + " 961 541");
            run.Ok("up " + carls + " 961 541");
            string merge = run.WaitForScreen("MergeTeams(Clone)/Cancel(Clone)/button [button, interactable]");
            // The second centred button in the merge popup must carry the other team's name, and
            // clicking it keeps that team.
            Assert.Contains("CenteredButton(Clone)#2/buttonLabel1 text=\"IxvoNo\"", merge);
            run.Ok("click MergeTeams(Clone)/OneColumnPopup(Clone)/panel/CenteredButton(Clone)#2/button");
            // Done once the popup is gone, the kept team's caption is shown and the Carls caption
            // is not.
            run.WaitForScreen(screen => !screen.Contains("MergeTeams(Clone)") && screen.Contains("captionText text=\"IxvoNo\"") && !screen.Contains("captionText text=\"Carls\""));

            // logged out, then in again as the admin watching Carl
            run.Ok("click TeamsList(Clone)/MinimizableList(Clone)/menuButton");
            WaitUntilInteractable(run, "MainMenu(Clone)/Exit(Clone)/button");
            run.Ok("click MainMenu(Clone)/Exit(Clone)/button");
            // Cancel on the half-height form leads back to the full one. Only the password (#2)
            // and the watched account's e-mail (#3) are typed; the first field is left as the form
            // holds it.
            WaitUntilInteractable(run, "LoginHalf(Clone)/Cancel(Clone)/button");
            run.Ok("click LoginHalf(Clone)/Cancel(Clone)/button");
            WaitUntilInteractable(run, Login + "TitledInput(Clone)#2/input");
            run.Ok("type " + Login + "TitledInput(Clone)#2/input " + ProgramRun.AdminPassword);
            run.Ok("type " + Login + "TitledInput(Clone)#3/input carl@example.com");
            run.Ok("click LoginFull(Clone)/Accept(Clone)/button");
            // This login goes straight to the document, with no tutorial step.
            run.WaitForScreen("Document(Clone)/MenuButton [button, interactable]");
            run.Ok("click Document(Clone)/MenuButton");
            // The menu shows the watched account's name, not the admin's.
            run.WaitForScreen("MainMenu(Clone)/layoutGroup/User(Clone)/nameText text=\"Carl\"");
        }

        [Fact]
        public void AboutOpensFromTheVersionLabelAndTheServerStatusShowsALostConnection()
        {
            using var run = new ProgramRun();
            // The hidden button on the version label opens About, and its Cancel returns to the
            // sign-in screen, which shows once that button is interactable again.
            run.WaitForScreen("SignUpSignIn(Clone)/TextLabel(Clone)/LabelHiddenButton [button, interactable]");
            run.Ok("click SignUpSignIn(Clone)/TextLabel(Clone)/LabelHiddenButton");
            run.WaitForScreen("About(Clone)/Cancel(Clone)/button [button, interactable]");
            run.Ok("click About(Clone)/Cancel(Clone)/button");
            run.WaitForScreen("SignUpSignIn(Clone)/TextLabel(Clone)/LabelHiddenButton [button, interactable]");

            run.StopServer();
            // A lost connection shows as a ServerStatus line with a newline right after its path,
            // so it has no attributes, while the label's button no longer shows as interactable.
            run.WaitForScreen(screen => screen.Contains("SignUpSignIn(Clone)/ServerStatus(Clone)\n") && !screen.Contains("LabelHiddenButton [button, interactable]"));
            run.StartServer();
            // After the restart the status line must turn hidden again.
            run.WaitForScreen("SignUpSignIn(Clone)/ServerStatus(Clone) [hidden]", 60);
        }
    }
}
