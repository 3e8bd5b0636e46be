// Stand-in for Photon PUN classic's PhotonNetwork: one client; its server is PhotonServer in the same process.
// Operations answer on a later frame through callbacks sent by name to every MonoBehaviour, as PUN does.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonNetwork
{
    public const int MAX_VIEW_IDS = 1000;

    private static readonly Queue<Action> queue = new Queue<Action>();
    private static readonly List<GameObject> instantiated = new List<GameObject>();
    private static readonly Dictionary<(Type, string, int, bool), MethodInfo> methods = new Dictionary<(Type, string, int, bool), MethodInfo>();
    private static PhotonHandler handler;
    private static ClientState state;
    private static CloudRegionCode region;
    private static int masterId;

    public static ServerSettings PhotonServerSettings;
    public static bool autoJoinLobby;
    /// <summary>
    /// sendRate and sendRateOnSerialize are only stored and nothing here reads them, unlike PUN,
    /// where they set how often updates go out.
    /// </summary>
    public static int sendRate;
    public static int sendRateOnSerialize;
    public static List<FriendInfo> Friends;

    static PhotonNetwork()
    {
        ResetClient();
        Host.OnReset += ResetClient;
    }

    internal static void ResetClient()
    {
        queue.Clear();
        instantiated.Clear();
        handler = null;
        state = ClientState.PeerCreated;
        region = CloudRegionCode.none;
        masterId = 0;
        connected = false;
        insideLobby = false;
        room = null;
        player = new PhotonPlayer(true, -1, "");
        PhotonServerSettings = new ServerSettings();
        autoJoinLobby = true;
        sendRate = 20;
        sendRateOnSerialize = 10;
        Friends = null;
    }

    public static ClientState connectionStateDetailed => state;
    public static bool connected { get; private set; }
    public static bool connectedAndReady =>
        connected && (state == ClientState.ConnectedToMaster || state == ClientState.JoinedLobby || state == ClientState.Joined);
    public static bool insideLobby { get; private set; }
    public static Room room { get; private set; }
    public static bool inRoom => room != null;
    public static PhotonPlayer player { get; private set; }
    public static PhotonPlayer masterClient => room == null ? null : PhotonPlayer.Find(masterId);
    public static bool isMasterClient => room != null && masterId == player.ID;
    public static PhotonPlayer[] playerList => room == null ? new[] { player } : room.players.ToArray();
    public static string playerName { get => player.NickName; set => player.NickName = value; }
    /// <summary>
    /// Local Unity time in seconds, unlike PUN, where time is the server clock shared by every
    /// client in the room.
    /// </summary>
    public static double time => Time.time;
    public static CloudRegionCode CloudRegion => connected ? region : CloudRegionCode.none;

    /// <summary>
    /// Reads a fixed table entry for the region instead of measuring a round trip as PUN does.
    /// </summary>
    public static int GetPing() => connected ? PhotonPingManager.regionPing[(int)region] : 0;

    // ---- connection ----

    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion) => Connect(region);

    /// <summary>
    /// gameVersion is ignored here and in ConnectToRegion, so clients of any version share one set
    /// of rooms, unlike PUN, which keeps versions apart.
    /// </summary>
    public static bool ConnectToBestCloudServer(string gameVersion) => Connect(CloudRegionCode.none);

    private static bool Connect(CloudRegionCode code)
    {
        if (connected || state == ClientState.ConnectingToMasterserver || state == ClientState.Disconnecting)
        {
            Debug.LogWarning("Connect failed. Can only connect while disconnected. Current state: " + state);
            return false;
        }
        // The best region comes from PhotonPingManager's fixed table and not from pinging servers.
        if (code == CloudRegionCode.none) code = PhotonPingManager.BestRegion();
        state = ClientState.ConnectingToMasterserver;
        Later(() =>
        {
            if (state != ClientState.ConnectingToMasterserver) return;
            connected = true;
            region = code;
            ToMaster();
        });
        return true;
    }

    private static void ToMaster()
    {
        state = ClientState.ConnectedToMaster;
        if (autoJoinLobby) EnterLobby();
        else Send("OnConnectedToMaster");
    }

    private static void EnterLobby()
    {
        insideLobby = true;
        state = ClientState.JoinedLobby;
        Send("OnJoinedLobby");
        Send("OnReceivedRoomListUpdate");
    }

    public static void Disconnect()
    {
        if (!connected && state != ClientState.ConnectingToMasterserver) return;
        state = ClientState.Disconnecting;
        Later(() => { if (state == ClientState.Disconnecting) Dropped(); });
    }

    private static void Dropped()
    {
        LeaveServerRoom();
        connected = false;
        insideLobby = false;
        state = ClientState.Disconnected;
        Send("OnDisconnectedFromPhoton");
    }

    public static bool JoinLobby() => JoinLobby(TypedLobby.Default);

    /// <summary>
    /// The lobby argument is ignored: every room sits in one list, unlike PUN, where typed lobbies
    /// list rooms separately.
    /// </summary>
    public static bool JoinLobby(TypedLobby typedLobby)
    {
        if (!connected || inRoom) return false;
        Later(() => { if (connected && !inRoom && (state == ClientState.ConnectedToMaster || state == ClientState.JoinedLobby)) EnterLobby(); });
        return true;
    }

    // ---- rooms ----

    public static RoomInfo[] GetRoomList() => connected ? PhotonServer.VisibleRooms() : new RoomInfo[0];

    /// <summary>
    /// typedLobby is ignored, so the room goes into the single shared list whatever lobby is named.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) =>
        Operation("CreateRoom", () =>
        {
            if (roomName != null && PhotonServer.Find(roomName) != null)
                Fail("OnPhotonCreateRoomFailed", 32766, "A game with the specified id already exist.");
            else Enter(PhotonServer.Create(roomName ?? Guid.NewGuid().ToString(), roomOptions));
        });

    public static bool JoinRoom(string roomName) =>
        Operation("JoinRoom", () =>
        {
            var r = PhotonServer.Find(roomName);
            if (!JoinError(r, "OnPhotonJoinRoomFailed")) Enter(r);
        });

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, int expectedMaxPlayers) =>
        Operation("JoinRandomRoom", () =>
        {
            var r = PhotonServer.FindRandom(expectedCustomRoomProperties, expectedMaxPlayers);
            if (r == null) Fail("OnPhotonRandomJoinFailed", 32760, "No match found");
            else Enter(r);
        });

    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (!isMasterClient || masterClientPlayer == null || !room.players.Contains(masterClientPlayer)) return false;
        Later(() => SwitchMaster(masterClientPlayer));
        return true;
    }

    internal static void SwitchMaster(PhotonPlayer p)
    {
        if (room == null || !room.players.Contains(p)) return;
        masterId = p.ID;
        Send("OnMasterClientSwitched", p);
    }

    private static bool Operation(string name, Action answer)
    {
        if (!connectedAndReady || inRoom)
        {
            Debug.LogError(name + " failed: not on the master server or not ready. Wait for OnJoinedLobby or OnConnectedToMaster.");
            return false;
        }
        state = ClientState.Joining;
        Later(() => { if (state == ClientState.Joining) answer(); });
        return true;
    }

    private static bool JoinError(Room r, string callback)
    {
        if (r == null) Fail(callback, 32758, "Game does not exist");
        else if (!r.IsOpen) Fail(callback, 32764, "Game closed");
        else if (r.MaxPlayers > 0 && r.PlayerCount >= r.MaxPlayers) Fail(callback, 32765, "Game full");
        else return false;
        return true;
    }

    private static void Fail(string callback, short code, string message)
    {
        state = insideLobby ? ClientState.JoinedLobby : ClientState.ConnectedToMaster;
        Send(callback, (object)new object[] { code, message });
    }

    private static void Enter(Room r)
    {
        insideLobby = false;
        r.AddPlayer(player);
        room = r;
        // Makes this client master in every room it enters, even one other players already hold,
        // whereas in PUN the master is the active player with the lowest actor number.
        masterId = player.ID;
        state = ClientState.Joined;
        Send("OnJoinedRoom");
    }

    private static void LeaveServerRoom()
    {
        if (room != null)
        {
            room.players.Remove(player);
            if (room.PlayerCount == 0) PhotonServer.Remove(room);
            room = null;
        }
        player.ID = -1;
        masterId = 0;
        foreach (var go in instantiated)
            if (go != null) UnityEngine.Object.Destroy(go);
        instantiated.Clear();
    }

    // ---- friends ----

    public static bool FindFriends(string[] friendsToFind)
    {
        if (!connected || friendsToFind == null) return false;
        var names = (string[])friendsToFind.Clone();
        Later(() =>
        {
            if (!connected) return;
            Friends = new List<FriendInfo>();
            foreach (var n in names) Friends.Add(PhotonServer.FriendStatus(n));
            Send("OnUpdatedFriendList");
        });
        return true;
    }

    // ---- networked objects ----

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group) =>
        Spawn(prefabName, position, rotation, null, player.ID);

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        if (!isMasterClient)
        {
            Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the MasterClient in this room.");
            return null;
        }
        return Spawn(prefabName, position, rotation, data, 0);
    }

    private static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, object[] data, int owner)
    {
        if (!inRoom)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + state);
            return null;
        }
        var prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
            return null;
        }
        var used = new HashSet<int>();
        foreach (var v in UnityEngine.Object.FindObjectsOfType<PhotonView>()) used.Add(v.viewID);
        var views = prefab.GetComponentsInChildren<PhotonView>(true);
        var saved = new (int, int, object[])[views.Length];
        int next = owner * MAX_VIEW_IDS;
        for (int i = 0; i < views.Length; i++)
        {
            do next++; while (used.Contains(next));
            var v = views[i];
            saved[i] = (v.viewID, v.ownerId, v.instantiationData);
            (v.viewID, v.ownerId, v.instantiationData) = (next, owner, data);
        }
        // Set on the prefab while it is copied, so that the copy's Awake already sees them, as with PUN.
        GameObject go;
        try { go = UnityEngine.Object.Instantiate(prefab, position, rotation); }
        finally
        {
            for (int i = 0; i < views.Length; i++)
                (views[i].viewID, views[i].ownerId, views[i].instantiationData) = saved[i];
        }
        instantiated.Add(go);
        return go;
    }

    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null) return;
        var pv = targetGo.GetComponent<PhotonView>();
        if (pv != null && !pv.isMine && !isMasterClient)
        {
            Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient: " + pv);
            return;
        }
        instantiated.Remove(targetGo);
        UnityEngine.Object.Destroy(targetGo);
    }

    // ---- message queue and callbacks ----

    internal static void Later(Action action)
    {
        queue.Enqueue(action);
        if (handler == null)
        {
            var go = new GameObject("PhotonMono");
            handler = go.AddComponent<PhotonHandler>();
            UnityEngine.Object.DontDestroyOnLoad(go);
        }
    }

    internal static void Post(string method, params object[] args) => Later(() => Send(method, args));

    internal static void Pump()
    {
        for (int n = queue.Count; n > 0 && queue.Count > 0; n--)
            queue.Dequeue()();
    }

    internal static void Send(string method, params object[] args)
    {
        foreach (var mb in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
        {
            if (mb == null) continue;
            var m = FindMethod(mb.GetType(), method, args.Length, false);
            if (m == null) continue;
            // Each receiver on its own, as with SendMessage: an exception is logged and the others still hear it.
            try { m.Invoke(mb, args); }
            catch (TargetInvocationException e)
            {
                Host.Errors.Add(e.InnerException);
                Debug.LogException(e.InnerException);
            }
        }
    }

    internal static MethodInfo FindMethod(Type type, string name, int argc, bool rpc)
    {
        var key = (type, name, argc, rpc);
        MethodInfo found;
        if (methods.TryGetValue(key, out found)) return found;
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var t = type; found == null && t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            foreach (var m in t.GetMethods(flags))
            {
                if (m.Name != name || (rpc && !Attribute.IsDefined(m, typeof(PunRPC), true))) continue;
                var ps = m.GetParameters();
                if (ps.Length == argc
                    || (rpc && ps.Length == argc + 1 && ps[argc].ParameterType == typeof(PhotonMessageInfo)))
                {
                    found = m;
                    break;
                }
            }
        methods[key] = found;
        return found;
    }

    internal static void Call(MethodInfo m, object target, object[] args)
    {
        try { m.Invoke(target, args); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
    }
}

// Runs PhotonNetwork's message queue once a frame, like PUN's hidden PhotonMono object.
internal class PhotonHandler : MonoBehaviour
{
    private void Update() => PhotonNetwork.Pump();
}
