// Stand-in for Photon PUN classic: its enums, attribute and plain classes (rooms, players, friends, settings).
using System;
using System.Collections.Generic;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public enum CloudRegionCode { eu = 0, us = 1, asia = 2, jp = 3, none = 4, au = 5, usw = 6, sa = 7, cae = 8, kr = 9, @in = 10, ru = 11, rue = 12 }

public enum ClientState
{
    Uninitialized, PeerCreated, JoinedLobby, Joining, Joined, Leaving, ConnectingToMasterserver,
    Disconnecting, Disconnected, ConnectedToMaster
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
    public string Name = "";
}

public class RoomOptions
{
    public int MaxPlayers;
    public bool IsOpen = true;
    public bool IsVisible = true;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
}

public class RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal int nextActor = 1;
    protected string nameField;
    protected int maxPlayersField;
    protected bool openField = true, visibleField = true;

    public string Name => nameField;
    public string name => nameField;
    public int PlayerCount => players.Count;
    public int MaxPlayers => maxPlayersField;
    public bool IsOpen => openField;
    public bool IsVisible => visibleField;
    public Hashtable CustomProperties { get; } = new Hashtable();
    public Hashtable customProperties => CustomProperties;

    internal PhotonPlayer AddPlayer(PhotonPlayer p)
    {
        p.ID = nextActor++;
        players.Add(p);
        return p;
    }

    public override string ToString()
    {
        return string.Format("Room: '{0}' {1},{2} {3}/{4} players.", nameField, visibleField ? "visible" : "hidden",
            openField ? "open" : "closed", PlayerCount, maxPlayersField);
    }
}

public class Room : RoomInfo
{
    internal Room(string roomName, RoomOptions options)
    {
        options = options ?? new RoomOptions();
        nameField = roomName;
        maxPlayersField = options.MaxPlayers;
        openField = options.IsOpen;
        visibleField = options.IsVisible;
        CustomProperties.MergeChecked(options.CustomRoomProperties, null);
    }

    public new bool IsOpen { get => openField; set => openField = value; }
    public new bool IsVisible { get => visibleField; set => visibleField = value; }

    /// <summary>
    /// Merges locally and raises no OnPhotonCustomRoomPropertiesChanged callback, unlike PUN, which
    /// calls it after room properties change.
    /// </summary>
    public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
        => CustomProperties.MergeChecked(propertiesToSet, expectedValues);
}

public class PhotonPlayer
{
    private string nickName = "";

    internal PhotonPlayer(bool isLocal, int id, string nickName)
    {
        IsLocal = isLocal;
        ID = id;
        NickName = nickName;
    }

    public int ID { get; internal set; }
    public bool IsLocal { get; private set; }
    public string NickName { get => nickName; set => nickName = value ?? ""; }
    public string name { get => NickName; set => NickName = value; }
    /// <summary>
    /// Gives the nickname, whereas in PUN UserId is a separate id from authentication that need not
    /// match the nickname.
    /// </summary>
    public string UserId => nickName;
    public Hashtable CustomProperties { get; } = new Hashtable();
    public Hashtable customProperties => CustomProperties;

    public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (!CustomProperties.MergeChecked(propertiesToSet, expectedValues)) return false;
        if (propertiesToSet != null && PhotonNetwork.inRoom)
            PhotonNetwork.Post("OnPhotonPlayerPropertiesChanged", (object)new object[] { this, propertiesToSet.Clone() });
        return true;
    }

    public static PhotonPlayer Find(int id)
    {
        foreach (var p in PhotonNetwork.playerList)
            if (p.ID == id) return p;
        return null;
    }

    public PhotonPlayer Get(int id) => Find(id);

    public PhotonPlayer GetNext()
    {
        PhotonPlayer next = null, first = null;
        foreach (var p in PhotonNetwork.playerList)
        {
            if (p.ID > ID && (next == null || p.ID < next.ID)) next = p;
            if (first == null || p.ID < first.ID) first = p;
        }
        return next ?? first;
    }

    public override string ToString() { return string.Format("#{0:00} '{1}'", ID, NickName); }
}

public class FriendInfo
{
    public string UserId { get; internal set; }
    public bool IsOnline { get; internal set; }
    public string Room { get; internal set; }
    public bool IsInRoom => IsOnline && !string.IsNullOrEmpty(Room);

    public override string ToString()
    {
        return string.Format("{0}\t is: {1}", UserId, !IsOnline ? "offline" : IsInRoom ? "playing" : "on master");
    }
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer player, PhotonView view)
    {
        sender = player;
        photonView = view;
    }
}

public class PhotonStream
{
    public PhotonStream(bool write) => isWriting = write;

    public bool isWriting { get; private set; }
}

public class ServerSettings
{
    public enum HostingOption { NotSet, PhotonCloud, SelfHosted, OfflineMode, BestRegion }

    public HostingOption HostType = HostingOption.BestRegion;
    public CloudRegionCode PreferredRegion = CloudRegionCode.kr;
}

public class PhotonPingManager
{
    // Round trip in ms per CloudRegionCode (index 4, none, is not a region).
    public static List<int> regionPing = new List<int> { 250, 180, 60, 40, 0, 140, 160, 290, 200, 30, 110, 270, 260 };

    /// <summary>
    /// Picks from the fixed regionPing table, falling back to kr, rather than pinging servers as
    /// PUN's PhotonPingManager does.
    /// </summary>
    internal static CloudRegionCode BestRegion()
    {
        int best = (int)CloudRegionCode.kr;
        for (int i = 0; i < regionPing.Count; i++)
            if (i != (int)CloudRegionCode.none && regionPing[i] < regionPing[best]) best = i;
        return (CloudRegionCode)best;
    }
}
