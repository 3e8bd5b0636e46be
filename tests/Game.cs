using System;
using System.IO;
using System.Linq;
using PelreLin.Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelreLin.Tests
{
    /// <summary>Starts the game as the example does, on a game server state of its own.</summary>
    public static class Game
    {
        public static string State = Path.Combine(Path.GetTempPath(), "pelrelin-test-" + Environment.ProcessId + ".json");
        // Each account's device keeps its saved settings here.
        public static string Devices = Path.Combine(Path.GetTempPath(), "pelrelin-test-" + Environment.ProcessId);

        /// <summary>A fresh server (unless kept), then the start as the README gives it.</summary>
        public static void Start(string account = "player1", bool keepState = false, string config = null)
        {
            if (!keepState) File.Delete(State);
            if (!keepState && Directory.Exists(Devices)) Directory.Delete(Devices, true);
            Directory.CreateDirectory(Devices);
            Environment.SetEnvironmentVariable("PELRELIN_SERVER_STATE", State);
            Environment.SetEnvironmentVariable("PELRELIN_PREFS", Path.Combine(Devices, account + ".json"));
            Environment.SetEnvironmentVariable("PELRELIN_ACCOUNT", account);
            Environment.SetEnvironmentVariable("PELRELIN_SERVER_CONFIG", config);
            Host.Reset();
            // A start is a new process: the client's copy of the server rows starts empty too.
            typeof(GameInfoDataBase).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            Scenes.Start();
            Host.Run(2f);
        }

        /// <summary>Starts with a new account that takes its own name as nickname, and reaches home.</summary>
        public static void SignUp(string account, bool keepState = false)
        {
            Start(account, keepState);
            Do("press InitBackentScene CreateAccount InputFieldNickName");
            Do("wait 2");
        }

        public static void Do(string line) => Program.Command(line);

        public static int Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;

        public static string Text(string name) => UnityEngine.Object.FindObjectsOfType<Text>().First(t => t.gameObject.name == name).text;

        public static bool Active(string name) => UnityEngine.Object.FindObjectsOfType<Transform>().Any(t => t.gameObject.name == name);

        public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        /// <summary>A copy of the server's settings with one value changed.</summary>
        public static string Config(string key, string json)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "BackEnd", "server.json");
            var data = LitJson.JsonMapper.ToObject(File.ReadAllText(path));
            data[key] = LitJson.JsonMapper.ToObject("{\"v\":" + json + "}")["v"];
            string copy = Path.Combine(Path.GetTempPath(), "pelrelin-config-" + Environment.ProcessId + ".json");
            File.WriteAllText(copy, data.ToJson());
            return copy;
        }
    }
}
