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
            using var run = new ProgramRun();
            OpenDocument(run);

            run.Ok("click Document(Clone)/PDF(Clone)/button");
            run.WaitForScreen("ScreenshotEditor(Clone)/Accept(Clone)/button [button, interactable]");
            run.Ok("click ScreenshotEditor(Clone)/Accept(Clone)/button");

            string mail = WaitForMail(run, "SummaryReport", 120);
            Assert.Contains("\"To\": \"" + ProgramRun.AdminEMail + "\"", mail);
            Assert.Contains("image_0.png", mail);
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(MailFile(run, "SummaryReport")), "image_0.png")));
        }

        internal static void OpenDocument(ProgramRun run)
        {
            if (!run.WaitForScreen(screen => screen.Contains("LoginFull") || screen.Contains("LinkButton(Clone)/button [button, interactable]")).Contains("LoginFull"))
                run.Ok("click SignUpSignIn(Clone)/OneColumnPopup(Clone)/panel/LinkButton(Clone)/button");
            run.WaitForScreen(screen => screen.Contains("TitledInput(Clone)#2/input input=") && !screen.Contains("LoginFull(Clone) [hidden]")
                                        && screen.Contains("TitledInput(Clone)#2/input input=\"\" placeholder=\"\" [input, interactable]"));
            run.Ok("type LoginFull(Clone)/OneColumnPopup(Clone)/panel/TitledInput(Clone)/input " + ProgramRun.AdminEMail);
            run.Ok("type LoginFull(Clone)/OneColumnPopup(Clone)/panel/TitledInput(Clone)#2/input " + ProgramRun.AdminPassword);
            run.WaitForScreen(screen => !screen.Contains("LoginFull(Clone)/Accept(Clone)/button [button, not interactable]"));
            run.Ok("click LoginFull(Clone)/Accept(Clone)/button");
            if (run.WaitForScreen(screen => screen.Contains("Tutorial(Clone)/Accept(Clone)/button [button, interactable]")
                                            || screen.Contains("Document(Clone)/PDF(Clone)/button [button, interactable]")).Contains("Tutorial(Clone)/Accept"))
                run.Ok("click Tutorial(Clone)/Accept(Clone)/button");
            run.WaitForScreen("Document(Clone)/PDF(Clone)/button [button, interactable]");
        }

        internal static string WaitForMail(ProgramRun run, string kind, double seconds = 30)
        {
            var start = DateTime.UtcNow;
            while (MailFile(run, kind) == null)
            {
                Assert.True((DateTime.UtcNow - start).TotalSeconds < seconds, "no " + kind + " mail in the outbox");
                run.Do("wait 0.5");
            }
            return File.ReadAllText(MailFile(run, kind));
        }

        private static string MailFile(ProgramRun run, string kind)
        {
            if (!Directory.Exists(run.Outbox))
                return null;
            return Directory.GetDirectories(run.Outbox, "*-" + kind).OrderBy(d => d)
                .Select(d => Path.Combine(d, "mail.json")).LastOrDefault(File.Exists);
        }
    }
}
