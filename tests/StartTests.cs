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
            string screen = run.WaitForScreen("LoginFull");
            Assert.Contains("title text=\"User name\"", screen);
            Assert.Contains("title text=\"Password\"", screen);
            Assert.Contains("toggleText text=\"Remember my password\"", screen);
        }
    }
}
