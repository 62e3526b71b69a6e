using IxvoNo.NodeSystem.Nodes;
using UnityEngine;
using Xunit;

namespace IxvoNo.Tests
{
    [Collection(PlayerLoopCollection.Name)]
    public class SelfTestBotTests
    {
        [Fact]
        public void TheBotChecksTheServerAndHandsOnItsReportThenGoes()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                bool? passed = null;
                string report = null;
                var bot = new GameObject("SelfTestBot").AddComponent<SelfTestBot>();
                Assert.Empty(bot.DeviceIDsToAutostart);
                bot.onReportNeededToSend = (isOK, text) => { passed = isOK; report = text; };

                world.RunUntil(() => passed.HasValue);
                Assert.True(passed.Value, report);
                Assert.Contains("OK   products list: 6 products", report);
                Assert.Contains("self-test passed", report);
                world.RunUntil(() => bot == null);
            }
        }
    }
}
