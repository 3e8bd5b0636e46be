/*
 * Checks language choice and the settings screen: which language is picked at start, how labels
 * change when it is switched, and what the push, vibration, sound, region and link buttons do. The
 * system language reaches the game through the PELRELIN_SYSTEM_LANGUAGE environment variable.
 * Tests set it before starting, and Dispose clears it afterwards. Get finds scene components by
 * GameObject name, Marked treats a fully opaque image as selected, and Output captures console
 * text written while an action runs.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PelreLin.Tests
{
    public class SettingTests : IDisposable
    {
        /// <summary>
        /// xUnit disposes the instance after each test, so the variable does not carry into the
        /// next test.
        /// </summary>
        public void Dispose() => Environment.SetEnvironmentVariable("PELRELIN_SYSTEM_LANGUAGE", null);

        static void SignUp(string account, string systemLanguage = null)
        {
            Environment.SetEnvironmentVariable("PELRELIN_SYSTEM_LANGUAGE", systemLanguage);
            Game.SignUp(account);
        }

        /// <summary>
        /// Returns the first component of type T whose GameObject has this name. First throws when
        /// nothing matches, which fails the test.
        /// </summary>
        static T Get<T>(string name) where T : Component => UnityEngine.Object.FindObjectsOfType<T>().First(c => c.gameObject.name == name);

        /// <summary>
        /// Only an alpha of exactly 1 counts as marked.
        /// </summary>
        static bool Marked(string image) => Get<Image>(image).color.a == 1f;

        /// <summary>
        /// Console output goes to a buffer and is restored in finally even if the action throws, so
        /// later writes reach the real console.
        /// </summary>
        static string Output(Action act)
        {
            TextWriter was = Console.Out;
            var w = new StringWriter();
            Console.SetOut(w);
            try { act(); } finally { Console.SetOut(was); }
            return w.ToString();
        }

        [Fact]
        public void LanguageChoiceRelabelsEveryLabelAtOnce()
        {
            // With Korean as the system language, the start tip and, after sign-up, the gold label
            // are in Korean.
            Environment.SetEnvironmentVariable("PELRELIN_SYSTEM_LANGUAGE", "Korean");
            Game.Start("lang");
            Assert.Equal("선생님이 돌아보기 전에 춤을 멈추세요!", Game.Text("TXT_tip"));
            Game.Do("press InitBackentScene CreateAccount InputFieldNickName");
            Game.Do("wait 2");
            Assert.Equal("골드", Game.Text("TXT_goldLabel"));

            // Choosing language 1 saves 1 to activeLanguage and relabels the gold and dia labels
            // to English at once. Reopening the settings moves the mark to the second button, and
            // choosing 0 switches back to Korean.
            Game.Do("open Setting");
            Assert.True(Marked("IMGSelectLanguage0"));
            Game.Do("press Setting BTNSettingLanguage 1");
            Assert.Equal(1, PlayerPrefs.GetInt("activeLanguage"));
            Assert.Equal("Gold", Game.Text("TXT_goldLabel"));
            Assert.Equal("Dia", Game.Text("TXT_diaLabel"));
            Game.Do("close Setting");
            Game.Do("open Setting");
            Assert.True(Marked("IMGSelectLanguage1") && !Marked("IMGSelectLanguage0"));

            Game.Do("press Setting BTNSettingLanguage 0");
            Assert.Equal("다이아", Game.Text("TXT_diaLabel"));
        }

        [Fact]
        public void LabelsOfAnUnloadedSceneAreLetGo()
        {
            Environment.SetEnvironmentVariable("PELRELIN_SYSTEM_LANGUAGE", "Korean");
            Game.Start("lang");
            // Labels captured before moving to scene 1 are kept. After the change only the current
            // gold label turns English, the held objects keep their Korean text, and no error is
            // logged.
            Text tip = Get<Text>("TXT_tip");
            Game.Do("press InitBackentScene CreateAccount InputFieldNickName");
            Game.Do("wait 2");
            Text gold = Get<Text>("TXT_goldLabel");
            Game.Do("scene 1");
            Game.Do("wait 1");
            Game.Do("open Setting");
            Game.Do("press Setting BTNSettingLanguage 1");
            Assert.Equal("Gold", Game.Text("TXT_goldLabel"));
            Assert.Equal("골드", gold.text);
            Assert.Equal("선생님이 돌아보기 전에 춤을 멈추세요!", tip.text);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void SettingsMarkTheLanguageInUseWithoutChangingIt()
        {
            // With English as the system language and nothing saved, the second mark is set and
            // the labels are English.
            SignUp("langless", "English");
            Game.Do("open Setting");
            Assert.True(Marked("IMGSelectLanguage1") && !Marked("IMGSelectLanguage0"));
            Assert.Equal("Gold", Game.Text("TXT_goldLabel"));
        }

        // saved -1: no choice saved.
        [Theory]
        [InlineData("Korean", -1, 0)]
        [InlineData("Russian", -1, 9)]
        [InlineData("German", -1, 1)]
        [InlineData("Korean", 8, 8)]
        [InlineData("English", 0, 0)]
        public void LanguageIsTheSavedChoiceElseTheSystemLanguage(string system, int saved, int expected)
        {
            // The preference is set after start, so GetLanguageNumber must read it when called. A
            // saved value wins, so Korean with 8 saved gives 8. With nothing saved, Korean gives
            // 0, Russian 9 and German 1, the number English uses.
            Environment.SetEnvironmentVariable("PELRELIN_SYSTEM_LANGUAGE", system);
            Game.Start("lang");
            if (saved >= 0) PlayerPrefs.SetInt("activeLanguage", saved);
            Assert.Equal(expected, BackendSignUp.instance.GetLanguageNumber());
        }

        [Fact]
        public void ErrorWindowShowsTheErrorTableInThePlayersLanguage()
        {
            // Pressing the character gacha on a new account opens the error window showing the
            // Korean table entry.
            SignUp("poor", "Korean");
            Assert.False(Game.Active("window"));
            Game.Do("press CachaObjectShake BTNGachaCharacter");
            Game.Do("wait 0.2");
            Assert.True(Game.Active("window"));
            Assert.Equal("골드가 부족합니다.", Game.Text("TXT_content"));
        }

        [Fact]
        public void BotsAreNamedFromTheNicknameTable()
        {
            SignUp("solo");
            Game.Do("press UIMain BTNStartMode1");
            // After 15 seconds of mode 1, at least one bot exists and each is named from the
            // nickname table.
            Game.Do("wait 15");
            var bots = UnityEngine.Object.FindObjectsOfType<PlayerAIBot>();
            Assert.NotEmpty(bots);
            Assert.All(bots, b => Assert.NotNull(TextTableAiNickName.Instance.Find_nickname(b.AI_nickName)));
        }

        [Fact]
        public void SettingsShowTheAccountAndEachButtonApplies()
        {
            SignUp("setter");
            Game.Do("open Setting");
            // The panel shows the account, version, region and ping, with music at full volume and
            // both vibration and push marked.
            Assert.Equal("ID : setter", Game.Text("textUserId"));
            Assert.Equal("Ver : 1.0.0", Game.Text("textVersion"));
            Assert.Equal("Server : kr", Game.Text("textServer"));
            Assert.Equal("Ping : 30ms", Game.Text("textServerPing"));
            Assert.Equal(1f, Get<Slider>("SLD_music_sound").value);
            Assert.True(Marked("IMG_vibration") && Marked("IMG_push"));

            // Each push press flips the mark and writes deviceToken false, then true, into the
            // saved state file.
            Game.Do("press Setting BTNPush");
            Assert.False(Marked("IMG_push"));
            Assert.Contains("\"deviceToken\":false", File.ReadAllText(Game.State));
            Game.Do("press Setting BTNPush");
            Assert.Contains("\"deviceToken\":true", File.ReadAllText(Game.State));

            // Turning vibration off stores 0 in the vibration preference.
            Game.Do("press Setting BTNVibration");
            Assert.Equal(0, PlayerPrefs.GetInt("vibration"));
            Assert.False(Marked("IMG_vibration"));

            // Pressing a sound button applies its slider: music 0.25 goes to the preference and
            // the home music source, and effects 0.5 go to the click and 3D sources.
            Get<Slider>("SLD_music_sound").value = 0.25f;
            Game.Do("press Setting BTNMusicSound");
            Get<Slider>("SLD_effect_sound").value = 0.5f;
            Game.Do("press Setting BTNEffectSound");
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("musicSound"));
            Assert.Equal(0.25f, Get<AudioSource>("homeMusic").volume);
            Assert.Equal(0.5f, Get<AudioSource>("clickSound").volume);
            Assert.Equal(0.5f, Get<AudioSource>("source3D").volume);

            // The rate and social buttons each log an OpenURL line, which Output captures.
            string log = Output(() => { Game.Do("press Setting BTNRateApp"); Game.Do("press Setting BTNFacebook"); });
            Assert.Contains("OpenURL http://play.google.com/store/apps/details?id=com.pelrelin.dance", log);
            Assert.Contains("OpenURL https://www.facebook.com/", log);
        }

        [Fact]
        public void PingIsReadAgainTwiceASecond()
        {
            SignUp("ping");
            Game.Do("open Setting");
            // regionPing is static, so finally puts back the old value to keep other tests
            // unaffected. The label must show the new ping within 0.6 seconds.
            int was = PhotonPingManager.regionPing[(int)CloudRegionCode.kr];
            try
            {
                PhotonPingManager.regionPing[(int)CloudRegionCode.kr] = 75;
                Game.Do("wait 0.6");
                Assert.Equal("Ping : 75ms", Game.Text("textServerPing"));
            }
            finally { PhotonPingManager.regionPing[(int)CloudRegionCode.kr] = was; }
        }

        [Theory]
        [InlineData(0, "eu", 0)]
        [InlineData(4, "kr", 9)]
        public void ChangingTheRegionReconnectsAndMarksIt(int region, string name, int marked)
        {
            SignUp("traveller");
            Game.Do("open Setting");
            Game.Do("open SettingServerChange");
            // Image 9 marks the current region before any change. Button 0 gives eu with mark 0,
            // and button 4 gives kr with mark 9.
            Assert.True(Marked("IMG_regionCode9"));
            Game.Do("press SettingServerChange BTNChangeCloudRegion " + region);
            // The loading window covers the reconnect and is gone within 2 seconds, with the
            // client back in the lobby and the server label updated.
            Assert.True(Game.Active("loadingWindow"));
            Game.Do("wait 2");
            Assert.False(Game.Active("loadingWindow"));
            Assert.Equal(ClientState.JoinedLobby, PhotonNetwork.connectionStateDetailed);
            Assert.Equal(name, PhotonNetwork.CloudRegion.ToString());
            Assert.Equal("Server : " + name, Game.Text("textServer"));
            Assert.True(Marked("IMG_regionCode" + marked));
            Assert.Equal(marked == 9, Marked("IMG_regionCode9"));
        }

        [Fact]
        public void ReconnectionThatFailsClosesTheLoadingWindow()
        {
            SignUp("traveller");
            Game.Do("open Setting");
            Game.Do("open SettingServerChange");
            Game.Do("press SettingServerChange BTNChangeCloudRegion 0");
            // Polls up to 40 times at 0.05-second steps, 2 seconds in all, for the master server
            // connection step. It then cuts the connection, so the loading window must close on
            // failure.
            for (int i = 0; i < 40 && PhotonNetwork.connectionStateDetailed != ClientState.ConnectingToMasterserver; i++) Game.Do("wait 0.05");
            Assert.Equal(ClientState.ConnectingToMasterserver, PhotonNetwork.connectionStateDetailed);
            PhotonNetwork.Disconnect();
            Game.Do("wait 1");
            Assert.False(Game.Active("loadingWindow"));
        }
    }
}
