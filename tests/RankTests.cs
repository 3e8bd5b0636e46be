/*
 * Tests the ranking screens and the rank calls behind them. Players signs several accounts up on
 * one shared server state: the first starts fresh and the rest keep it. It dresses each in
 * userFreedomInfo and sends one score to every rank column, so the last account stays signed in
 * for the checks. Tests then open the rank screen, start a list, or call BackendSignUp directly.
 * RankListMng fields and cell texts are read through reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using BackEnd;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PelreLin.Tests
{
    public class RankTests
    {
        /// <summary>
        /// Every rank column a player scores in: both mode columns and the unlimited, 1, 7 and 30
        /// day boards.
        /// </summary>
        static readonly string[] Columns = { "mode1_unlimit_hScore", "mode2_unlimit_hScore", "rankUnlimitedtHighScore",
            "rank1DayHighScore", "rank7DayHighScore", "rank30DayHighScore" };

        // Each player signs up on one server, is dressed as the given character (and dance), and scores in
        // every column; the last one stays at home.
        static void Players(params (string name, int score, int character)[] players)
        {
            for (int i = 0; i < players.Length; i++)
            {
                // Only the first sign-up clears the state, so all accounts share one server.
                Game.SignUp(players[i].name, keepState: i > 0);
                var row = Backend.GameInfo.GetPrivateContents("userFreedomInfo").GetReturnValuetoJSON()["rows"][0];
                string character = players[i].character.ToString();
                // Character and dance get the same idx, so one number in Shown checks both.
                Backend.GameInfo.Update("userFreedomInfo", (string)row["inDate"]["S"], new Param().Add("_IdxCharacter", character).Add("_IdxDance", character));
                foreach (string column in Columns) Send(column, players[i].score);
            }
        }

        /// <summary>
        /// Score order is Bob 300, Dee 220, Ann 120, Eve 80, Cid 50. Character idx is join order,
        /// so Ann is 0 and Eve is 4, which the lookup further down relies on.
        /// </summary>
        static void Five() => Players(("Ann", 120, 0), ("Bob", 300, 1), ("Cid", 50, 2), ("Dee", 220, 3), ("Eve", 80, 4));

        static void Send(string column, int score)
        {
            // Scores are sent for the account signed in now, and 0.2 seconds lets the coroutine
            // finish.
            BackendSignUp.instance.StartCoroutine(BackendSignUp.instance.Rank_SendRank(column, score));
            Game.Do("wait 0.2");
        }

        static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);

        // The one character shown among the prefabs: its character and dance.
        static string Shown(CharacterStatus[] statuses)
        {
            var on = statuses.Where(s => s.gameObject.activeSelf).ToArray();
            // "character/dance flag" for each active prefab, joined by commas. "none" when no
            // prefab is active.
            return on.Length == 0 ? "none" : string.Join(",", on.Select(s => s.character + "/" + s.animator.GetBool("bDance_" + s.dance)));
        }

        static CharacterStatus[] Slot(RankListMng rank, int i)
        {
            // First index is the top-three slot and second is the prefab, so this gives every
            // prefab of slot i.
            var all = Field<CharacterStatus[,]>(rank, "characterStatus_tapRank123");
            return Enumerable.Range(0, all.GetLength(1)).Select(j => all[i, j]).ToArray();
        }

        /// <summary>
        /// Takes the first ListInfoRank behaviour on each child and formats it as "rank name
        /// score".
        /// </summary>
        static string[] Cells(Component list) =>
            list.GetComponentsInChildren<Transform>().Select(t => t.GetComponents<MonoBehaviour>().FirstOrDefault(m => m.GetType().Name.StartsWith("ListInfoRank")))
                .Where(m => m != null).Select(m => Field<Text>(m, "fRank").text + " " + Field<Text>(m, "fName").text + " " + Field<Text>(m, "fScore").text).ToArray();

        [Fact]
        public void RankScreenShowsTheTopThreeDressedAndListsTheRestOncePerScreen()
        {
            Five();
            var rank = Game.Find<RankListMng>();
            Game.Do("press RankListMng SetRankInfoStart");
            // The loading window stays up until the rank data arrives.
            Assert.True(Game.Active("loadingWindow"));
            Game.Do("wait 1");
            Assert.False(Game.Active("loadingWindow"));
            Assert.Equal("Mode 1 ranking", Field<Text>(rank, "TXT_tltle").text);
            Assert.Same(Field<Sprite>(rank, "IMG_btn_white"), Field<Image>(rank, "IMG_mode1_btn").sprite);
            Assert.Same(Field<Sprite>(rank, "IMG_btn_gray"), Field<Image>(rank, "IMG_mode2_btn").sprite);
            // The top three slots are in score order, each showing its player's character dancing.
            Assert.Equal(new[] { "Bob 300 1/True", "Dee 220 3/True", "Ann 120 0/True" },
                Enumerable.Range(0, 3).Select(i => Game.Text("fName" + i) + " " + Game.Text("fScore" + i) + " " + Shown(Slot(rank, i))));
            // The mode 1 list begins at place 4, after the three slots.
            Assert.Equal(new[] { "4 Eve 80", "5 Cid 50" }, Cells(rank.listInitRankUnlimitedMode1HighScore));

            Send("mode1_unlimit_hScore", 999);
            // After Eve sends a new best of 999, the reopened screen still shows Bob first.
            Game.Do("press RankListMng SetRankInfoStart");
            Game.Do("wait 1");
            Assert.Equal("Bob", Game.Text("fName0"));
        }

        [Fact]
        public void ModeTwoListShowsItsColumnAndBlanksAnEmptySlot()
        {
            // With Ann 10 and Bob 20, only two slots have a player.
            Players(("Ann", 10, 5), ("Bob", 20, 2));
            var rank = Game.Find<RankListMng>();
            // Showing the mode 2 list first makes the screen open on mode 2, with its title and
            // swapped button sprites.
            rank.listInitRankUnlimitedMode1HighScore.gameObject.SetActive(false);
            rank.listInitRankUnlimitedMode2HighScore.gameObject.SetActive(true);
            Game.Do("press RankListMng SetRankInfoStart");
            Game.Do("wait 1");
            Assert.Equal("Mode 2 ranking", Field<Text>(rank, "TXT_tltle").text);
            Assert.Same(Field<Sprite>(rank, "IMG_btn_gray"), Field<Image>(rank, "IMG_mode1_btn").sprite);
            Assert.Same(Field<Sprite>(rank, "IMG_btn_white"), Field<Image>(rank, "IMG_mode2_btn").sprite);
            Assert.Equal("Bob 20 2/True", Game.Text("fName0") + " " + Game.Text("fScore0") + " " + Shown(Slot(rank, 0)));
            Assert.Equal("5/True", Shown(Slot(rank, 1)));
            // The empty third slot keeps its place text "3n", has blank name and score, and shows
            // no character.
            Assert.Equal("3n  none", Game.Text("fRank2") + " " + Game.Text("fName2") + Game.Text("fScore2") + " " + Shown(Slot(rank, 2)));
            Assert.Empty(Cells(rank.listInitRankUnlimitedMode2HighScore));
        }

        /// <summary>
        /// Lists that share the screen with the three slots skip 3 rows and the others skip 1. Only
        /// some list cells have BTNUserInfoView. Each list field is named as the class declares it.
        /// </summary>
        [Theory]
        [InlineData("listInitRankUnlimitedMode2HighScore", "mode2_unlimit_hScore", 3, true)]
        [InlineData("listInitRankUnlimitedHighScore", "rankUnlimitedtHighScore", 1, true)]
        [InlineData("listInitRank1DayHighScore", "rank1DayHighScore", 3, false)]
        [InlineData("listInitRank7DayHighScore", "rank7DayHighScore", 3, false)]
        [InlineData("listInitRank30DayHighSchre", "rank30DayHighScore", 1, false)]
        public void ListStarterFillsCellsPastTheSkippedRowsAndARowOpensThePlayer(string field, string column, int skip, bool infoView)
        {
            Five();
            var rank = Game.Find<RankListMng>();
            var list = Field<ListInitBase>(rank, field);
            list.gameObject.SetActive(true);
            // The column is fetched first, and ListStart then builds its cells from the fetched
            // data.
            BackendSignUp.instance.StartCoroutine(BackendSignUp.instance.Rank_GetRankColumn(column));
            Game.Do("wait 0.2");
            list.ListStart();
            Game.Do("wait 0.2");
            string[] all = { "1 Bob 300", "2 Dee 220", "3 Ann 120", "4 Eve 80", "5 Cid 50" };
            Assert.Equal(all.Skip(skip), Cells(list));
            if (!infoView) return;

            // Any behaviour that has BTNUserInfoView is a cell, pressed by its object's name.
            var cell = list.GetComponentsInChildren<MonoBehaviour>().First(m => m.GetType().GetMethod("BTNUserInfoView") != null);
            Game.Do("press " + cell.gameObject.name + " BTNUserInfoView");
            Game.Do("wait 0.5");
            var info = all[skip].Split(' ');
            Assert.True(Field<GameObject>(rank, "infoViewGameObject").activeSelf);
            Assert.Equal(info[1] + " " + info[2], Field<Text>(rank, "TXT_infoViewName").text + " " + Field<Text>(rank, "TXT_infoViewScore").text);
            // Join order gives the character idx.
            int character = Array.IndexOf(new[] { "Ann", "Bob", "Cid", "Dee", "Eve" }, info[1]);
            Assert.Equal(character + "/True", Shown(Field<CharacterStatus[]>(rank, "characterStatus_infoView")));
        }

        [Fact]
        public void ServerRanksEveryAccountAndKeepsOnlyABetterScore()
        {
            Players(("Ann", 120, 0), ("Bob", 300, 1), ("Cid", 50, 2), ("Dee", 220, 3));
            // A lower score (100) keeps Dee's 220, while 260 replaces it.
            Send("mode1_unlimit_hScore", 100);
            Assert.Equal(220, Mine());
            Send("mode1_unlimit_hScore", 260);
            Assert.Equal(260, Mine());
            // Dee now ranks second, and the rows come back as the players around her place: Bob,
            // Dee, Ann.
            var mine = BackendSignUp.instance.GetMode1MyRank().GetReturnValuetoJSON()["rows"];
            Assert.Equal("Bob Dee Ann", string.Join(" ", Enumerable.Range(0, mine.Count).Select(i => (string)mine[i]["nickname"]["S"])));
            Assert.Equal(2, (int)BackendSignUp.instance.GetMode2MyRank().GetReturnValuetoJSON()["rows"][0]["rank"]["N"]);
        }

        [Fact]
        public void FailedRankListEndsTheLoadingAndFindsNoRank()
        {
            Game.SignUp("Ann");
            // With RankList failing, the loading window must still close and no error may be
            // logged. The my-rank call reports failure.
            BackendServer.Failing.Add("RankList");
            Game.Do("press RankListMng SetRankInfoStart");
            Game.Do("wait 1");
            Assert.False(Game.Active("loadingWindow"));
            Assert.False(BackendSignUp.instance.GetMode2MyRank().IsSuccess());
            Assert.Empty(Host.Errors);
        }

        /// <summary>
        /// The signed-in account's stored mode 1 best.
        /// </summary>
        static int Mine() => (int)Backend.GameInfo.GetPrivateContents("rank").GetReturnValuetoJSON()["rows"][0]["mode1_unlimit_hScore"]["N"];

        [Fact]
        public void PlayerInfoWithoutAModeScoreSendsNullRank()
        {
            Players(("Ann", 120, 0));
            Game.SignUp("Bob", keepState: true);
            // Bob scores only in mode 1, under Ann's 120: mode1Rank is "2", and mode2Rank is the
            // string "null".
            Send("mode1_unlimit_hScore", 50);
            BackendSignUp.instance.UserFreeInfoSend(true, true);
            var row = Backend.GameInfo.GetPrivateContents("userFreedomInfo").GetReturnValuetoJSON()["rows"][0];
            Assert.Equal("2 null", row["mode1Rank"]["S"] + " " + row["mode2Rank"]["S"]);
        }

        [Fact]
        public void PublicInfoLookupKeepsTheRowAndAnUnknownNicknameLeavesItEmpty()
        {
            Players(("Ann", 120, 4), ("Bob", 300, 0));
            // Looks up a player by nickname. A hit keeps that player's row, and an unknown name
            // leaves the row empty.
            BackendSignUp.instance.StartCoroutine(BackendUsersFreedomInfor.AGetPublicContentsByGamerIndate("Ann"));
            Game.Do("wait 0.2");
            var info = BackendUsersFreedomInfor.obj_userFreedomInfo;
            Assert.Equal("Ann 4", info["nickname"]["S"].str + " " + info["_IdxCharacter"]["S"].str);
            BackendSignUp.instance.StartCoroutine(BackendUsersFreedomInfor.AGetPublicContentsByGamerIndate("Nobody"));
            Game.Do("wait 0.2");
            Assert.Equal(0, BackendUsersFreedomInfor.obj_userFreedomInfo.Count);
        }

        [Fact]
        public void UnixTimeSpanCountsFromNineOClockOnNewYearsDay1970()
        {
            Game.Start(config: Game.Config("serverTime", "\"2024-01-01T09:00:30Z\""));
            // 1704067230 is plain Unix seconds for the given time minus 32400, nine hours.
            Assert.Equal(1704067230, BackendGameData.GetInst().GetUnixTimeSpan());
        }
    }
}
