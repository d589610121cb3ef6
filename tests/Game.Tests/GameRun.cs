// Test helper: runs the game in this process through the host's own start (Host.Session), as a player would.
using System;
using System.IO;
using System.Linq;
using Datas;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public static class GameRun
    {
        static bool started;

        /// <summary>A fresh start as a new player (a new device id and prefs file), up to the main scene with the battle going.</summary>
        public static void Boot(string deviceId = null, string prefsFile = null)
        {
            Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", deviceId ?? "test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UNITY_PREFS_FILE", prefsFile ?? Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json"));
            EngineHost.Reset();
            if (!started)
            {
                // 서버 스탠드인은 프로세스에 하나 (GameManager 는 처음 읽은 주소를 계속 쓴다)
                Environment.SetEnvironmentVariable("GAME_SERVER_STATE", Path.Combine(Path.GetTempPath(), "gameserver-" + Guid.NewGuid().ToString("N") + ".json"));
                Host.Session.Start();
                started = true;
            }
            else
            {
                EngineHost.LoadScene("CompanyScene");
            }
            RunUntil(Playing, 60);
        }

        /// <summary>In the main scene with its start-up done (WorldManager.StartGame has started the battle).</summary>
        public static bool Playing()
        {
            return SceneManager.GetActiveScene().name == "MainScene" && SceneSingleton<WorldManager>.Instance != null && SceneSingleton<WorldManager>.Instance.needPauseProcess;
        }

        /// <summary>Runs typed host commands; returns what they printed.</summary>
        public static string Do(params string[] commands)
        {
            var output = new StringWriter();
            foreach (var command in commands)
                Host.Session.Execute(command, output);
            return output.ToString();
        }

        /// <summary>Runs frames until the condition holds (fails after the given game seconds).</summary>
        public static void RunUntil(Func<bool> condition, float seconds)
        {
            for (float t = 0; !condition(); t += Host.Session.FrameTime)
            {
                Assert.True(t < seconds, "timed out");
                EngineHost.Step(Host.Session.FrameTime);
            }
        }
    }
}
