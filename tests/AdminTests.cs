/*
 * Tests the admin screens by sending text commands to a running program and checking each change
 * in the server's data, which WaitForData polls until a predicate holds. Each test creates a
 * ProgramRun, opens a document, picks a screen from the main menu and fills forms by their UI
 * object paths. A screen dump is read as newline-separated lines, each an object path followed by
 * its text and state flags such as "[button, interactable]" or "[hidden]". The helpers wait for a
 * control to be present and interactable before clicking or typing, because a form shown again
 * overlaps the old one until it fades. Owner turns the line showing a caption into the path of its
 * parent, so list tiles are found by their text.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using IxvoNo.Server.Model;
using UnityEngine;
using Xunit;

namespace IxvoNo.Tests
{
    /// <summary>
    /// issue 10 as the admin works it: accounts, teams, teammates, merging teams, spy login; each change read back from the server's data
    /// </summary>
    [Collection(PlayerLoopCollection.Name)]
    public class AdminTests
    {
        // the user fields of SignUp (the team-only modes put the team name where the display name is)
        private const string Fields = "SignUp(Clone)/OneColumnPopup(Clone)/panel/HorizontalLayoutGroup/VerticalLayoutGroup#2/";
        /// <summary>
        /// The team name input sits under the second HorizontalLayoutGroup, outside Fields;
        /// AddAccount types the new account's team here.
        /// </summary>
        private const string TeamName = "SignUp(Clone)/OneColumnPopup(Clone)/panel/HorizontalLayoutGroup#2/VerticalLayoutGroup#2/TitledInput(Clone)/input";
        /// <summary>
        /// Image buttons that SetImage clicks after the file command has queued a picture, for an
        /// account's avatar and a team's logo.
        /// </summary>
        private const string Avatar = "SignUp(Clone)/OneColumnPopup(Clone)/panel/HorizontalLayoutGroup/VerticalLayoutGroup/User(Clone)/button";
        private const string Logo = "SignUp(Clone)/OneColumnPopup(Clone)/panel/HorizontalLayoutGroup/VerticalLayoutGroup/Logo(Clone)/button";
        /// <summary>
        /// Prefix of the full login form; the name and password inputs and the spy input follow as
        /// TitledInput, #2 and #3.
        /// </summary>
        private const string Login = "LoginFull(Clone)/OneColumnPopup(Clone)/panel/";

        /// <summary>
        /// Adds an account as TeamAdmin with an avatar, then edits it to GlobalAdmin with a new
        /// name and password and the lock set, unlocks it in a second edit, and deletes it.
        /// </summary>
        [Fact]
        public void TheAdminAddsEditsLocksUnlocksAndDeletesAnAccount()
        {
            // The using declaration disposes the run at the end of the test, also when an
            // assertion fails.
            using var run = new ProgramRun();
            ReportsProgramTests.OpenDocument(run);
            OpenFromMenu(run, "Document(Clone)/MenuButton", "User accounts");
            AddAccount(run, "Bob", "bob@ixvono.local", "secret", "Bobs team", withAvatar: true);
            // User picks the one record with the address from the data WaitForData returned;
            // Single throws if the address is missing or appears twice.
            UserRecord bob = User(run.WaitForData(d => d.Users.Any(u => u.EMail == "bob@ixvono.local")), "bob@ixvono.local");
            // Choosing TeamAdmin in AddAccount is stored as access level 1.
            Assert.Equal(1, bob.AccessLevel);
            Assert.NotEqual(Guid.Empty, bob.AvatarId);
            // The server keeps the lowercase hex SHA-256 of the password, which Hash computes the
            // same way.
            Assert.Equal(Hash("secret"), bob.PasswordHash);

            EditAccount(run, "bob@ixvono.local", "Bob");
            // TitledInput is the name field and #3 the password field, in the order FillUser types
            // them.
            run.Ok("type " + Fields + "TitledInput(Clone)/input Robert");
            run.Ok("type " + Fields + "TitledInput(Clone)#3/input better");
            // EditAccount has already waited for the form, so a single screen read is enough to
            // find the option labelled GlobalAdmin and click its path.
            run.Ok("click " + Owner(run.Do("screen"), "/Text text=\"GlobalAdmin\""));
            // This toggle flips the lock; the second edit clicks the same toggle to unlock.
            run.Ok("click " + Fields + "ToggleIxvoNoVerticalLayoutNoBackground(Clone)/toggle");
            Accept(run);
            // All four changes are checked in one predicate, so the test waits for one snapshot
            // that holds every change; GlobalAdmin comes back as access level 3.
            run.WaitForData(d => User(d, "bob@ixvono.local") is var u && u.DisplayName == "Robert" && u.AccessLevel == 3 && u.IsLocked && u.PasswordHash == Hash("better"));

            // The current display name is passed because EditAccount waits for the form prefilled
            // with it, and the first edit renamed the account.
            EditAccount(run, "bob@ixvono.local", "Robert");
            run.Ok("click " + Fields + "ToggleIxvoNoVerticalLayoutNoBackground(Clone)/toggle");
            Accept(run);
            run.WaitForData(d => !User(d, "bob@ixvono.local").IsLocked);

            // After the list's Delete button, clicking an element's button opens the delete
            // confirmation.
            ClickWhenAlone(run, "AccountsList(Clone)/Delete(Clone)/button");
            string element = Owner(WaitForList(run, "AccountsList", "captionText text=\"bob@ixvono.local\""), "/captionText text=\"bob@ixvono.local\"");
            run.Ok("click " + element + "/button");
            Confirm(run, "MessageConfirmUserDelete");
            // A deleted account stays in Users with IsRemoved set, so User still finds it.
            run.WaitForData(d => User(d, "bob@ixvono.local").IsRemoved);
        }

        /// <summary>
        /// Creates a team from the new tile, renames it and sets a logo through its settings, then
        /// deletes it.
        /// </summary>
        [Fact]
        public void TheAdminAddsEditsAndDeletesATeam()
        {
            using var run = new ProgramRun();
            ReportsProgramTests.OpenDocument(run);
            OpenFromMenu(run, "Document(Clone)/MenuButton", "Projects");
            // Waiting for the existing team's tile makes sure the list is loaded before the new
            // tile is clicked.
            run.WaitForScreen("TeamsListElement(Clone)/captionText text=\"IxvoNo\"");
            run.Ok("click NewTeamsListElement(Clone)/button");
            // An empty name input marks a blank form rather than the edit form of an existing
            // team.
            run.WaitForScreen(Fields + "TitledInput(Clone)/input input=\"\"");
            run.Ok("type " + Fields + "TitledInput(Clone)/input Alpha");
            Accept(run);
            // The id is kept so later checks follow the team across the rename.
            Guid alpha = run.WaitForData(d => d.Teams.Any(t => t.Name == "Alpha")).Teams.Single(t => t.Name == "Alpha").Id;

            string screen = WaitForList(run, "TeamsList", "captionText text=\"Alpha\"");
            // The tile's teamSettingsButton opens the edit form prefilled with the current name,
            // which the next line waits for.
            run.Ok("click " + Owner(screen, "/captionText text=\"Alpha\"") + "/teamSettingsButton");
            run.WaitForScreen(Fields + "TitledInput(Clone)/input input=\"Alpha\"");
            run.Ok("type " + Fields + "TitledInput(Clone)/input Alpha Two");
            SetImage(run, Logo);
            Accept(run);
            // A non-empty LogoId shows that the image SetImage uploaded was linked to the team on
            // Accept.
            run.WaitForData(d => d.Teams.Single(t => t.Id == alpha) is var t && t.Name == "Alpha Two" && t.LogoId != Guid.Empty);

            ClickWhenAlone(run, "TeamsList(Clone)/Delete(Clone)/button");
            screen = WaitForList(run, "TeamsList", "captionText text=\"Alpha Two\"");
            run.Ok("click " + Owner(screen, "/captionText text=\"Alpha Two\"") + "/button");
            Confirm(run, "MessageConfirmTeamDelete");
            // Unlike an account, a deleted team is gone from Teams altogether.
            run.WaitForData(d => d.Teams.All(t => t.Id != alpha));
        }

        /// <summary>
        /// Drags the tile of a team created with a new account onto the existing team's tile and
        /// picks that team as the one to keep in the merge form.
        /// </summary>
        [Fact]
        public void DraggingATeamOntoAnotherMergesThemIntoTheClickedOne()
        {
            using var run = new ProgramRun();
            ReportsProgramTests.OpenDocument(run);
            OpenFromMenu(run, "Document(Clone)/MenuButton", "User accounts");
            // Adding the account with the team name Alpha creates the team that the merge removes,
            // with the new account in it.
            AddAccount(run, "Eve", "eve@ixvono.local", "pw", "Alpha");
            run.WaitForData(d => d.Users.Any(u => u.EMail == "eve@ixvono.local"));

            OpenFromMenu(run, "AccountsList(Clone)/MinimizableList(Clone)/menuButton", "Projects");
            // Both tiles must be on screen before the drag starts.
            string screen = run.WaitForScreen(s => s.Contains("captionText text=\"Alpha\"") && s.Contains("TeamsListElement(Clone)/captionText text=\"IxvoNo\""));
            string alpha = Owner(screen, "/captionText text=\"Alpha\"");
            // the stand-in lays out no grid: every tile covers the screen's centre, where the drop finds the first tile, IxvoNo
            run.Ok("down " + alpha + "/button 960 540");
            // The pointer stays down on the Alpha tile for 1.2 s before the drag command moves it.
            run.Ok("wait 1.2");
            run.Ok("drag TeamsListElement(Clone)/button 960 540");
            run.Ok("up TeamsListElement(Clone)/button 960 540");
            // The button naming the target team may be the first or the second CenteredButton in
            // the merge form, so either path is accepted, and Owner then finds the one shown.
            screen = run.WaitForScreen(s => s.Contains("MergeTeams(Clone)/OneColumnPopup(Clone)/panel/CenteredButton(Clone)#2/buttonLabel1 text=\"IxvoNo\"")
                                            || s.Contains("MergeTeams(Clone)/OneColumnPopup(Clone)/panel/CenteredButton(Clone)/buttonLabel1 text=\"IxvoNo\""));
            run.Ok("click " + Owner(screen, "/buttonLabel1 text=\"IxvoNo\"") + "/button");

            // Alpha's disappearance marks the merge as done; its member must now belong to the
            // team that was kept.
            ServerData data = run.WaitForData(d => d.Teams.All(t => t.Name != "Alpha"));
            Assert.Equal(data.Teams.Single(t => t.Name == "IxvoNo").Id, User(data, "eve@ixvono.local").TeamId);
        }

        /// <summary>
        /// Adds a teammate from the project accounts list, checks that she joins the admin's team,
        /// then deletes her.
        /// </summary>
        [Fact]
        public void TheAdminAddsATeammateAndRemovesHer()
        {
            using var run = new ProgramRun();
            ReportsProgramTests.OpenDocument(run);
            // Project accounts lists the members of the logged-in admin's team.
            OpenFromMenu(run, "Document(Clone)/MenuButton", "Project accounts");
            run.WaitForScreen("NewTeammatesListElement(Clone)/button [button, interactable]");
            run.Ok("click NewTeammatesListElement(Clone)/button");
            FillUser(run, "Carol", "carol@ixvono.local", "pw");
            Accept(run);
            ServerData data = run.WaitForData(d => d.Users.Any(u => u.EMail == "carol@ixvono.local"));
            Assert.Equal(User(data, ProgramRun.AdminEMail).TeamId, User(data, "carol@ixvono.local").TeamId);

            ClickWhenAlone(run, "TeammatesList(Clone)/Delete(Clone)/button");
            string screen = WaitForList(run, "TeammatesList", "captionText text=\"Carol\"");
            run.Ok("click " + Owner(screen, "/captionText text=\"Carol\"") + "/button");
            Confirm(run, "MessageConfirmUserDelete");
            // Removing a teammate both sets IsRemoved and clears TeamId to Guid.Empty.
            run.WaitForData(d => User(d, "carol@ixvono.local") is var u && u.IsRemoved && u.TeamId == Guid.Empty);
        }

        /// <summary>
        /// Enables spy login through a config file, logs out, and logs in with the admin's password
        /// plus another user's address in the spy field.
        /// </summary>
        [Fact]
        public void TheAdminLogsInAsAnotherUserThroughTheSpyField()
        {
            using var run = new ProgramRun();
            // The file goes into the client's TypedCache folder before the document is opened, and
            // sets enableSpyLogin to true.
            string typedCache = Path.Combine(run.Folder, "client", "TypedCache");
            Directory.CreateDirectory(typedCache);
            File.WriteAllText(Path.Combine(typedCache, "IxvoNo.Configuration.TestTools.json"), "{ \"enableSpyLogin\": true }");
            ReportsProgramTests.OpenDocument(run);
            OpenFromMenu(run, "Document(Clone)/MenuButton", "User accounts");
            AddAccount(run, "Dave", "dave@ixvono.local", "pw", "Daves team");
            UserRecord dave = User(run.WaitForData(d => d.Users.Any(u => u.EMail == "dave@ixvono.local")), "dave@ixvono.local");

            // The main menu's Exit logs out; cancelling the short login form then leads to the
            // full one.
            OpenMenu(run, "AccountsList(Clone)/MinimizableList(Clone)/menuButton");
            run.Ok("click MainMenu(Clone)/Exit(Clone)/button");
            run.WaitForScreen("LoginHalf(Clone)/Cancel(Clone)/button [button, interactable]");
            run.Ok("click LoginHalf(Clone)/Cancel(Clone)/button");
            // the login form of the last user: his e-mail address filled in, and the spy field
            run.WaitForScreen(s => s.Contains(Login + "TitledInput(Clone)/input input=\"" + ProgramRun.AdminEMail + "\" [input, interactable]")
                                   && s.Contains(Login + "TitledInput(Clone)#3/input input=\"\" placeholder=\"\" [input, interactable]"));
            // The admin's own password is typed, while the spy field names the account to log in
            // as.
            run.Ok("type " + Login + "TitledInput(Clone)#2/input " + ProgramRun.AdminPassword);
            run.Ok("type " + Login + "TitledInput(Clone)#3/input dave@ixvono.local");
            run.WaitForScreen("LoginFull(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click LoginFull(Clone)/Accept(Clone)/button");

            run.WaitForScreen("Document(Clone)/MenuButton [button, interactable]");
            run.Ok("click Document(Clone)/MenuButton");
            // The menu shows the spied account's name, so the session belongs to that user.
            run.WaitForScreen("MainMenu(Clone)/layoutGroup/User(Clone)/nameText text=\"Dave\"");
            // Dave's first document went to his team's new client
            run.WaitForData(d => d.Teams.Single(t => t.Id == dave.TeamId).ClientIds.Count > 0);
        }

        /// <summary>
        /// clicks a list's button once the list is alone (a form shown again replaces the old one only after its fade)
        /// </summary>
        private static void ClickWhenAlone(ProgramRun run, string button)
        {
            // Exactly one line starting with the path plus a space means the faded copy is gone;
            // the space keeps paths like "button#2" from counting.
            run.WaitForScreen(s => s.Split('\n').Count(l => l.StartsWith(button + " ")) == 1 && s.Contains(button + " [button, interactable]"));
            run.Ok("click " + button);
        }

        /// <summary>
        /// the screen once the list is alone and shows the text
        /// </summary>
        private static string WaitForList(ProgramRun run, string list, string text)
        {
            // One menuButton line means a single list is on screen, and no SignUp line means the
            // form closed after Accept.
            return run.WaitForScreen(s => s.Split('\n').Count(l => l.StartsWith(list + "(Clone)/MinimizableList(Clone)/menuButton ")) == 1
                                          && s.Contains(text) && !s.Contains("SignUp(Clone)/"));
        }

        /// <summary>
        /// Returns the screen once Exit is interactable, which OpenFromMenu searches for the
        /// entry's label.
        /// </summary>
        private static string OpenMenu(ProgramRun run, string menuButton)
        {
            ClickWhenAlone(run, menuButton);
            return run.WaitForScreen("MainMenu(Clone)/Exit(Clone)/button [button, interactable]");
        }

        private static void OpenFromMenu(ProgramRun run, string menuButton, string entry)
        {
            // The entry's toggle is found from its label line, so ".../X/buttonText
            // text=\"Projects\"" gives ".../X/toggle".
            string toggle = Owner(OpenMenu(run, menuButton), "/buttonText text=\"" + entry + "\"") + "/toggle";
            // Clicking goes ahead only once the toggle's line ends in ", interactable]".
            run.WaitForScreen(s => s.Split('\n').Any(l => l.StartsWith(toggle + " ") && l.TrimEnd().EndsWith(", interactable]")));
            run.Ok("click " + toggle);
        }

        /// <summary>
        /// the accounts list's new account: a user with the access level TeamAdmin in a new team
        /// </summary>
        private static void AddAccount(ProgramRun run, string name, string eMail, string password, string team, bool withAvatar = false)
        {
            // The admin's own row shows that the accounts list is loaded before the new tile is
            // clicked.
            run.WaitForScreen("AccountsListElement(Clone)/captionText text=\"" + ProgramRun.AdminEMail + "\"");
            run.Ok("click NewAccountsListElement(Clone)/button");
            FillUser(run, name, eMail, password);
            // TeamAdmin is chosen on the screen read right after FillUser, from the option label's
            // parent path.
            run.Ok("click " + Owner(run.Do("screen"), "/Text text=\"TeamAdmin\""));
            run.Ok("type " + TeamName + " " + team);
            if (withAvatar) SetImage(run, Avatar);
            Accept(run);
        }

        private static void FillUser(ProgramRun run, string name, string eMail, string password)
        {
            // An empty password input with an empty placeholder marks a fresh form that is ready
            // for typing.
            run.WaitForScreen(Fields + "TitledInput(Clone)#3/input input=\"\" placeholder=\"\" [input, interactable]");
            run.Ok("type " + Fields + "TitledInput(Clone)/input " + name);
            run.Ok("type " + Fields + "TitledInput(Clone)#2/input " + eMail);
            run.Ok("type " + Fields + "TitledInput(Clone)#3/input " + password);
        }

        private static void EditAccount(ProgramRun run, string eMail, string name)
        {
            string screen = WaitForList(run, "AccountsList", "captionText text=\"" + eMail + "\"");
            run.Ok("click " + Owner(screen, "/captionText text=\"" + eMail + "\"") + "/button");
            // The prefilled name confirms that the edit form for this account is open.
            run.WaitForScreen(Fields + "TitledInput(Clone)/input input=\"" + name + "\"");
        }

        /// <summary>
        /// answers the file dialog with a small picture and clicks the picture's button; waits until the server has it
        /// </summary>
        private static void SetImage(ProgramRun run, string button)
        {
            // The predicate accepts any data, so this reads the current image count before the
            // upload.
            int images = run.WaitForData(d => true).Images.Count;
            string file = Path.Combine(run.Folder, "picture.png");
            // A 4x4 texture with one red pixel is written as a PNG; the file command comes before
            // the click so the dialog the button opens is answered with it.
            var texture = new Texture2D(4, 4);
            texture.SetPixel(1, 1, Color.red);
            File.WriteAllBytes(file, texture.EncodeToPNG());
            run.Ok("file " + file);
            run.Ok("click " + button);
            // Waiting for the image count to rise ensures that the upload reached the server
            // before Accept links it.
            run.WaitForData(d => d.Images.Count > images);
        }

        private static void Accept(ProgramRun run)
        {
            run.WaitForScreen("SignUp(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click SignUp(Clone)/Accept(Clone)/button");
        }

        private static void Confirm(ProgramRun run, string form)
        {
            // The DottedButton in the confirmation popup is the answer that goes ahead with the
            // deletion.
            string yes = form + "(Clone)/OneColumnPopup(Clone)/panel/DottedButton(Clone)/button";
            run.WaitForScreen(yes + " [button, interactable]");
            run.Ok("click " + yes);
        }

        /// <summary>
        /// the path of the object whose child shows the text, e.g. "/captionText text=\"Alpha\""
        /// </summary>
        private static string Owner(string screen, string childWithText)
        {
            // Takes the first line that ends with the text and is not hidden; TrimEnd drops
            // trailing whitespace such as a carriage return, and First throws if nothing matches.
            string line = screen.Split('\n').First(l => l.TrimEnd().EndsWith(childWithText) && !l.Contains("[hidden]"));
            // Cuts off the child part, so "A/B/captionText text=\"Alpha\"" gives "A/B".
            return line.Substring(0, line.LastIndexOf(childWithText, StringComparison.Ordinal));
        }

        /// <summary>
        /// Single throws when no record or more than one record has the address.
        /// </summary>
        private static UserRecord User(ServerData data, string eMail) => data.Users.Single(u => u.EMail == eMail);

        /// <summary>
        /// Lowercase hex of the 32-byte digest, 64 characters, for comparison with the stored
        /// PasswordHash.
        /// </summary>
        private static string Hash(string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password))).ToLowerInvariant();
    }
}
