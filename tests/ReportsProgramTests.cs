/*
 * Runs the whole program through ProgramRun: each test starts its own host and server in a
 * temporary folder, logs in, clicks and types at the UI paths the screen dump prints, then checks
 * what came out: mail folders in the server's outbox, its data file, or CSV files the program
 * writes. Server settings are changed with Server.Change before login; PublishNewVersion also
 * rewrites the build config and restarts the host. Every wait polls until a deadline that fails
 * the test, passing time between looks through the host's wait command or a sleep.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace IxvoNo.Tests
{
    /// <summary>
    /// issue 14 through the host: the document's PDF button, the screenshot editor, the summary report in the server's outbox
    /// </summary>
    [Collection(PlayerLoopCollection.Name)]
    public class ReportsProgramTests
    {
        [Fact]
        public void ThePdfButtonMailsTheSummaryReportWithTheImagesToTheUser()
        {
            // using disposes the run at the end: the host quits, the server stops and the
            // temporary folder is deleted.
            using var run = new ProgramRun();
            OpenDocument(run);

            // the PDF button opens the screenshot editor; its Accept sends the summary report.
            run.Ok("click Document(Clone)/PDF(Clone)/button");
            run.WaitForScreen("ScreenshotEditor(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click ScreenshotEditor(Clone)/Accept(Clone)/button");

            // WaitForMail matches outbox folders whose names end in -SummaryReport and returns the
            // first mail.json found; the report goes to the logged-in admin with its images
            // attached.
            string mail = WaitForMail(run, "SummaryReport", 60);
            Assert.Contains("\"To\": \"" + ProgramRun.AdminEMail + "\"", mail);
            Assert.Contains("image_0.png", mail);
            // exactly one image_0.png across all outbox folders, so the report's images are
            // written out once.
            Assert.Single(Directory.GetFiles(run.Outbox, "image_0.png", SearchOption.AllDirectories));
            // the 3-D view and the old default's projections: top, left, right, front and back, not the bottom
            Assert.Contains("image_5.png", mail);
            Assert.DoesNotContain("image_6", mail);
        }

        [Fact]
        public void WithThePdfModeOffTheTeamGetsThePlainScreenshotMail()
        {
            using var run = new ProgramRun();
            OpenDocument(run);

            run.Ok("click Document(Clone)/MenuButton");
            string menu = run.WaitForScreen("buttonText text=\"PDF settings (template)\"");
            // the menu entry's path is not fixed: it is cut from the screen line showing its
            // label, up to /buttonText; a line Menu/Item#2/buttonText text="PDF settings
            // (template)" gives Menu/Item#2, whose toggle is Menu/Item#2/toggle.
            string line = menu.Split('\n').First(l => l.Contains("buttonText text=\"PDF settings (template)\""));
            string entry = line.Substring(0, line.IndexOf("/buttonText", StringComparison.Ordinal));
            run.WaitForScreen(entry + "/toggle [off] [toggle, interactable]");
            run.Ok("click " + entry + "/toggle");
            run.WaitForScreen("SummaryReportSettingsBody(Clone)/Page1Toggle [on] [toggle, interactable]");
            // with the template settings open, Page1Toggle shows on; clicking ToggleIxvoNoFloat
            // turns PDF mode off, which Page1Toggle then shows as off.
            run.Ok("click SummaryReportSettingsManager(Clone)/ToggleIxvoNoFloat(Clone)/toggle");
            run.WaitForScreen("SummaryReportSettingsBody(Clone)/Page1Toggle [off]");

            // the settings list's menu leads back: turning on its Current document entry returns
            // to the document, where the PDF button is clickable again.
            run.Ok("click SummaryReportSettingsManager(Clone)/MinimizableList(Clone)/menuButton");
            menu = run.WaitForScreen("buttonText text=\"Current document\"");
            line = menu.Split('\n').First(l => l.Contains("buttonText text=\"Current document\""));
            entry = line.Substring(0, line.IndexOf("/buttonText", StringComparison.Ordinal));
            run.WaitForScreen(entry + "/toggle [off] [toggle, interactable]");
            run.Ok("click " + entry + "/toggle");
            run.WaitForScreen("Document(Clone)/PDF(Clone)/button [button, interactable]");

            run.Ok("click Document(Clone)/PDF(Clone)/button");
            run.WaitForScreen("ScreenshotEditor(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click ScreenshotEditor(Clone)/Accept(Clone)/button");

            // with PDF mode off the same clicks produce a Screenshot mail with a .png and no
            // SummaryReport folder; Mails returns an empty array when nothing matches.
            string mail = WaitForMail(run, "Screenshot", 60);
            Assert.Contains("\"To\": \"" + ProgramRun.AdminEMail + "\"", mail);
            Assert.Contains(".png", mail);
            Assert.Empty(Mails(run, "SummaryReport"));
        }

        [Fact]
        public void TheBugReportCanBeSentOnlyWithTextAndGoesToTheReportRecipients()
        {
            using var run = new ProgramRun();
            OpenDocument(run);

            run.Ok("click Document(Clone)/MenuButton");
            run.WaitForScreen("MainMenu(Clone)/ReportBugButton/button [button, interactable]");
            run.Ok("click MainMenu(Clone)/ReportBugButton/button");
            const string send = "ReportBug(Clone)/OneColumnPopup(Clone)/panel/CenteredButton(Clone)/button";
            run.WaitForScreen(send + " [button, not interactable]");
            run.WaitForScreen("TitledInputMultiline(Clone)/input input=\"\" placeholder=\"\" [input, interactable]");

            run.Ok("type TitledInputMultiline(Clone)/input The floor disappears when I zoom");
            run.WaitForScreen(send + " [button, interactable]");
            // typing an empty text clears the box and disables sending again: the button follows
            // the box's content, not whether anything was ever typed.
            run.Ok("type TitledInputMultiline(Clone)/input ");
            run.WaitForScreen(send + " [button, not interactable]");
            run.Ok("type TitledInputMultiline(Clone)/input The floor disappears when I zoom");
            run.WaitForScreen(send + " [button, interactable]");
            run.Ok("click " + send);

            // the bug report goes out as a SystemLog mail, told apart from other SystemLog mails
            // by the typed text; it goes to the support recipient and carries screenshot.png.
            string mail = WaitForMail(run, "SystemLog", 60, "The floor disappears when I zoom");
            Assert.Contains("\"To\": \"support@ixvono.local\"", mail);
            Assert.Contains("screenshot.png", mail);
        }

        [Fact]
        public void TheProductsReportInfoGoesOutToCsvAndComesBackFromIt()
        {
            using var run = new ProgramRun();
            OpenDocument(run);

            run.Ok("click Document(Clone)/MenuButton");
            string menu = run.WaitForScreen("buttonText text=\"PDF settings (database)\"");
            string line = menu.Split('\n').First(l => l.Contains("buttonText text=\"PDF settings (database)\""));
            string entry = line.Substring(0, line.IndexOf("/buttonText", StringComparison.Ordinal));
            run.WaitForScreen(entry + "/toggle [off] [toggle, interactable]");
            // the database settings entry, found the same way as the template one, opens a
            // settings body with CSV download and upload buttons.
            run.Ok("click " + entry + "/toggle");
            run.WaitForScreen("SummaryReportSettingsBody(Clone)/DownloadCSVButton [button, interactable]");

            string exported = Path.Combine(run.Folder, "products.csv");
            // the file command gives the path the following download or upload click works with,
            // so the download writes products.csv into the run's folder.
            run.Ok("file " + exported);
            run.Ok("click SummaryReportSettingsBody(Clone)/DownloadCSVButton");
            // the first row is the nine-column header; the seed data holds a Roll-up banner in the
            // Graphics and lighting category.
            string[] rows = WaitForFile(run, exported).Split('\n', StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("productId,categoryName,name,sizeMetric,sizeImperial,showInReport,price,weight,additionalNotes", rows[0].Trim());
            Assert.Contains(rows, r => r.Contains(",Graphics and lighting,Roll-up banner,"));

            string edited = Path.Combine(run.Folder, "edited.csv");
            string[] editedRows = rows.Select(r => r.Trim()).ToArray();
            for (int i = 1; i < editedRows.Length; i++)
            {
                // row 0 is the header; each product row keeps its first 36 characters, the
                // productId, and gets every other field replaced. The inch size holds double
                // quotes, so it is written quoted with each inner quote doubled, and the note
                // holds a comma, so it is quoted too.
                var id = editedRows[i].Substring(0, 36);
                editedRows[i] = id + ",Stands,Product " + i + ",100 x 200 cm,\"3' 3\"\" x 6' 7\"\"\",true,149.5,4.2,\"note, with comma\"";
            }
            File.WriteAllLines(edited, editedRows);
            // after uploading and downloading, product 1's row comes back with the same quoting,
            // so both quoted fields survive the trip.
            Assert.Contains(",Stands,Product 1,100 x 200 cm,\"3' 3\"\" x 6' 7\"\"\",true,149.5,4.2,\"note, with comma\"", UploadAndDownload(run, edited, "again.csv"));

            // a spreadsheet's file: ';' between the fields (as its header line has them) and decimal commas
            string semicolons = Path.Combine(run.Folder, "semicolons.csv");
            File.WriteAllLines(semicolons, new[] { editedRows[0].Replace(',', ';'),
                editedRows[1].Substring(0, 36) + ";Walls;Panel;1 x 2 m;3' x 6';true;89,5;6,3;corner piece" });
            // only the first product is changed; its upload uses ';' and decimal commas, 89,5 and
            // 6,3, and it comes back with ',' between fields and 89.5 and 6.3. The size 3' x 6'
            // holds no double quote or separator, so it needs no quoting.
            Assert.Contains(",Walls,Panel,1 x 2 m,3' x 6',true,89.5,6.3,corner piece", UploadAndDownload(run, semicolons, "third.csv"));
        }

        /// <summary>
        /// uploads the products report info file, then downloads it again to the name given; what came back
        /// </summary>
        private static string UploadAndDownload(ProgramRun run, string uploaded, string downloaded)
        {
            run.Ok("file " + uploaded);
            // the upload opens a measurement units dialog; it is accepted and must be gone before
            // the download button is clicked.
            run.Ok("click SummaryReportSettingsBody(Clone)/UploadCSVButton");
            run.WaitForScreen("ProductsReportInfoMeasurementUnitsEditorDialog(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click ProductsReportInfoMeasurementUnitsEditorDialog(Clone)/Accept(Clone)/button");
            run.WaitForScreen(screen => !screen.Contains("ProductsReportInfoMeasurementUnitsEditorDialog"));

            string again = Path.Combine(run.Folder, downloaded);
            run.WaitForScreen("SummaryReportSettingsBody(Clone)/DownloadCSVButton [button, interactable]");
            run.Ok("file " + again);
            run.Ok("click SummaryReportSettingsBody(Clone)/DownloadCSVButton");
            return WaitForFile(run, again);
        }

        private static string WaitForFile(ProgramRun run, string path, double seconds = 30)
        {
            var start = DateTime.UtcNow;
            // a file that exists but is still empty counts as not written yet.
            while (!File.Exists(path) || new FileInfo(path).Length == 0)
            {
                Assert.True((DateTime.UtcNow - start).TotalSeconds < seconds, "no file " + path);
                run.Do("wait 0.3");
            }
            return File.ReadAllText(path);
        }

        /// <summary>
        /// a logged-in run with the mailbox open; the caller owns the run and disposes it. The main
        /// menu's radio button buttons0 opens the mailbox.
        /// </summary>
        private static ProgramRun OpenMailBox()
        {
            var run = new ProgramRun();
            run.LogIn();
            run.Ok("click Document(Clone)/MenuButton");
            run.WaitForScreen("MainMenu(Clone)/RadioButton(Clone)/buttons0 [button, interactable]");
            run.Ok("click MainMenu(Clone)/RadioButton(Clone)/buttons0");
            run.WaitForScreen("MailBox(Clone)/OneColumnPopup(Clone)/panel/CenteredButton(Clone)/button [button, interactable]");
            return run;
        }

        [Fact]
        public void ANoteSentFromTheMailboxComesBackAsANotificationAndLeavesTheInbox()
        {
            using var run = OpenMailBox();
            run.Ok("type MailBox(Clone)/OneColumnPopup(Clone)/panel/TitledInput(Clone)/input Order the lamps");
            run.Ok("click MailBox(Clone)/OneColumnPopup(Clone)/panel/CenteredButton(Clone)/button");

            // the next PING says there is mail: the message is shown, then deleted from the inbox
            run.WaitForScreen("InfoMessage(Clone)/text(Clone) text=\"Order the lamps\"", 60);
            // WaitForData rereads the server's data file until no message is left.
            run.WaitForData(data => data.Messages.Count == 0);
        }

        [Fact]
        public void ANoteSentFromTheMailboxWithoutTypingIsEmpty()
        {
            using var run = OpenMailBox();
            run.Ok("click MailBox(Clone)/OneColumnPopup(Clone)/panel/CenteredButton(Clone)/button");

            run.WaitForScreen("InfoMessage(Clone)/text(Clone) text=\"\"", 60);
        }

        [Fact]
        public void AfterTheReportTheRequestQuoteDialogueMailsTheQuoteToTheQuoteRecipients()
        {
            using var run = new ProgramRun();
            // Server.Change edits the server's data before login, giving every database the quote
            // recipient.
            run.Server.Change(data =>
            {
                foreach (var database in data.Databases.Values)
                    database.PrivateSettings["Request_Quote_URL"] = "quotes@ixvono.local";
            });
            OpenDocument(run);

            run.Ok("click Document(Clone)/PDF(Clone)/button");
            run.WaitForScreen("ScreenshotEditor(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click ScreenshotEditor(Clone)/Accept(Clone)/button");
            WaitForMail(run, "SummaryReport", 60);

            // after the report a Dialogue offers to request a quote; its yes button is matched by
            // the end of its path.
            run.WaitForScreen("/yes [button, interactable]", 30);
            run.Ok("click Dialogue(Clone)/answersContainer/yes");
            // the quote is another SummaryReport mail, picked out by the quote recipient appearing
            // in its text.
            string quote = WaitForMail(run, "SummaryReport", 30, "quotes@ixvono.local");
            Assert.Contains("\"To\": \"quotes@ixvono.local\"", quote);
        }

        [Fact]
        public void AnImageThatCannotBeReadIsMailedToTheImageReadFailRecipients()
        {
            using var run = new ProgramRun();
            // ImageReadFail_Mails in the shared settings names who gets mails about unreadable
            // images.
            run.Server.Change(data => data.SharedSettings["ImageReadFail_Mails"] = "images@ixvono.local");
            OpenDocument(run);

            run.Ok("click Document(Clone)/PDF(Clone)/button");
            run.WaitForScreen("ScreenshotEditor(Clone)/Accept(Clone)/button [button, interactable]");
            string broken = Path.Combine(run.Folder, "broken.jpg");
            // a text file named .jpg is handed through the file command to the editor's add
            // button; reading it fails, and a SystemLog mail naming broken.jpg goes to that
            // recipient.
            File.WriteAllText(broken, "not a picture");
            run.Ok("file " + broken);
            run.Ok("click ScreenshotEditor(Clone)/addButton");

            string mail = WaitForMail(run, "SystemLog", 30, "Image failed to decompress");
            Assert.Contains("\"To\": \"images@ixvono.local\"", mail);
            Assert.Contains("broken.jpg", mail);
        }

        [Fact]
        public void AnErrorTheProgramLogsIsMailedToTheLoggerRecipients()
        {
            using var run = new ProgramRun();
            run.Server.Change(data =>
            {
                // LoggerRecipients names who gets mails of logged errors; removing the rotation
                // setting from every database makes the report log one.
                data.SharedSettings["LoggerRecipients"] = "logs@ixvono.local";
                foreach (var database in data.Databases.Values)
                    database.PrivateSettings.Remove("RotateTopdownViewAroundYInDegrees");
            });
            OpenDocument(run);

            // the seed has no Preferences_PDF_projections_to_include: the report logs the failed look-up (and goes on);
            // its projections write the missing RotateTopdownViewAroundYInDegrees with Debug.LogError
            run.Ok("click Document(Clone)/PDF(Clone)/button");
            run.WaitForScreen("ScreenshotEditor(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click ScreenshotEditor(Clone)/Accept(Clone)/button");

            // the first error mail must contain the not-found exception line exactly as written
            // here, [x1] included.
            string mail = WaitForMail(run, "SystemLog", 60, "[x1] IxvoNo.DTS.Exceptions.NotFoundException");
            Assert.Contains("\"To\": \"logs@ixvono.local\"", mail);
            WaitForMail(run, "SystemLog", 60, "receive RotateTopdownViewAroundYInDegrees");
            // there can be several SystemLog folders; the one whose mail.json mentions
            // RotateTopdown is picked, and its ConsoleLog.txt holds the program's console lines,
            // normal log lines as well as errors.
            string folder = Directory.GetDirectories(run.Outbox, "*-SystemLog").First(d => File.ReadAllText(Path.Combine(d, "mail.json")).Contains("RotateTopdown"));
            string log = File.ReadAllText(Path.Combine(folder, "ConsoleLog.txt"));
            Assert.Contains("[Log] [ServerConnector] connecting to server...", log);
            Assert.Contains("[Error] can't receive RotateTopdownViewAroundYInDegrees", log);
        }

        [Fact]
        public void ANewerVersionOnTheServerIsDownloadedAndTheRestartDialogShows()
        {
            int downloads = 0;
            // with a null release every request is answered at once; downloads is counted on the
            // listener's thread, hence Interlocked.
            using var web = ServeInstaller(out int port, () => System.Threading.Interlocked.Increment(ref downloads), null);
            using var run = new ProgramRun();
            PublishNewVersion(run, port);

            string screen = run.WaitForScreen("WelcomeScreen(Clone)/ButtonIxvoNoRestartFloat(Clone)/button [button, interactable]", 30);
            Assert.Contains("appShouldBeRestartedText text=\"A new version is ready: restart the application.\"", screen);
            // the installer is fetched exactly once, and the restart prompt shows on the welcome
            // screen with no login form.
            Assert.Equal(1, downloads);
            Assert.DoesNotContain("LoginFull", screen);
        }

        [Fact]
        public void ADownloadGoingOnWhenTheConnectionIsLostShowsTheBusyIndicator()
        {
            int downloads = 0;
            using var release = new System.Threading.ManualResetEvent(false);
            // release stays unset, so the installer download hangs on the listener's side until it
            // is set.
            using var web = ServeInstaller(out int port, () => System.Threading.Interlocked.Increment(ref downloads), release);
            using var run = new ProgramRun();
            PublishNewVersion(run, port);
            run.WaitForScreen(screen => downloads == 1 && screen.Contains("BusyIndicator(Clone) [hidden]"));

            // with the server gone, the indicator's line ends right after its name, with no
            // [hidden] flag, and its spinner shows.
            run.StopServer();
            run.WaitForScreen("BusyIndicator(Clone)\n");
            run.WaitForScreen("BusyIndicator(Clone)/TextLabel(Clone)/BusyAnimation(Clone)/spinner\n");
            // the download may now finish and the server returns on the same port and data; the
            // indicator must hide within 60 seconds.
            release.Set();
            run.StartServer();
            run.WaitForScreen("BusyIndicator(Clone) [hidden]", 60);
        }

        // a tiny web site that serves an installer (after release, when given)
        private static System.Net.HttpListener ServeInstaller(out int port, Action onRequest, System.Threading.WaitHandle release)
        {
            // binding port 0 makes the system pick a free loopback port; the probe is stopped so
            // HttpListener can take that port.
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var web = new System.Net.HttpListener();
            web.Prefixes.Add("http://127.0.0.1:" + port + "/");
            web.Start();
            // takes one request and at once begins waiting for the next, so a request held back by
            // release does not block others; EndGetContext throws once the listener is closed,
            // which ends the loop.
            void OnRequest(IAsyncResult ar)
            {
                System.Net.HttpListenerContext context;
                try { context = web.EndGetContext(ar); } catch (Exception) { return; }
                try { web.BeginGetContext(OnRequest, null); } catch (Exception) { }
                // only the installer's path counts as a download; every request gets the same
                // four-byte body, after release when one is given.
                if (context.Request.Url.AbsolutePath == "/installer.exe")
                    onRequest();
                release?.WaitOne(60000);
                var bytes = new byte[] { 1, 2, 3, 4 };
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            web.BeginGetContext(OnRequest, null);
            return web;
        }

        // the build checks for updates; the server's shared settings name a newer version and the installer's address
        private static void PublishNewVersion(ProgramRun run, int port)
        {
            // walks up from the test binaries' folder to the first one holding
            // Resources/IxvoNo/Common/BuildConfig.json.
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Resources", "IxvoNo", "Common", "BuildConfig.json")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            // turns auto-update on and names the shared settings keys for the version check and
            // the download link; the replace needs the text exactly as written, or the config
            // stays unchanged.
            string config = File.ReadAllText(Path.Combine(dir, "Resources", "IxvoNo", "Common", "BuildConfig.json"))
                .Replace("\"AutoUpdateClient\": false,", "\"AutoUpdateClient\": true, \"SettingsKeyForWindowsVersionAvailableCheck\": \"WindowsVersion\", \"SettingsKeyForWindowsVersionDownloadLink\": \"WindowsDownload\",");
            Directory.CreateDirectory(Path.Combine(run.Folder, "resources", "IxvoNo", "Common"));
            File.WriteAllText(Path.Combine(run.Folder, "resources", "IxvoNo", "Common", "BuildConfig.json"), config);
            run.Server.Change(data =>
            {
                data.SharedSettings["WindowsVersion"] = "99.0.0";
                data.SharedSettings["WindowsDownload"] = "http://127.0.0.1:" + port + "/installer.exe";
            });
            run.Restart();
        }

        internal static void OpenDocument(ProgramRun run) => run.LogIn();

        /// <summary>
        /// polls the outbox until a mail of the kind contains the given text; the empty default
        /// matches any mail, and the first in folder-name order is returned.
        /// </summary>
        internal static string WaitForMail(ProgramRun run, string kind, double seconds = 30, string containing = "")
        {
            var start = DateTime.UtcNow;
            while (true)
            {
                string mail = Mails(run, kind).FirstOrDefault(m => m.Contains(containing));
                if (mail != null)
                    return mail;
                Assert.True((DateTime.UtcNow - start).TotalSeconds < seconds, "no " + kind + " mail with '" + containing + "' in the outbox");
                run.Do("wait 0.5");
            }
        }

        private static string[] Mails(ProgramRun run, string kind)
        {
            if (!Directory.Exists(run.Outbox))
                return new string[0];
            // folders are named with the kind at their end and sorted by name; a folder without
            // its mail.json yet is skipped, not read.
            return Directory.GetDirectories(run.Outbox, "*-" + kind).OrderBy(d => d).Select(d => Path.Combine(d, "mail.json"))
                .Where(File.Exists).Select(File.ReadAllText).ToArray();
        }
    }
}
