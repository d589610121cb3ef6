using Datas;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        // J1: splash → intro → login → new game → main scene, with the expedition battle running
        [Fact]
        public void NewPlayerBootsIntoTheMainSceneBattle()
        {
            GameRun.Boot();

            Assert.True(Singleton<AccountManager>.Instance.isLogin);
            Assert.NotNull(Player.main);
            Assert.Contains("STAGE 1", GameRun.Do("wait 2", "screen TopPanel"));
        }
    }
}
