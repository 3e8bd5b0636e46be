/*
 * Covers starting the game: first sign-in with nickname creation, a taken or blank nickname, and
 * the server time, server lock and version checks that stop or allow sign-in. Each test starts
 * with an account name or a config from Game.Config and checks which popup is active.
 */
using System.Linq;
using BackEnd;
using UnityEngine;
using Xunit;

namespace PelreLin.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewAccountCreatesNicknameAndReachesHome()
        {
            Game.Start("dancer one");
            Assert.Equal(0, Game.Scene);
            Assert.True(Game.Active("signPopUp"));
            Assert.Equal("dancer one", Game.Text("InputFieldNickNamePlaceholder"));
            // "Mi Na" is stored as "MiNa" with the space removed. Sign-up leaves rows in five
            // tables, and a restart that keeps state goes straight to scene 1.
            Game.Do("type InputFieldNickName Mi Na");
            Game.Do("press InitBackentScene CreateAccount InputFieldNickName");
            Game.Do("wait 2");
            Assert.Equal(1, Game.Scene);
            Assert.Equal("MiNa", PlayerPrefs.GetString("TM_playerName"));
            foreach (string table in new[] { "data", "character", "face", "dance", "userFreedomInfo" })
                Assert.True(Backend.GameInfo.GetPrivateContents(table).GetReturnValuetoJSON()["rows"].Count > 0, table);

            Game.Start("dancer one", keepState: true);
            Assert.Equal(1, Game.Scene);
        }

        [Fact]
        public void TakenNicknameOpensThePopupAgainAndEmptyTakesThePlaceholder()
        {
            Game.SignUp("taken");
            Game.Start("second", keepState: true);
            // A taken nickname keeps the player in scene 0 with the popup open. A blank entry
            // falls back to the placeholder, the account name "second".
            Game.Do("type InputFieldNickName taken");
            Game.Do("press InitBackentScene CreateAccount InputFieldNickName");
            Assert.Equal(0, Game.Scene);
            Assert.True(Game.Active("signPopUp"));
            Game.Do("type InputFieldNickName  ");
            Game.Do("press InitBackentScene CreateAccount InputFieldNickName");
            Game.Do("wait 2");
            Assert.Equal(1, Game.Scene);
            Assert.Equal("second", PlayerPrefs.GetString("TM_playerName"));
        }

        [Fact]
        public void ServerTimeFailureShowsTheNetworkError()
        {
            Game.Start(config: Game.Config("serverTimeFails", "true"));
            Assert.True(Game.Active("NetworError"));
            Assert.False(Game.Active("signPopUp"));
        }

        [Fact]
        public void ServerLockStopsTheSignIn()
        {
            Game.Start(config: Game.Config("serverStatus", "1"));
            Assert.True(Game.Active("GOJ_sever_lock"));
            Assert.False(Game.Active("signPopUp"));
        }

        [Fact]
        public void OptionalUpdateLetsThePlayerGoOn()
        {
            // Version "9.9" with versionType 1 offers an optional update with a No button.
            Game.Start(config: Game.Config("version", "\"9.9\""));
            Assert.True(Game.Active("POPUP_update") && Game.Active("BTN_updateNo") && !Game.Active("BTN_updateOk2"));
            Game.Do("press InitBackentScene NoUpdateLoginGo");
            Assert.True(Game.Active("signPopUp"));
        }

        [Fact]
        public void ForcedUpdateOnlyGoesToTheStore()
        {
            string config = Game.Config("version", "\"9.9\"");
            // Setting versionType to 2 makes the update forced: only the store button shows, and
            // pressing it quits.
            System.IO.File.WriteAllText(config, System.IO.File.ReadAllText(config).Replace("\"versionType\":1", "\"versionType\":2"));
            Game.Start(config: config);
            Assert.True(Game.Active("BTN_updateOk2") && !Game.Active("BTN_updateNo"));
            Game.Do("press InitBackentScene GoStore");
            Assert.True(Application.isQuitting);
            Assert.False(Game.Active("signPopUp"));
        }
    }
}
