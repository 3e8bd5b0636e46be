/*
 * Checks single components: the character preview's dressing, the stage camera and nickname board,
 * a timed auto-hide, the long-press and direction buttons, the score list, and the recycling room
 * list. Some tests start the full game through Game. Others only reset Host, build a bare
 * GameObject, send pointer events by hand and advance time with Host.Run or Host.Frame. Private
 * fields are read and set through reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace PelreLin.Tests
{
    public class PartsTests
    {
        /// <summary>
        /// Reads a public or private instance field by name. A wrong name makes GetField return
        /// null, and the call then throws.
        /// </summary>
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        // Body material, worn head / body / right-hand accessories, face material.
        static string Look(CharacterStatus c)
        {
            // Indices of the active objects joined together: only index 2 active gives "2", none
            // active gives "".
            string On(string f) => string.Concat(Field<GameObject[]>(c, f).Select((g, i) => g.activeSelf ? i.ToString() : ""));
            // Index of the renderer's current material within the given array, or -1 if it is not
            // in it.
            int Mat(string r, string m) => Array.IndexOf(Field<Material[]>(c, m), Field<Renderer>(c, r).sharedMaterial);
            return $"{Mat("Body_renderer", "Body_materials")} {On("Head_Accessories")} {On("Accessories")} {On("WeaponRs")} {Mat("Face_renderer", "Face_materials")}";
        }

        /// <summary>
        /// Names of the active children of the list content in sibling order. Pooled cells that are
        /// switched off are skipped.
        /// </summary>
        static string[] Cells(LoopScrollRect list) =>
            Enumerable.Range(0, list.content.childCount).Select(i => list.content.GetChild(i).gameObject).Where(g => g.activeSelf).Select(g => g.name).ToArray();

        /// <summary>
        /// Inclusive range as strings: Rows(3, 13) gives eleven values, "3" to "13".
        /// </summary>
        static string[] Rows(int from, int to) => Enumerable.Range(from, to - from + 1).Select(i => i.ToString()).ToArray();

        [Fact]
        public void TryingOnDressesThePreviewAndAddsItsAnimatorOnce()
        {
            Game.SignUp("dresser");
            var inventory = Game.Find<InventoryMng>();
            var preview = UnityEngine.Object.FindObjectsOfType<CharacterStatus>().Single(c => c.transform.parent.name == "myCharParent");
            Assert.Equal("0 0 0 0 0", Look(preview));
            Animator animator = preview.animator;
            Assert.Same(preview.aoc, animator.runtimeAnimatorController);

            // Trying on one item resets the others. With head 2 on, choosing face 3 returns the
            // head to 0, so only the last tried item is shown.
            inventory.SelectItemSaveParam("_IdxAccessorieHead", "2", null);
            Assert.Equal("0 2 0 0 0", Look(preview));
            inventory.SelectItemSaveParam("_IdxFace", "3", null);
            Assert.Equal("0 0 0 0 3", Look(preview));
            // SetData(null, true) brings back the default look. The animator must be the same
            // single one, not a new one added by dressing.
            preview.SetData(null, true);
            Assert.Equal("0 0 0 0 0", Look(preview));
            Assert.Same(animator, preview.GetComponents<Animator>().Single());
        }

        [Fact]
        public void StageCameraFollowsThePlayerAndTheBoardListsTheBotNames()
        {
            Game.Start();
            SceneManager.LoadScene(4);
            // The loaded scene becomes active only after a frame.
            Host.Frame();
            var player = GameObject.Find("Player");
            var camera = Game.Find<dance_mocap_01_follow_player>();
            foreach (var at in new[] { new Vector3(2, 1, -7), new Vector3(-4, 0, 3) })
            {
                player.transform.position = at;
                Host.Frame();
                // At each position the camera sits 5 along x, at height 10, with the same z as the
                // player.
                Assert.Equal(new Vector3(at.x + 5, 10, at.z), camera.transform.position);
            }
            Assert.Equal(TextTableAiNickName.Instance.GetRowList().Select(r => r.nickname), Game.Text("ADDADAD").Split('\n'));
        }

        [Fact]
        public void CloseTimeObjectHidesItselfAfterEachEnable()
        {
            Host.Reset();
            var go = new GameObject("toast");
            go.SetActive(false);
            // The component is added while the object is inactive, so its enable runs on the
            // SetActive below, after fCloseTime is set to 1 second.
            typeof(CloseTimeObject).GetField("fCloseTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(go.AddComponent<CloseTimeObject>(), 1f);
            for (int shown = 0; shown < 2; shown++)
            {
                go.SetActive(true);
                // After 0.95 seconds it is still shown, and after 1.05 seconds it is hidden. The
                // second pass shows the timer starts over on each enable.
                Host.Run(0.95f);
                Assert.True(go.activeSelf);
                Host.Run(0.1f);
                Assert.False(go.activeSelf);
            }
        }

        [Fact]
        public void LongPressFiresOnPressAndReleaseOrEveryFrameWhileHeld()
        {
            Host.Reset();
            var button = new GameObject("button").AddComponent<ButtonLongPress>();
            int calls = 0;
            button.onLongPress.AddListener(() => calls++);
            var e = new PointerEventData(null);

            // By default the event fires once on press and once on release, giving 2 in all.
            button.OnPointerDown(e);
            Host.Run(0.5f);
            button.OnPointerUp(e);
            Assert.Equal(2, calls);

            // With bPressUpdate on, the event fires on every frame of the hold: 0.5 seconds adds
            // 10, giving 12. Leaving the button stops it, and the later release adds none.
            button.bPressUpdate = true;
            button.OnPointerDown(e);
            Host.Run(0.5f);
            Assert.Equal(12, calls);
            button.OnPointerExit(e);
            Host.Run(0.5f);
            button.OnPointerUp(e);
            Assert.Equal(12, calls);
        }

        [Fact]
        public void DirectionButtonIsPressingFromPressToRelease()
        {
            Host.Reset();
            var button = new GameObject("button").AddComponent<DirectionButton>();
            var e = new PointerEventData(null);
            button.OnPointerDown(e);
            Host.Run(0.5f);
            Assert.True(button.pressing);
            button.OnPointerUp(e);
            // Release clears pressing only after a frame has run.
            Host.Frame();
            Assert.False(button.pressing);
        }

        [Fact]
        public void ScoreListShowsEachPlayersPlaceNicknameAndScore()
        {
            Game.SignUp("scorer");
            Game.Do("press UIMain BTNStartMode2");
            // Mode 2 joins a room, and Bob joins after. Each score row reads place, nickname and
            // score.
            Game.Do("wait 3");
            PhotonServer.PlayerJoins("Bob");
            Host.Frame();
            Assert.Equal(new[] { "1 scorer 0", "2 Bob 0" }, Game.Find<ListInitScore>().GetComponentsInChildren<ListInfoScoreCallback>()
                .Select(c => string.Join(" ", c.GetComponentsInChildren<Text>().Select(t => t.text))));
        }

        [Fact]
        public void RoomListRecyclesCellsWhileScrolling()
        {
            Game.SignUp("scroller");
            // Twenty-five lobby rooms, more than fit in view, so cells must be reused.
            for (int i = 0; i < 25; i++)
                PhotonServer.AddRoom("room" + i, 1, 4, new Hashtable { ["Lobby"] = "true" });
            Game.Do("press UIMain BTNRoomList");
            var list = GameObject.Find("roomList").GetComponent<LoopVerticalScrollRect>();
            Assert.Equal(Rows(0, 9), Cells(list));

            // Scrolling 350 units recycles the top cells, showing rows 3 to 13. Scrolling back
            // shows rows 0 to 9 again.
            list.content.anchoredPosition += new Vector2(0, 350);
            Host.Frame();
            Assert.Equal(Rows(3, 13), Cells(list));
            list.content.anchoredPosition -= new Vector2(0, 350);
            Host.Frame();
            Assert.Equal(Rows(0, 9), Cells(list));
        }
    }
}
