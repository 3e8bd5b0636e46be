// The host's scenes: builds in code the objects each scene holds, as the editor would have laid them
// out, and registers the scenes by build index (0 sign-in, 1 home, 2 mode 1, 3 mode 2, 4 dance stage).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BackEnd;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PelreLin.Example
{
    /// <summary>Fills a list that no game code starts, as the list's scene set it up.</summary>
    public class InitOnStart : MonoBehaviour
    {
        /// <summary>
        /// Added only by Scroll to lists given a positive totalCount; it fills the cells once the
        /// engine starts the component.
        /// </summary>
        void Start() => GetComponent<LoopScrollRect>().RefillCells();
    }

    /// <summary>A tab's panel: shown, it hides the other tabs' panels beside it, as the tab buttons do.</summary>
    public class TabPanel : MonoBehaviour
    {
        /// <summary>
        /// Only siblings that carry TabPanel are hidden; other children of the same parent stay as
        /// they are.
        /// </summary>
        void OnEnable()
        {
            foreach (Transform t in transform.parent)
                if (t != transform && t.GetComponent<TabPanel>() != null) t.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each scene builder creates its root objects with Root, which records them in built. Finish
    /// then wires every recorded component, filling empty inspector fields with made objects, and
    /// clears the list. Anything a builder turns off or looks up by type after building must come
    /// after Finish, since the objects that fields refer to exist only once wiring has made them.
    /// </summary>
    public static class Scenes
    {
        // The cell each list shows, by the list's starter or by the field that holds the list.
        static readonly Dictionary<string, Type> cells = new Dictionary<string, Type>
        {
            ["ListInitFriend"] = typeof(ListInfoFriendCallback),
            ["ListInitFriendSendRequest"] = typeof(ListInfoFriendSendRequestCallback),
            ["ListInitFriendReceivesRequest"] = typeof(ListInfoFriendReceivesRequestCallback),
            ["ListInitRank1DayHighScore"] = typeof(ListInfoRank1DayHighScoreCallaback),
            ["ListInitRank7DayHighScore"] = typeof(ListInfoRank7DayHighScoreCallaback),
            ["ListInitRank30DayHighScore"] = typeof(ListInfoRank30DayHighScoreCallaback),
            ["ListInitRankUnlimitedHighScore"] = typeof(ListInfoRankUnlimitedHighScoreCallback),
            ["ListInitRankUnlimitedMode1HighScore"] = typeof(ListInfoRankMode1UnlimitedHighScoreCallback),
            ["ListInitRankUnlimitedMode2HighScore"] = typeof(ListInfoRankMode2UnlimitedHighScoreCallback),
            ["ListInitScore"] = typeof(ListInfoScoreCallback),
            ["CharacterList"] = typeof(ListInfoCharacterCallback),
            ["ListInitChat"] = typeof(ListInfoChatCallback),
            ["roomList"] = typeof(ListInfoRoomCallaback),
            ["danceList"] = typeof(ListInfoCallbackInventoryDance),
            ["faceList"] = typeof(ListInfoCallbackInventoryFace),
            ["ShopGold"] = typeof(ListInfoCallbackShopGold),
            ["ShopTBC"] = typeof(ListInfoCallbackShopTBC),
            ["InviteList"] = typeof(ListInfoFriendInviteCallback),
        };

        // Arrays that hold more than six: a mark per language and per Photon region, a slot per attendance day.
        static readonly Dictionary<string, int> sizes = new Dictionary<string, int> { ["IMGSelectLanguage"] = 10, ["IMG_regionCode"] = 13,
            ["IMG_rewardIcon"] = 7, ["TXT_rewardName"] = 7, ["OBJ_rewardSuccess"] = 7, ["OBJ_dayEffect"] = 7 };

        /// <summary>
        /// Components made since the last Finish: Root and Make add to it, Make also reuses entries
        /// from it, and Finish empties it.
        /// </summary>
        static readonly List<Component> built = new List<Component>();

        /// <summary>Registers the scenes and prefabs and loads the sign-in scene.</summary>
        public static void Start()
        {
            // Scenes 2 and 3 share one builder, Round.
            SceneManager.RegisterScene(0, "Init", SignIn);
            SceneManager.RegisterScene(1, "Home", Home);
            SceneManager.RegisterScene(2, "Mode1", Round);
            SceneManager.RegisterScene(3, "Mode2", Round);
            SceneManager.RegisterScene(4, "dance_mocap_01", Stage);
            SceneManager.LoadScene(0);
        }

        static void SignIn()
        {
            var signUp = Root<BackendSignUp>();
            // Set by hand because Make builds only GameObjects, components and a few asset types,
            // so a plain class field stays null after wiring.
            signUp.theBackendSettings = new TheBackendSettings();
            Root<TextTableCsv>();
            Root<InitBackentScene>();
            // Made with new GameObject rather than Root, so it is not in built and Finish does not
            // wire its fields.
            new GameObject("TXT_tip", typeof(Text), typeof(SetTextTip));
            Finish();
        }

        static void Home()
        {
            // The character prefabs are made first, so NetworkManagerCustom holds them before the
            // rest is wired.
            Prefabs();
            Root<AudioManager>();
            Root<NotificationContentWindow>();
            var main = Root<UIMain>();
            // Placed under UIMain; the type command fills it by this name.
            new GameObject("InputFieldRoomName", typeof(InputField)).transform.SetParent(main.transform);
            foreach (Type t in new[] { typeof(FriendListMng), typeof(RankListMng), typeof(InventoryMng), typeof(Setting),
                typeof(SettingServerChange), typeof(AttendRewardMng), typeof(CachaObjectShake), typeof(GetUpdateInviteMessage),
                typeof(POPUPMng) })
            {
                Component c = Root(t);
                // The settings windows start closed, under the home screen.
                if (c is Setting || c is SettingServerChange)
                {
                    // Moved under UIMain and turned off before Finish. They are still in built, so
                    // wiring fills their fields too.
                    c.transform.SetParent(main.transform);
                    c.gameObject.SetActive(false);
                }
            }
            // textIdx takes a number, which wiring never sets, so both labels get theirs here.
            new GameObject("TXT_goldLabel", typeof(Text), typeof(SetText)).GetComponent<SetText>().textIdx = 2015;
            new GameObject("TXT_diaLabel", typeof(Text), typeof(SetText)).GetComponent<SetText>().textIdx = 2016;
            // Each shop list gets one row per entry of its game table array.
            List("ShopGold", GameInfoTable.GetInstance().shopGold.Length);
            List("ShopTBC", GameInfoTable.GetInstance().shopTBC.Length);
            Finish();
            // Looked up only after Finish, since this popup is made while wiring fills the fields
            // that refer to it.
            UnityEngine.Object.FindObjectOfType<POP_InventoryItemBuy>().gameObject.SetActive(false);
            // The mode 2 ranking waits behind its tab.
            UnityEngine.Object.FindObjectOfType<RankListMng>().listInitRankUnlimitedMode2HighScore.gameObject.SetActive(false);
            Friends(UnityEngine.Object.FindObjectOfType<FriendListMng>());
        }

        // The friends screen: a nickname field, tabs that show one list's panel at a time, and the
        // info popup closed, with no previews of its own (it copies the characters' prefabs).
        static void Friends(FriendListMng mng)
        {
            // Built after Finish, so it is not wired, and its text component is set by hand below.
            var input = new GameObject("InputFieldFriendNickName", typeof(InputField));
            input.transform.SetParent(mng.transform);
            var text = new GameObject("InputFieldFriendNickNameText", typeof(Text));
            text.transform.SetParent(input.transform);
            input.GetComponent<InputField>().textComponent = text.GetComponent<Text>();
            foreach (ListInitBase list in mng.GetComponentsInChildren<ListInitBase>())
            {
                // Make puts every component under a NamePanel parent, so the list's parent is that
                // panel, and toggling it shows or hides the whole list.
                list.transform.parent.gameObject.AddComponent<TabPanel>();
                // Only the friend list's panel stays on, as the opening tab.
                if (!(list is ListInitFriend)) list.transform.parent.gameObject.SetActive(false);
            }
            var popup = mng.GetComponentInChildren<POPUP_FriendInfoView>();
            // A private field reached by reflection; wiring has already filled it with made
            // previews.
            var previews = typeof(POPUP_FriendInfoView).GetField("characterStatus_infoView", BindingFlags.Instance | BindingFlags.NonPublic);
            // Each preview's parent is the panel Make built around it, so destroying the parent
            // removes both.
            foreach (CharacterStatus c in (CharacterStatus[])previews.GetValue(popup)) UnityEngine.Object.Destroy(c.transform.parent.gameObject);
            // Leaves the popup with no previews while the field is no longer null, so a later
            // wiring pass would not refill it.
            previews.SetValue(popup, new CharacterStatus[0]);
            popup.gameObject.SetActive(false);
        }

        static void Round()
        {
            Prefabs();
            Root<AudioManager>();
            Root<NotificationContentWindow>();
            // The rig is not made with Root, so its FollowTarget is added to built by hand to be
            // wired.
            var rig = new GameObject("CameraRig", typeof(FollowTarget));
            var cam = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            cam.transform.SetParent(rig.transform);
            built.Add(rig.GetComponent<FollowTarget>());
            var gm = Root<GameManager>();
            // GameManager, UIGame and TeacherManager each get a PhotonView on their object.
            gm.gameObject.AddComponent<PhotonView>();
            gm.shakeCamera = cam.AddComponent<ShakeCamera>();
            var ui = Root<UIGame>();
            ui.gameObject.AddComponent<PhotonView>();
            var result = Root<GameModeResultWindow>();
            var teacher = Root<TeacherManager>();
            teacher.gameObject.AddComponent<PhotonView>();
            // The teacher's Animator starts in Idle, takes its state length from lookMax and runs
            // a StateMachineTeacher behaviour.
            var look = teacher.gameObject.AddComponent<Animator>();
            look.defaultState = "Idle";
            look.stateLength = teacher.lookMax;
            look.AddBehaviour(ScriptableObject.CreateInstance<StateMachineTeacher>());
            // Four teams are set before Finish, and wiring skips a non-empty array, so these stay.
            // Each has a spawn with a BoxCollider, a desk point and two inactive particle effects
            // named with the team index, such as KillEffect0.
            gm.teams = Enumerable.Range(0, 4).Select(i => new Team { name = "Team" + i, material = new Material(),
                spawn = new GameObject("Spawn" + i, typeof(BoxCollider)).transform, deskSpwn = new GameObject("Desk" + i).transform,
                killEffect = Effect("KillEffect" + i), tchSteamSdtEffect = Effect("SteamEffect" + i) }).ToArray();
            // Renamed before Finish because Scroll looks the object's name up in cells first. This
            // list therefore gets invite cells rather than the ListInitFriend ones.
            Root<ListInitFriend>().gameObject.name = "InviteList";
            Finish();
            // Runs after Finish, when wiring has filled killCounter; each counter text gets an
            // Animator.
            foreach (Text t in ui.killCounter) t.gameObject.AddComponent<Animator>();
            // The result window starts closed.
            result.gameObject.SetActive(false);
        }

        // Parts no game scene holds: a camera that follows the player, the bots' name board, a list of
        // character cells, a notice that hides itself, a long-press button and a direction button.
        static void Stage()
        {
            // The followed player is a bare object named Player.
            Root<dance_mocap_01_follow_player>().Player = new GameObject("Player");
            Root<ADDADAD>().gameObject.AddComponent<Text>();
            // A list of three character cells, which InitOnStart fills at start.
            List("CharacterList", 3);
            var notice = Root<CloseTimeObject>();
            notice.gameObject.AddComponent<Text>().text = "Closes in 3 seconds";
            // The private fCloseTime is set to 3 by reflection, to match the notice text.
            typeof(CloseTimeObject).GetField("fCloseTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(notice, 3f);
            // The long press only logs.
            Root<ButtonLongPress>().onLongPress.AddListener(() => Debug.Log("ButtonLongPress: long press"));
            Root<DirectionButton>();
            Finish();
        }

        /// <summary>
        /// Effects start inactive.
        /// </summary>
        static ParticleSystem Effect(string name)
        {
            var go = new GameObject(name, typeof(ParticleSystem));
            go.SetActive(false);
            return go.GetComponent<ParticleSystem>();
        }

        // The characters' prefabs, made once: what players, bots and previews are copied from.
        static void Prefabs()
        {
            var nm = Root<NetworkManagerCustom>();
            // Three models of each kind. Players get a Rigidbody, a PhotonView, Shoot and Player;
            // bots get a PhotonView and PlayerAIBot; previews get no extra component.
            nm.playerPrefabs = Models("Player", typeof(Rigidbody), typeof(PhotonView), typeof(Shoot), typeof(Player));
            nm.playerAIBot = Models("AIBot", typeof(PhotonView), typeof(PlayerAIBot));
            nm.playerCharStatus = Models("Character");
        }

        static GameObject[] Models(string name, params Type[] types)
        {
            return Enumerable.Range(0, 3).Select(i =>
            {
                // When Resources.Load finds a prefab of that name, such as one registered below
                // during an earlier scene, it is used unchanged.
                var prefab = Resources.Load<GameObject>(name + i);
                if (prefab != null) return prefab;
                prefab = Host.Prefab(name + i);
                if (name == "Player") prefab.tag = name;
                // The Animator goes on before CharacterStatus is wired, so an Animator field of
                // CharacterStatus gets this one from the same object instead of a new child.
                var animator = prefab.AddComponent<Animator>();
                var status = prefab.AddComponent<CharacterStatus>();
                Wire(status);
                // Each listed component is wired right after it is added, so it can reuse
                // components already added to the prefab.
                foreach (Type t in types) Wire(prefab.AddComponent(t));
                // A preview gets its Animator from CharacterStatus.SetData.
                if (types.Length == 0) { UnityEngine.Object.DestroyImmediate(animator); status.animator = null; }
                Host.RegisterResource(prefab.name, prefab);
                return prefab;
            }).ToArray();
        }

        static T Root<T>() where T : Component => (T)Root(typeof(T));

        static Component Root(Type type)
        {
            // Named after its type, which is how Make later recognises it as the shared instance
            // for fields of that type.
            var go = new GameObject(type.Name);
            Component c = go.AddComponent(type);
            built.Add(c);
            return c;
        }

        // Wires every component built in this scene, then lets the engine wake them.
        static void Finish()
        {
            // Indexed rather than foreach because wiring a component can make and append new ones,
            // which this same loop then wires.
            for (int i = 0; i < built.Count; i++) Wire(built[i]);
            built.Clear();
        }

        static void List(string key, int count)
        {
            // Renamed to the key so Scroll picks that key's cell type. A positive count makes the
            // list fill itself on start.
            var scroll = Root<LoopVerticalScrollRect>();
            scroll.gameObject.name = key;
            scroll.totalCount = count;
        }

        static void Wire(object target)
        {
            // Walks from the object's type up through its base types and stops at the engine's own
            // classes, so inherited game fields are wired as well.
            for (Type t = target.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only fields the inspector would show are considered: public ones or ones
                    // marked SerializeField, minus HideInInspector and readonly ones.
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (f.GetCustomAttribute<HideInInspector>() != null || f.IsInitOnly) continue;
                    if (f.Name == "CLR_alpha1") f.SetValue(target, Color.white); // the selected mark (CLR_alpha0 stays clear)
                    object v = f.GetValue(target);
                    // A field that already holds a value, or a non-empty array, is kept. Only null
                    // fields, empty arrays and objects that compare equal to null are filled.
                    if (v is Array a && a.Length > 0 || v != null && !(v is Array) && !(v is UnityEngine.Object o && o == null)) continue;
                    Transform parent = target is Component c ? c.transform : null;
                    // Make returns null for types it cannot build, and the field is left as it is.
                    object made = Make(f.FieldType, f.Name, parent);
                    if (made != null) f.SetValue(target, made);
                }
            // Lists and scroll rects also get their view, content and cell prefab.
            if (target is Component comp && (target is ListInitBase || target is LoopVerticalScrollRect)) Scroll(comp);
        }

        static readonly Type[] assets = { typeof(Sprite), typeof(Material), typeof(AudioClip), typeof(Avatar), typeof(RuntimeAnimatorController) };

        /// <summary>
        /// A component type qualifies when it is concrete, or when it is abstract but from the
        /// game's assembly, where Make can only reuse an existing instance.
        /// </summary>
        static bool Makeable(Type type) => type == typeof(GameObject) || assets.Contains(type)
            || typeof(Component).IsAssignableFrom(type) && (!type.IsAbstract || type.Assembly == typeof(UIMain).Assembly);

        static object Make(Type type, string name, Transform parent)
        {
            if (type.IsArray)
            {
                Type e = type.GetElementType();
                if (!Makeable(e)) return null;
                // Two-dimensional arrays are 3 by 3. Other arrays take their size from sizes by
                // field name, or else 6: IMG_regionCode gets 13 elements, named IMG_regionCode0 to
                // IMG_regionCode12.
                int n = type.GetArrayRank() == 2 ? 3 : sizes.TryGetValue(name, out int size) ? size : 6;
                Array arr = type.GetArrayRank() == 2 ? Array.CreateInstance(e, n, n) : Array.CreateInstance(e, n);
                if (arr.Rank == 2)
                    for (int i = 0; i < n; i++) for (int j = 0; j < n; j++) arr.SetValue(Make(e, name + i + j, parent), i, j);
                else
                    for (int i = 0; i < n; i++) arr.SetValue(Make(e, name + i, parent), i);
                return arr;
            }
            if (!Makeable(type)) return null;
            // Asset fields get a new empty instance.
            if (assets.Contains(type)) return Activator.CreateInstance(type);
            if (type == typeof(GameObject))
            {
                var obj = new GameObject(name);
                obj.transform.SetParent(parent);
                // A GameObject field gets an inactive child of the owner.
                obj.SetActive(false);
                return obj;
            }
            // A component already on the owner is reused. Transform is the exception, since every
            // object has one, so a Transform field gets a new object instead.
            if (!typeof(Transform).IsAssignableFrom(type) && parent.GetComponent(type) != null) return parent.GetComponent(type);
            // Next comes a component Root built for this type, found by its object carrying the
            // type's name; every field of that type shares it.
            Component found = built.FirstOrDefault(b => type.IsInstanceOfType(b) && b.gameObject.name == type.Name);
            if (found != null) return found;
            if (type.IsAbstract) return null;
            // Every made component sits on an object named after the field, inside a NamePanel
            // parent under the owner: a field named list gives listPanel holding list.
            var panel = new GameObject(name + "Panel");
            panel.transform.SetParent(parent);
            var go = new GameObject(name);
            go.transform.SetParent(panel.transform);
            Component c = typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
            if (c is InputField input)
            {
                var ph = new GameObject(name + "Placeholder", typeof(Text));
                ph.transform.SetParent(go.transform);
                input.placeholder = ph.GetComponent<Text>();
            }
            // Game components and scroll rects join built, so the running Finish loop wires them
            // in turn.
            if (type.Assembly == typeof(UIMain).Assembly || c is LoopVerticalScrollRect) built.Add(c);
            return c;
        }

        // A list: its content, a view ten rows high, and a prefab of its cell.
        static void Scroll(Component owner)
        {
            var scroll = owner.GetComponent<LoopVerticalScrollRect>() ?? owner.gameObject.AddComponent<LoopVerticalScrollRect>();
            // A scroll rect that already has a prefab is left alone, so a list reached twice is
            // set up only once.
            if (scroll.prefab != null) return;
            // The object's name is tried first, such as ShopGold or InviteList, then the
            // component's type name.
            string key = cells.ContainsKey(owner.gameObject.name) ? owner.gameObject.name : owner.GetType().Name;
            ((RectTransform)scroll.transform).sizeDelta = new Vector2(400, 1000);
            scroll.content = (RectTransform)new GameObject("Content").transform;
            scroll.content.SetParent(scroll.transform);
            GameObject cell = Host.Prefab(cells[key].Name);
            // Cells 100 high in a view 1000 high show ten rows.
            cell.AddComponent<LayoutElement>().preferredHeight = 100;
            Wire(cell.AddComponent(cells[key]));
            scroll.prefab = cell;
            // Only lists given a positive count fill on start; the others are not filled here.
            if (scroll.totalCount > 0) scroll.gameObject.AddComponent<InitOnStart>();
        }
    }
}
