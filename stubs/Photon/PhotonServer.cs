// Stand-in for the Photon cloud behind PhotonNetwork: the rooms and friends of other devices, kept in this process.
// Host-only (example, tests): AddRoom, SetFriendOnline, PlayerJoins, PlayerLeaves.
// Settings read on first use: PELRELIN_PHOTON_ROOMS ("name:players/max[:key=value,...];...") and
// PELRELIN_PHOTON_FRIENDS ("Bob@RoomA;Carol": online in a room, online in none).
using System;
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonServer
{
    private static readonly List<Room> rooms = new List<Room>();
    private static readonly Dictionary<string, string> friends = new Dictionary<string, string>();
    private static bool loaded;

    static PhotonServer() { Host.OnReset += Clear; }

    private static void Clear()
    {
        rooms.Clear();
        friends.Clear();
        loaded = false;
    }

    // A room that another device holds, with playerCount players of its own.
    public static Room AddRoom(string name, int playerCount, int maxPlayers, Hashtable props, bool open = true, bool visible = true)
    {
        Load();
        var r = Put(name, playerCount, maxPlayers, props, open, visible);
        if (PhotonNetwork.insideLobby) PhotonNetwork.Post("OnReceivedRoomListUpdate");
        return r;
    }

    private static Room Put(string name, int playerCount, int maxPlayers, Hashtable props, bool open, bool visible)
    {
        rooms.RemoveAll(x => x.Name == name);
        var r = new Room(name, new RoomOptions { MaxPlayers = maxPlayers, IsOpen = open, IsVisible = visible, CustomRoomProperties = props });
        for (int i = 0; i < playerCount; i++) r.AddPlayer(new PhotonPlayer(false, 0, "Guest" + r.nextActor));
        rooms.Add(r);
        return r;
    }

    // roomName null: online in no room.
    public static void SetFriendOnline(string nickname, string roomName)
    {
        Load();
        friends[nickname] = roomName;
    }

    // A player of another device enters the room this client is in; null when not in a room.
    public static PhotonPlayer PlayerJoins(string nickname)
    {
        var r = PhotonNetwork.room;
        if (r == null) return null;
        var p = r.AddPlayer(new PhotonPlayer(false, 0, nickname));
        PhotonNetwork.Post("OnPhotonPlayerConnected", p);
        return p;
    }

    // That player leaves the room this client is in.
    public static void PlayerLeaves(PhotonPlayer p)
    {
        // Only removes the player and posts the disconnect callback: if that player was master,
        // masterId stays unchanged and no OnMasterClientSwitched follows, unlike Photon, which
        // picks a new master client.
        PhotonNetwork.room.players.Remove(p);
        PhotonNetwork.Post("OnPhotonPlayerDisconnected", p);
    }

    internal static Room Find(string name)
    {
        Load();
        return rooms.Find(r => r.Name == name);
    }

    internal static Room Create(string name, RoomOptions options)
    {
        var r = new Room(name, options);
        rooms.Add(r);
        return r;
    }

    internal static void Remove(Room r) { rooms.Remove(r); }

    internal static RoomInfo[] VisibleRooms()
    {
        Load();
        return rooms.FindAll(r => r.IsVisible).ToArray();
    }

    internal static Room FindRandom(Hashtable expected, int maxPlayers)
    {
        Load();
        foreach (var r in rooms)
        {
            if (!r.IsOpen || !r.IsVisible || (r.MaxPlayers > 0 && r.PlayerCount >= r.MaxPlayers)) continue;
            if (maxPlayers > 0 && r.MaxPlayers != maxPlayers) continue;
            bool match = true;
            if (expected != null)
                foreach (var kv in expected)
                    if (!Equals(r.CustomProperties[kv.Key], kv.Value)) match = false;
            if (match) return r;
        }
        return null;
    }

    internal static FriendInfo FriendStatus(string nickname)
    {
        Load();
        string roomName = null;
        bool online = nickname != null && friends.TryGetValue(nickname, out roomName);
        return new FriendInfo { UserId = nickname, IsOnline = online, Room = roomName ?? "" };
    }

    private static void Load()
    {
        if (loaded) return;
        loaded = true;
        var roomsSetting = Environment.GetEnvironmentVariable("PELRELIN_PHOTON_ROOMS");
        if (!string.IsNullOrEmpty(roomsSetting))
            foreach (var entry in roomsSetting.Split(';'))
            {
                var parts = entry.Trim().Split(':');
                var counts = parts.Length > 1 ? parts[1].Split('/') : new string[0];
                int players, max;
                if (counts.Length != 2 || !int.TryParse(counts[0], out players) || !int.TryParse(counts[1], out max))
                {
                    Debug.LogWarning("PELRELIN_PHOTON_ROOMS: ignored entry '" + entry + "'");
                    continue;
                }
                var props = new Hashtable();
                if (parts.Length > 2)
                    foreach (var pair in parts[2].Split(','))
                    {
                        var kv = pair.Split('=');
                        int n;
                        if (kv.Length == 2) props[kv[0]] = int.TryParse(kv[1], out n) ? (object)n : kv[1];
                    }
                Put(parts[0], players, max, props, true, true);
            }
        var friendsSetting = Environment.GetEnvironmentVariable("PELRELIN_PHOTON_FRIENDS");
        if (!string.IsNullOrEmpty(friendsSetting))
            foreach (var entry in friendsSetting.Split(';'))
            {
                var f = entry.Trim().Split('@');
                if (f[0].Length > 0) friends[f[0]] = f.Length > 1 && f[1].Length > 0 ? f[1] : null;
            }
    }
}
