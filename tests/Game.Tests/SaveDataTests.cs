using Datas;
using Xunit;

namespace Game.Tests
{
    public class SaveDataTests
    {
        // The save format: a player written by ConvertDataToJson reads back equal through ConvertJsonToData
        [Fact]
        public void PlayerSaveReadsBackEqual()
        {
            GameRun.Boot();
            string json = DataManager.ConvertDataToJson(Player.main);

            Player loaded = DataManager.ConvertJsonToData<Player>(json);

            Assert.Equal(Player.main.heroes.Count, loaded.heroes.Count);
            Assert.Equal(json, DataManager.ConvertDataToJson(loaded));
        }
    }
}
