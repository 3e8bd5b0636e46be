/*
 * Plays full rounds through the Game harness and checks game state, UI text, Photon room flags and
 * saved backend rows after each step. Each test calls Game.SignUp first. It then drives the game
 * with text commands to Game.Do, such as press, touch, type, wait and key. Results are read back
 * through GameManager, PhotonNetwork and the backend tables. Until polls a condition between
 * 0.25-second waits, and Row reads saved values so that rewards, play counts and high scores can
 * be compared with what the result window shows.
 */
using System;
using System.Linq;
using BackEnd;
using UnityEngine;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace PelreLin.Tests
{
    public class RoundTests
    {
        /// <summary>
        /// Looked up through GetInstance on every access rather than kept in a field.
        /// </summary>
        static GameManager Gm => GameManager.GetInstance();

        /// <summary>
        /// Checks done before each 0.25-second wait and asserts the elapsed time is still under the
        /// limit. With a 30-second limit the test fails on the check after 120 waits if done never
        /// turns true. A condition that is already true returns without waiting.
        /// </summary>
        static void Until(Func<bool> done, float seconds)
        {
            for (float t = 0; !done(); t += 0.25f)
            {
                Assert.True(t < seconds, "timed out");
                Game.Do("wait 0.25");
            }
        }

        /// <summary>
        /// Reads the named column of the first row of a private table. The cell holds a typed
        /// value: it is returned as is when it has a string field "S", and otherwise as the text of
        /// its number field "N". The table needs at least one row.
        /// </summary>
        static string Row(string table, string key)
        {
            var cell = Backend.GameInfo.GetPrivateContents(table).GetReturnValuetoJSON()["rows"][0][key];
            return cell.ContainsKey("S") ? (string)cell["S"] : cell["N"].ToString();
        }


        [Fact]
        public void Mode1DanceIsCaughtSavesTheResultAndContinues()
        {
            Game.SignUp("m1");
            // Rewrites the saved character row, located by the inDate of its first row, to
            // character 4 and face 1. The restart then keeps that state, so the spawned player is
            // expected to wear these values.
            Backend.GameInfo.Update("character", Row("character", "inDate"), new Param().Add("_IdxCharacter", "4").Add("_IdxFace", "1"));
            Game.Start("m1", keepState: true);
            // The starting gold is recorded so that each payout can be checked as this value plus
            // the score.
            int gold = int.Parse(Row("data", "gold"));
            Game.Do("press UIMain BTNStartMode1");
            Game.Do("wait 0.5");
            Player me = Gm.localPlayer;
            // Mode 1 loads scene 2 with the player on team 0 and the nickname on the name label.
            Assert.Equal((2, "m1", 0), (Game.Scene, me.label.text, PhotonNetwork.player.GetTeam()));
            Assert.StartsWith("Player2", me.name);
            Assert.Equal(new[] { 4, 1 }, new int[] { me.characterStatus.character, me.characterStatus.face });

            // Holding the touch for two seconds earns a score from 2 to 4, and releasing it
            // returns the player to Idle.
            Game.Do("touch down");
            Game.Do("wait 2");
            Game.Do("touch up");
            Game.Do("wait 0.5");
            Assert.Equal(PlayerAniState.Idle, me.playerAniState);
            Assert.InRange(PhotonNetwork.player.GetScore(), 2, 4);

            // Holding until the result window appears gets the player caught, ending in Die.
            Game.Do("touch down");
            Until(() => Game.Active("GameModeResultWindow"), 30);
            Assert.Equal(PlayerAniState.Die, me.playerAniState);
            int score = PhotonNetwork.player.GetScore();
            Assert.Equal(score.ToString(), Game.Text("TXTScore"));
            Assert.Equal(score.ToString(), Game.Text("TXTCoin"));
            // Dance time is truncated to whole seconds with "sec" appended, so 12.8 seconds shows
            // "12sec". The rank is the 1-based position of the score row whose second column is
            // the nickname.
            Assert.Equal((int)me.GetView().GetPlayDanceTime() + "sec", Game.Text("TXTDancePlayTime"));
            Assert.Equal((Gm.userPlayScore.FindIndex(r => r[1] == "m1") + 1).ToString(), Game.Text("TXTRank"));
            // After one second the saved gold has grown by the score, playCount is "1" and the
            // mode 1 high score equals the score.
            Game.Do("wait 1");
            Assert.Equal(gold + score, int.Parse(Row("data", "gold")));
            Assert.Equal("1", Row("data", "playCount"));
            Assert.Equal(score.ToString(), Row("rank", "mode1_unlimit_hScore"));

            // Continue closes the window and resets the player to Idle.
            Game.Do("touch up");
            Game.Do("press GameModeResultWindow BTNContinueGame");
            Game.Do("wait 0.5");
            Assert.False(Game.Active("GameModeResultWindow"));
            Assert.Equal(PlayerAniState.Idle, me.playerAniState);
            Game.Do("touch down");
            // After the second catch the continue button is hidden and the room is neither open
            // nor visible, so Photon lets no one else join.
            Until(() => Game.Active("GameModeResultWindow"), 30);
            Assert.False(Game.Active("BTNContinue"));
            Assert.False(PhotonNetwork.room.IsOpen || PhotonNetwork.room.IsVisible);
            // Gold again equals the starting gold plus the current score, and playCount stays "1",
            // so the continued round is not counted as a new play.
            Game.Do("wait 1");
            Assert.Equal(gold + PhotonNetwork.player.GetScore(), int.Parse(Row("data", "gold")));
            Assert.Equal("1", Row("data", "playCount"));
        }

        [Fact]
        public void PlayerWithNoSavedCharacterWearsTheDefaultParts()
        {
            Game.SignUp("plain");
            // Emptying the character table after sign-up leaves no saved parts, and the spawned
            // player must still carry the Head_Accessories0 part.
            GameInfoDataBase.GetInstance().AddGameData("character", JSONObject.Create("[]"));
            Game.Do("press UIMain BTNStartMode1");
            Game.Do("wait 0.5");
            Assert.Contains(Gm.localPlayer.GetComponentsInChildren<Transform>(), t => t.name == "Head_Accessories0");
        }

        [Theory]
        [InlineData(1f, true)]
        [InlineData(0f, false)]
        public void Mode1BotsJoinDanceAndAreCaughtOnlyWhenLate(float late, bool caught)
        {
            Game.SignUp("bots");
            // The three loaded bot prefabs are changed, so any bot created from them afterwards
            // gets a lateChance of 1 or 0 and a dance length fixed at 100, because both bounds are
            // set to it.
            foreach (var bot in Enumerable.Range(0, 3).Select(i => Resources.Load<GameObject>("AIBot" + i).GetComponent<PlayerAIBot>()))
            {
                bot.lateChance = late;
                bot.danceMin = bot.danceMax = 100;
            }
            Game.Do("press UIMain BTNStartMode1");
            Game.Do("wait 0.5");
            // The expected bot count is 1 when the late chance is 1 and 3 when it is 0. Each bot's
            // nickname must exist in the nickname table.
            Until(() => Gm.AIBotPlayer.Count == (caught ? 1 : 3), 30);
            Assert.All(Gm.AIBotPlayer.Values, b => Assert.NotNull(TextTableAiNickName.Instance.Find_nickname(b.AI_nickName)));
            // Waits for the teacher's Steam warning while at least one bot dances, and records
            // those dancers so their fate can be checked after the turn.
            Until(() => Gm.teacherMng.teacherWarningState == TeacherWarningState.Steam && Gm.AIBotPlayer.Values.Any(b => b.playerAniState == PlayerAniState.Dance), 30);
            var dancing = Gm.AIBotPlayer.Values.Where(b => b.playerAniState == PlayerAniState.Dance).ToList();
            // Within 5 seconds the teacher must reach TurnPerfect, with every recorded dancer
            // holding a positive score. 1.5 seconds later the animator must be in the TurnPerfect
            // state.
            Until(() => Gm.teacherMng.teacherState == TeacherState.TurnPerfect, 5);
            Assert.All(dancing, b => Assert.True(b.aiScore > 0));
            Game.Do("wait 1.5");
            Assert.True(Gm.teacherMng.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("TurnPerfect"));
            Game.Do("wait 0.5");
            // Dancers are gone from AIBotPlayer only in the late case. The room stays open exactly
            // while fewer than three bots remain.
            Assert.All(dancing, b => Assert.Equal(caught, !Gm.AIBotPlayer.ContainsValue(b)));
            Assert.Equal(Gm.AIBotPlayer.Count < 3, PhotonNetwork.room.IsOpen);
            Assert.Equal(!caught, Gm.AIBotPlayer.Count == 3);
        }

        [Fact]
        public void Mode2RandomCountsDownPlaysSixtySecondsAndRevivesTheStunned()
        {
            Game.SignUp("m2");
            Game.Do("press UIMain BTNStartMode2");
            Game.Do("wait 0.5");
            Assert.Equal(3, Game.Scene);
            Assert.Equal("Waiting for players 1/4", Game.Text("TXTMode2PlayerWait"));
            // Within 20 seconds three bots fill the room, the countdown shows 5, and the room is
            // closed and hidden. Play begins within 7 seconds with a 60-second clock.
            Until(() => Gm.gameState == GameManager.GameState.PlayCountDown, 20);
            Assert.Equal("Starting in 5", Game.Text("TXTMode2PlayerWait"));
            Assert.Equal(3, Gm.AIBotPlayer.Count);
            Assert.False(PhotonNetwork.room.IsOpen || PhotonNetwork.room.IsVisible);
            Until(() => Gm.gameState == GameManager.GameState.Play, 7);
            float start = Time.time;
            Assert.Equal("60", Game.Text("textPlayTime"));

            // Holding the touch leads to a stun. After release the stun still holds at 2.7 seconds
            // and has ended by 3.2 seconds.
            Game.Do("touch down");
            Until(() => Gm.localPlayer.playerAniState == PlayerAniState.Stun, 20);
            Game.Do("touch up");
            Game.Do("wait 2.7");
            Assert.Equal(PlayerAniState.Stun, Gm.localPlayer.playerAniState);
            Game.Do("wait 0.5");
            Assert.Equal(PlayerAniState.Idle, Gm.localPlayer.playerAniState);

            Game.Do("wait 10");
            // The clock shows the remaining time rounded up, so 13.4 seconds into play shows
            // ceil(46.6) = 47. The score list has four rows, and the third column is sorted from
            // highest to lowest.
            Assert.Equal(Mathf.CeilToInt(60 - (Time.time - start)).ToString(), Game.Text("textPlayTime"));
            Assert.Equal(4, Gm.listInitScore.GetComponent<UnityEngine.UI.LoopVerticalScrollRect>().totalCount);
            var scores = Gm.userPlayScore.Select(r => double.Parse(r[2])).ToList();
            Assert.Equal(scores.OrderByDescending(s => s), scores);

            // Play must end 59.9 to 60.3 seconds after it started, with the clock at "0". The
            // result window then appears without a continue button, and the mode 2 high score is
            // saved.
            Until(() => Gm.gameState == GameManager.GameState.GameOver, 60);
            Assert.InRange(Time.time - start, 59.9f, 60.3f);
            Assert.Equal("0", Game.Text("textPlayTime"));
            Game.Do("wait 1.1");
            Assert.True(Game.Active("GameModeResultWindow"));
            Assert.False(Game.Active("BTNContinue"));
            Game.Do("wait 1");
            Assert.Equal(PhotonNetwork.player.GetScore().ToString(), Row("rank", "mode2_unlimit_hScore"));
        }

        [Fact]
        public void CustomRoomWaitsUntilFull()
        {
            Game.SignUp("host");
            // The name is typed with a space, and the shown name "MyRoom" expects that space
            // stripped.
            Game.Do("type InputFieldRoomName My Room");
            Game.Do("press UIMain BTNCreateCustomRoom InputFieldRoomName");
            Game.Do("wait 10");
            Assert.Equal(3, Game.Scene);
            Assert.Equal("MyRoom", Game.Text("TXTRoomNameField"));
            Assert.Equal("Waiting for players 1/4", Game.Text("TXTMode2PlayerWait"));
            // A custom room starts without bots.
            Assert.Empty(Gm.AIBotPlayer);
            // Two guests make 3 of 4 and the room keeps waiting. When one leaves, the summed size
            // drops to 2, and two more joins fill the room, which starts the countdown and closes
            // it.
            PhotonServer.PlayerJoins("g1");
            PhotonPlayer g2 = PhotonServer.PlayerJoins("g2");
            Game.Do("wait 2");
            Assert.Equal("Waiting for players 3/4", Game.Text("TXTMode2PlayerWait"));
            Assert.Equal(GameManager.GameState.Wating, Gm.gameState);
            PhotonServer.PlayerLeaves(g2);
            Game.Do("wait 1");
            Assert.Equal(2, PhotonNetwork.room.GetSize().Sum());
            PhotonServer.PlayerJoins("g2");
            PhotonServer.PlayerJoins("g3");
            Game.Do("wait 2");
            Assert.Equal(GameManager.GameState.PlayCountDown, Gm.gameState);
            Assert.False(PhotonNetwork.room.IsOpen);
        }

        [Fact]
        public void RoomListShowsLobbyRoomsAndJoinsOnlyAnOpenRoomWithSpace()
        {
            Game.SignUp("lister");
            // Only rooms whose Lobby property is "true" are listed, so Random is left out. A shut
            // room shows Closed where the others show Enter.
            var custom = new Hashtable { { "Lobby", "true" } };
            Room open = PhotonServer.AddRoom("Open", 2, 4, custom);
            PhotonServer.AddRoom("Full", 4, 4, custom);
            PhotonServer.AddRoom("Shut", 1, 4, custom, open: false);
            PhotonServer.AddRoom("Random", 1, 4, new Hashtable { { "Lobby", "false" } });
            Game.Do("press UIMain BTNRoomList");
            Assert.Equal(new[] { "1 Open 2/4 Enter", "2 Full 4/4 Enter", "3 Shut 1/4 Closed" }, Rows());

            // Presses on the full room, on the shut room and on the open room closed just before
            // the press all leave the player in scene 1. The list then shows the first row as
            // Closed.
            Game.Do("press 1 CustomJoinRoom");
            Game.Do("press 2 CustomJoinRoom");
            open.IsOpen = false;
            Game.Do("press 0 CustomJoinRoom");
            Game.Do("wait 1");
            Assert.Equal(1, Game.Scene);
            Assert.Equal("1 Open 2/4 Closed", Rows()[0]);

            // Once the room is reopened, the join reaches scene 3, counting the room's two players
            // plus the local one as 3/4.
            open.IsOpen = true;
            Game.Do("press 0 CustomJoinRoom");
            Game.Do("wait 1");
            Assert.Equal(3, Game.Scene);
            Assert.Equal("Open", Game.Text("TXTRoomNameField"));
            Assert.Equal("Waiting for players 3/4", Game.Text("TXTMode2PlayerWait"));
        }

        /// <summary>
        /// Collects every room row in the scene, ordered by IDX, as its four texts joined by
        /// spaces, for example "1 Open 2/4 Enter".
        /// </summary>
        static string[] Rows() => UnityEngine.Object.FindObjectsOfType<ListInfoRoomCallaback>().OrderBy(c => c.IDX).Select(c => string.Join(" ",
            c.text_RoomIdx.text, c.text_RoomName.text, c.text_RoomPlayerCount.text, c.text_RoomEnterText.text)).ToArray();

        [Theory]
        [InlineData(10, 20)]
        [InlineData(40, 32)]
        [InlineData(80, 48)]
        public void ChatRowsSizeByWidth(int length, float height)
        {
            Game.SignUp("chat");
            Game.Do("press UIMain BTNStartMode1");
            Game.Do("wait 0.5");
            // The shown message is 7 characters longer than the typed text, so typing length minus
            // 7 letters yields exactly length characters. The row height follows the text: 10
            // characters give 20, 40 give 32 and 80 give 48.
            Game.Do("type chatInput " + new string('a', length - 7));
            Game.Do("press UIGame BTNSendChat");
            Assert.Equal(length, Game.Text("textMessage").Length);
            Assert.Equal(height, Game.Find<ListInfoChatCallback>().GetComponent<UnityEngine.UI.LayoutElement>().preferredHeight);
        }

        [Fact]
        public void EscapeTogglesTheQuitPopupAndLeavingGoesHome()
        {
            Game.SignUp("quit");
            Game.Do("press UIMain BTNStartMode1");
            Game.Do("wait 0.5");
            // Escape opens the quit popup and a second escape closes it. Disconnect returns the
            // player to scene 1 inside the lobby with no host errors.
            Game.Do("key escape");
            Assert.True(Game.Active("GBJPOPGameQuit"));
            Game.Do("key escape");
            Assert.False(Game.Active("GBJPOPGameQuit"));
            Game.Do("press UIGame Disconnect");
            Game.Do("wait 1");
            Assert.Equal(1, Game.Scene);
            Assert.True(PhotonNetwork.insideLobby);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void ShotDownPlayerSeesTheKillerThenRespawns()
        {
            Game.SignUp("tank");
            Game.Do("press UIMain BTNStartMode1");
            Game.Do("wait 0.5");
            Player me = Gm.localPlayer;
            // A shot moves the beam's end point away from the origin.
            me.OneShoot();
            Assert.NotEqual(Vector3.zero, me.BEAM.GetPosition(1));
            // The killer is a spawned Player1 owned by a joined remote player. Its view ID lies in
            // that owner's Photon block: owner 2 with MAX_VIEW_IDS 1000 gives 2001.
            var killer = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Player1")).GetComponent<PhotonView>();
            killer.ownerId = PhotonServer.PlayerJoins("Rival").ID;
            killer.viewID = killer.ownerId * PhotonNetwork.MAX_VIEW_IDS + 1;
            Game.Do("wait 0.5");

            // Full-health damage hides the player, points the camera at the killer, counts one
            // kill in killCounter1 and names the killer. The respawn counter reads 1 at 4.5
            // seconds, and 0.6 seconds later the player is back at full health with the camera on
            // the turret.
            me.TakeDamage(me.maxHealth, killer.viewID);
            Assert.False(me.gameObject.activeSelf);
            Assert.Equal(killer.transform, me.camFollow.target);
            Assert.Equal("1", Game.Text("killCounter1"));
            Assert.Equal("Rival", Game.Text("TXTKilledBy"));
            Game.Do("wait 4.5");
            Assert.Equal("1", Game.Text("TXTSpawnDelay"));
            Game.Do("wait 0.6");
            Assert.True(me.gameObject.activeSelf);
            Assert.Equal(me.turret, me.camFollow.target);
            Assert.Equal(me.maxHealth, me.GetView().GetHealth());

            // Damage in the other direction is counted in killCounter0.
            killer.GetComponent<Player>().TakeDamage(me.maxHealth, me.GetView().viewID);
            Assert.Equal("1", Game.Text("killCounter0"));
        }
    }
}
