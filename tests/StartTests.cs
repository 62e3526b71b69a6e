/*
 * Starts the whole program and waits for a screen showing a link button, then checks the first
 * form offers Sign up and Sign in. It then clicks the popup's link button and waits for a form
 * with User name and Password fields.
 */
using Xunit;

namespace IxvoNo.Tests
{
    [Collection(PlayerLoopCollection.Name)]
    public class StartTests
    {
        [Fact]
        public void TheProgramConnectsLoadsTheLanguageAndShowsTheLoginForm()
        {
            using var run = new ProgramRun();
            // sign-up is allowed (BuildConfig): the first form offers sign up and sign in
            string screen = run.WaitForScreen(shown => shown.Contains("LinkButton(Clone)/button [button, interactable]"));
            Assert.Contains("buttonLabel1 text=\"Sign up\"", screen);
            Assert.Contains("buttonLabel text=\"Sign in\"", screen);
            run.Ok("click SignUpSignIn(Clone)/OneColumnPopup(Clone)/panel/LinkButton(Clone)/button");
            run.WaitForScreen(shown => shown.Contains("title text=\"User name\"") && shown.Contains("title text=\"Password\""));
        }
    }
}
