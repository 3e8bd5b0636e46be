/*
 * Typed accessors over Photon custom properties. Per-player round values are keyed by the string
 * constants, the same values can be reached through a PhotonView's owner, and per-seat int arrays
 * are kept in the room. Every read returns 0 when the player is null or the key is missing, and
 * converts the stored value with Convert, so any numeric type comes back as int or double. Every
 * player write sends a one-key Hashtable through SetCustomProperties, which Photon merges into the
 * player's properties and shares with the room. Writes to a null player do nothing. RoomExtensions
 * returns copies of its arrays, so changes only take effect through AddSize writing the whole
 * array back.
 */
using System;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace PelreLin
{
    /// <summary>
    /// Round values kept in each player's custom properties, so every client reads the same.
    /// </summary>
    public static class PlayerExtensions
    {
        /// <summary>
        /// These string values, not the constant names, are the keys every client looks up. For
        /// example, charIdx is stored under "cIdx".
        /// </summary>
        public const string team = "team";
        public const string score = "score";
        public const string aIdx = "aIdx";
        public const string health = "health";
        public const string bullet = "bullet";
        public const string danceTime = "danceTime";
        public const string charIdx = "cIdx";
        public const string headIdx = "headIdx";
        public const string bodyIdx = "bodyIdx";
        public const string weaponRIdx = "weaponRIdx";
        public const string danceIdx = "danceIdx";
        public const string faceIdx = "faceIdx";

        public static int GetTeam(this PhotonPlayer player) { return GetInt(player, team); }
        public static void SetTeam(this PhotonPlayer player, int value) { Set(player, team, value); }

        // 1부터 저장 (0 = 아직 정하지 않음)
        public static int GetAIdx(this PhotonPlayer player) { return GetInt(player, aIdx); }
        /// <summary>
        /// Stores the value as given. Keeping the 1-based convention is up to the caller.
        /// </summary>
        public static void SetAIdx(this PhotonPlayer player, int value) { Set(player, aIdx, value); }

        public static int GetScore(this PhotonPlayer player) { return GetInt(player, score); }
        public static int GetHealth(this PhotonPlayer player) { return GetInt(player, health); }
        public static int GetCharIdx(this PhotonPlayer player) { return GetInt(player, charIdx); }

        /// <summary>
        /// Resets the round values; team and AIdx are kept.
        /// </summary>
        public static void Clear(this PhotonPlayer player)
        {
            // A single call with four keys. team, aIdx, cIdx and the look indices are not in it,
            // so they keep their values. danceTime is written as 0d so it stays a double for
            // GetDouble.
            player.SetCustomProperties(new Hashtable
            {
                { score, 0 },
                { health, 0 },
                { bullet, 0 },
                { danceTime, 0d }
            });
        }

        internal static int GetInt(PhotonPlayer player, string key)
        {
            // A missing key and a stored 0 read the same, so an unset team reads as team 0.
            if (player == null || player.customProperties.ContainsKey(key) == false)
                return 0;
            // A stored double is rounded to the nearest int, with ties going to the even number. A
            // non-numeric value throws.
            return Convert.ToInt32(player.customProperties[key]);
        }

        internal static double GetDouble(PhotonPlayer player, string key)
        {
            if (player == null || player.customProperties.ContainsKey(key) == false)
                return 0;
            // Used for danceTime, which SetPlayDanceTime stores as a double.
            return Convert.ToDouble(player.customProperties[key]);
        }

        internal static void Set(PhotonPlayer player, string key, object value)
        {
            if (player == null)
                return;
            // Only this key is sent, so the player's other properties are left as they were.
            player.SetCustomProperties(new Hashtable { { key, value } });
        }
    }

    /// <summary>
    /// The same values read and written through a view's owner.
    /// </summary>
    public static class PhotonViewExtensions
    {
        public static string GetName(this PhotonView view)
        {
            // A view with no owner gives an empty name instead of throwing.
            return (view.owner != null) ? view.owner.NickName : string.Empty;
        }

        /// <summary>
        /// A view with no owner reads 0 through GetInt's null check.
        /// </summary>
        public static int GetTeam(this PhotonView view) { return PlayerExtensions.GetInt(view.owner, PlayerExtensions.team); }
        public static int GetAIdx(this PhotonView view) { return PlayerExtensions.GetInt(view.owner, PlayerExtensions.aIdx); }

        // 점수는 반올림한 정수로
        public static void SetScore(this PhotonView view, double value) { PlayerExtensions.Set(view.owner, PlayerExtensions.score, (int)Math.Round(value)); }

        /// <summary>
        /// Read as a double because the value holds seconds with fractions.
        /// </summary>
        public static double GetPlayDanceTime(this PhotonView view) { return PlayerExtensions.GetDouble(view.owner, PlayerExtensions.danceTime); }
        public static void SetPlayDanceTime(this PhotonView view, double value) { PlayerExtensions.Set(view.owner, PlayerExtensions.danceTime, value); }

        public static int GetHealth(this PhotonView view) { return PlayerExtensions.GetInt(view.owner, PlayerExtensions.health); }
        /// <summary>
        /// Health and bullet are written through the owner. Clear resets both to 0.
        /// </summary>
        public static void SetHealth(this PhotonView view, int value) { PlayerExtensions.Set(view.owner, PlayerExtensions.health, value); }
        public static void SetBullet(this PhotonView view, int value) { PlayerExtensions.Set(view.owner, PlayerExtensions.bullet, value); }

        /// <summary>
        /// Look indices, one key each. Clear does not reset them, so they last between rounds.
        /// </summary>
        public static int GetCharIdx(this PhotonView view) { return PlayerExtensions.GetInt(view.owner, PlayerExtensions.charIdx); }
        public static void SetCharIdx(this PhotonView view, int value) { PlayerExtensions.Set(view.owner, PlayerExtensions.charIdx, value); }
        public static int GetAccessorieHeadIdx(this PhotonView view) { return PlayerExtensions.GetInt(view.owner, PlayerExtensions.headIdx); }
        public static void SetAccessorieHeadIdx(this PhotonView view, int value) { PlayerExtensions.Set(view.owner, PlayerExtensions.headIdx, value); }
        public static int GetAccessorieBodyIdx(this PhotonView view) { return PlayerExtensions.GetInt(view.owner, PlayerExtensions.bodyIdx); }
        public static void SetAccessorieBodyIdx(this PhotonView view, int value) { PlayerExtensions.Set(view.owner, PlayerExtensions.bodyIdx, value); }
        public static int GetAccessorieWeaponRIdx(this PhotonView view) { return PlayerExtensions.GetInt(view.owner, PlayerExtensions.weaponRIdx); }
        public static void SetAccessorieWeaponRIdx(this PhotonView view, int value) { PlayerExtensions.Set(view.owner, PlayerExtensions.weaponRIdx, value); }
        public static int GetDanceIdx(this PhotonView view) { return PlayerExtensions.GetInt(view.owner, PlayerExtensions.danceIdx); }
        public static void SetDanceIdx(this PhotonView view, int value) { PlayerExtensions.Set(view.owner, PlayerExtensions.danceIdx, value); }
        public static int GetFaceIdx(this PhotonView view) { return PlayerExtensions.GetInt(view.owner, PlayerExtensions.faceIdx); }
        public static void SetFaceIdx(this PhotonView view, int value) { PlayerExtensions.Set(view.owner, PlayerExtensions.faceIdx, value); }
    }

    /// <summary>
    /// Per-team counters in the room's custom properties: one entry per seat (MaxPlayers).
    /// </summary>
    public static class RoomExtensions
    {
        /// <summary>
        /// These keys live in room properties, separate from the player "score" key despite the
        /// same string.
        /// </summary>
        public const string size = "size";
        public const string score = "score";

        /// <summary>
        /// Both return a copy of length MaxPlayers, so changing the result does not change the
        /// room.
        /// </summary>
        public static int[] GetSize(this Room room) { return GetArray(room, size); }
        public static int[] GetScore(this Room room) { return GetArray(room, score); }

        /// <summary>
        /// Read-modify-write of the whole array. For example, sizes [1,0,0,0] with AddSize(1, 1)
        /// writes [1,1,0,0].
        /// </summary>
        public static void AddSize(this Room room, int teamIndex, int value)
        {
            int[] sizes = room.GetSize();
            // An index outside the seats is ignored and nothing is sent.
            if (teamIndex < 0 || teamIndex >= sizes.Length)
                return;

            sizes[teamIndex] += value;
            room.SetCustomProperties(new Hashtable { { size, sizes } });
        }

        // 저장된 배열의 복사본 (없으면 0)
        private static int[] GetArray(Room room, string key)
        {
            // The result always has MaxPlayers entries. For example, with MaxPlayers 4 and stored
            // [2,1], the result is [2,1,0,0]. A longer stored array is cut off.
            int[] result = new int[room.MaxPlayers];
            if (room.customProperties.ContainsKey(key))
            {
                // The stored value must be an int[], otherwise the cast throws.
                int[] stored = (int[])room.customProperties[key];
                Array.Copy(stored, result, Math.Min(stored.Length, result.Length));
            }
            return result;
        }
    }
}
