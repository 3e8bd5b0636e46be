/*
 * Drives the friend screens through Game.Do commands on two accounts, bob and alice. Each test
 * signs both up, then swaps between them with Game.Start and keepState set, and checks that one
 * account sees what the other did. Requested and Friends build the shared starting states, and
 * InRound puts alice into a networked round before she invites. Names reads the rows shown in the
 * current list, Notice reads the popup text, and the expected strings come from the text tables by
 * index. Most tests end by asserting that Host.Errors stayed empty.
 */
using System.Linq;
using BackEnd;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PelreLin.Tests
{
    public class FriendTests
    {
        /// <summary>
        /// Only active objects are found, so the result lists the "fName" rows of the list now on
        /// screen. Asserting a one-element array checks both who is listed and that there is just
        /// one row.
        /// </summary>
        static string[] Names() => Object.FindObjectsOfType<Text>().Where(t => t.gameObject.name == "fName").Select(t => t.text).ToArray();

        /// <summary>
        /// Gives null when "window" is inactive, which lets tests assert with Assert.Null that no
        /// notice came up.
        /// </summary>
        static string Notice() => Game.Active("window") ? Game.Text("TXT_content") : null;

        static string TextMain(int idx) => TextTableMain.Instance.Find_IdxRegion(idx.ToString());

        /// <summary>
        /// Fills the nickname field, presses FriendAdd and lets 0.5 of game time pass before the
        /// caller checks the result.
        /// </summary>
        static void Add(string nickname)
        {
            Game.Do("type InputFieldFriendNickName " + nickname);
            Game.Do("press FriendListMng FriendAdd InputFieldFriendNickNameText");
            Game.Do("wait 0.5");
        }

        /// <summary>
        /// The argument names the FriendListMng method to press, such as "ListGetFriends", so one
        /// helper switches to any of the three lists.
        /// </summary>
        static void Tab(string method)
        {
            Game.Do("press FriendListMng " + method);
            Game.Do("wait 0.5");
        }

        // bob and alice, alice's request sent; alice at home.
        static void Requested()
        {
            Game.SignUp("bob");
            // bob signs up first, so the nickname alice adds next belongs to an existing account.
            Game.SignUp("alice", keepState: true);
            Add("bob");
        }

        // bob and alice friends; alice at home.
        static void Friends()
        {
            Requested();
            Game.Start("bob", keepState: true);
            Tab("ListReceiveFriendRequest");
            // Cell0 is alice's request, the only one bob has received.
            Game.Do("press Cell0 AcceptRequest");
            Game.Do("wait 0.5");
            Game.Start("alice", keepState: true);
        }

        [Fact]
        public void RequestShowsOnBothSidesAndAcceptMakesFriends()
        {
            Game.SignUp("bob");
            Game.SignUp("alice", keepState: true);
            Tab("ListSendFriendRequest");
            // Padding and inner spaces must still find bob, as the title and single "bob" row
            // asserted next show.
            Add(" b o b ");
            Assert.Equal(TextMain(2030), Game.Text("TXT_tltle"));
            Assert.Equal(new[] { "bob" }, Names());

            Game.Start("bob", keepState: true);
            // bob's starting list is empty before any tab is pressed.
            Assert.Empty(Names());
            Tab("ListReceiveFriendRequest");
            Assert.Equal(new[] { "alice" }, Names());
            Game.Do("press Cell0 AcceptRequest");
            Game.Do("wait 0.5");
            Assert.Empty(Names());
            Tab("ListGetFriends");
            Assert.Equal(new[] { "alice" }, Names());

            Game.Start("alice", keepState: true);
            Assert.Equal(new[] { "bob" }, Names());
            Tab("ListSendFriendRequest");
            Assert.Empty(Names());
            Assert.Empty(Host.Errors);
        }

        [Theory]
        [InlineData(" ", 1012)]
        [InlineData("al ice", 1016)]
        [InlineData("nobody", 1016)]
        [InlineData("bob", 1005)]
        public void AddRefusesWithANotice(string nickname, int notice)
        {
            Friends();
            Add(nickname);
            Assert.Equal(TextTableError.Instance.Find_IdxRegion(notice.ToString()), Notice());
            // After each refusal, the backend's sent-request list must have no rows, so nothing
            // went out.
            Assert.Equal(0, Backend.Social.Friend.GetSentRequestList().GetReturnValuetoJSON()["rows"].Count);
        }

        [Theory]
        [InlineData("alice", "ListSendFriendRequest", "SendRequestCancel")]
        [InlineData("bob", "ListReceiveFriendRequest", "RefusedRequest")]
        public void CancelledOrRefusedRequestIsGoneForBoth(string account, string tab, string button)
        {
            Requested();
            Game.Start(account, keepState: true);
            Tab(tab);
            Game.Do("press Cell0 " + button);
            Game.Do("wait 0.5");
            Assert.Empty(Names());
            Game.Start(account == "bob" ? "alice" : "bob", keepState: true);
            Tab("ListSendFriendRequest");
            Assert.Empty(Names());
            Tab("ListReceiveFriendRequest");
            Assert.Empty(Names());
            Tab("ListGetFriends");
            Assert.Empty(Names());
        }

        [Theory]
        [InlineData(null, false, 2072)]
        [InlineData("", true, 2071)]
        [InlineData("RoomB", true, 2117)]
        public void InfoShowsStateRanksAndDancingCharacter(string room, bool online, int state)
        {
            Friends();
            Game.Start("bob", keepState: true);
            // bob posts a score of 30 in the unlimited mode 1 table. The popup then shows text
            // 2073 filled with 1 as the first rank, and the plain text 2074 as the second.
            BackendSignUp.instance.StartCoroutine(BackendSignUp.instance.Rank_SendRank(GameInfoTable.GetInstance().GetTable_rank().mode1_unlimit_hScore, 30));
            Game.Do("wait 0.1");
            Game.Start("alice", keepState: true);
            if (room != null) PhotonServer.SetFriendOnline("bob", room);
            Tab("ListGetFriends");
            // The first image named "imageOnOff" in the friend list is white when bob is online
            // and gray otherwise.
            Assert.Equal(online ? Color.white : Color.gray, Game.Find<ListInfoFriendCallback>().GetComponentsInChildren<Image>().First(i => i.name == "imageOnOff").color);

            Game.Do("press Cell0 InfoFriend");
            Game.Do("wait 0.5");
            Assert.Equal("bob", Game.Text("TXT_name"));
            Assert.Equal(TextMain(state), Game.Text("TXT_state"));
            Assert.Equal(string.Format(TextMain(2073), 1), Game.Text("TXT_rank1"));
            Assert.Equal(TextMain(2074), Game.Text("TXT_rank2"));
            // Exactly one character is shown in the info popup, and its animator must have
            // "bDance_0" set.
            var shown = Game.Find<POPUP_FriendInfoView>().GetComponentsInChildren<CharacterStatus>();
            Assert.Single(shown);
            Assert.True(shown[0].animator.GetBool("bDance_0"));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void BreakFriendAsksWithTheNameAndDeleteRemovesForBoth()
        {
            Friends();
            Game.Do("press Cell0 BreakFriend");
            // The confirm text is entry 2076 with the friend's name filled in.
            Assert.Equal(string.Format(TextMain(2076), "bob"), Game.Text("TXTFriendDelete"));
            Game.Do("press FriendListMng FriendDelete");
            Game.Do("wait 0.5");
            Assert.Empty(Names());
            Game.Start("bob", keepState: true);
            Assert.Empty(Names());
        }

        // alice in a mode 2 round in R1, a room of another device with `players` players, bob at `friendRoom`.
        static void InRound(string friendRoom, bool online, int players)
        {
            Friends();
            if (online) PhotonServer.SetFriendOnline("bob", friendRoom);
            // R1 is a room with the given player count, room for 4, and properties Lobby "false"
            // and mode 1. Pressing BTNStartMode2 and waiting 2 must put alice in it.
            PhotonServer.AddRoom("R1", players, 4, new ExitGames.Client.Photon.Hashtable { { "Lobby", "false" }, { "mode", 1 } });
            Tab("ListGetFriends");
            Game.Do("press UIMain BTNStartMode2");
            Game.Do("wait 2");
            Assert.Equal("R1", PhotonNetwork.room.Name);
            Game.Do("press InviteList ListStart");
        }

        [Fact]
        public void InviteReachesTheFriendWhoJoinsFromThePopup()
        {
            // bob is online with no room, and R1 holds one player.
            InRound(null, true, 1);
            Game.Do("press Cell0 InviteMessage");
            // The three presses show that the answer depends on the time since the last invite.
            // The first gives 1002. Another after 9 s gives 1003, and one 1.5 s later gives 1002
            // again.
            Assert.Equal(TextTableError.Instance.Find_IdxRegion("1002"), Notice());
            Game.Do("press NotificationContentWindow BTNClose");
            Game.Do("wait 9");
            Game.Do("press Cell0 InviteMessage");
            Assert.Equal(TextTableError.Instance.Find_IdxRegion("1003"), Notice());
            Game.Do("wait 1.5");
            Game.Do("press Cell0 InviteMessage");
            Assert.Equal(TextTableError.Instance.Find_IdxRegion("1002"), Notice());

            Game.Start("bob", keepState: true);
            // bob sees the invite popup at once, and it is still up after 9 s.
            Assert.True(Game.Active("go_invitPopUp"));
            Game.Do("wait 9");
            Assert.True(Game.Active("go_invitPopUp"));
            bool hidden = false;
            // Within at most six half-second waits the popup must hide and then show again. The
            // loop stops early once both have happened.
            for (int i = 0; i < 6 && !(hidden && Game.Active("go_invitPopUp")); i++)
            {
                Game.Do("wait 0.5");
                hidden |= !Game.Active("go_invitPopUp");
            }
            Assert.True(hidden && Game.Active("go_invitPopUp"));
            // No received message is left in bob's backend list.
            Assert.Equal(0, Backend.Social.Message.GetReceivedMessageList().GetReturnValuetoJSON()["rows"].Count);
            // R1 is added again with 2 players, so the join from the popup has a room to enter.
            // Success is scene 3 and room R1.
            PhotonServer.AddRoom("R1", 2, 4, new ExitGames.Client.Photon.Hashtable { { "Lobby", "false" }, { "mode", 1 } });
            Game.Do("press GetUpdateInviteMessage InviteJoinRoom");
            Game.Do("wait 2");
            Assert.Equal(3, Game.Scene);
            Assert.Equal("R1", PhotonNetwork.room.Name);
            Assert.Empty(Host.Errors);
        }

        [Theory]
        [InlineData(null, false, 1)]
        [InlineData("R1", true, 1)]
        [InlineData("R2", true, 1)]
        [InlineData(null, true, 3)]
        public void InviteIsRefusedForOfflineOrPlayingFriendOrFullRoom(string friendRoom, bool online, int players)
        {
            InRound(friendRoom, online, players);
            Game.Do("press Cell0 InviteMessage");
            Assert.Null(Notice());
            Game.Start("bob", keepState: true);
            Assert.False(Game.Active("go_invitPopUp"));
            Assert.Empty(Host.Errors);
        }
    }
}
