/*
 * Keeps the player's server data in three name-keyed stores, filled by the Add methods: game
 * tables, social lists and ranks. Reads go through Get, which re-parses the stored JSON so each
 * caller gets its own copy, or through GetList, which turns a missing entry into an empty array.
 * Game table rows are matched by FindRow on a column's "S" string, with table and column names
 * taken from GameInfoTable. The Param builders turn those definitions into rows to insert or gaps
 * to fill. The invite reader is the only read that changes stored data.
 */
using System.Collections.Generic;
using BackEnd;
using UnityEngine;

namespace PelreLin
{
    /// <summary>
    /// 서버에서 받아온 유저 데이터(게임 테이블, 친구, 랭킹)를 보관하고 읽는다.
    /// 읽을 때는 사본을 주므로 받은 쪽에서 Clear 해도 보관 데이터는 그대로다.
    /// </summary>
    public class GameInfoDataBase
    {
        /// <summary>
        /// Created on the first GetInstance call and kept for the rest of the run.
        /// </summary>
        private static GameInfoDataBase instance;

        public static GameInfoDataBase GetInstance()
        {
            if (instance == null)
                instance = new GameInfoDataBase();
            return instance;
        }

        /// <summary>
        /// Local chart name read by GetChart_ItemBuyPric.
        /// </summary>
        const string chartItemPrice = "itemPrice";
        /// <summary>
        /// Prefix that marks a received message's content as a room invite.
        /// </summary>
        const string inviteKey = "$invite$";

        /// <summary>
        /// Each value is replaced whole by the matching Add method, so a later Add under the same
        /// key overwrites the earlier one.
        /// </summary>
        Dictionary<string, JSONObject> gameData = new Dictionary<string, JSONObject>();
        Dictionary<string, JSONObject> socialData = new Dictionary<string, JSONObject>();
        Dictionary<string, JSONObject> rankData = new Dictionary<string, JSONObject>();

        public void AddGameData(string table_name, JSONObject jsonData)
        {
            gameData[table_name] = jsonData;
        }

        public void AddSocialData(string key, JSONObject jsonData)
        {
            socialData[key] = jsonData;
        }

        public void AddRankData(string key, JSONObject jsonData)
        {
            rankData[key] = jsonData;
        }

        /// <summary>
        /// Copies by serialising and re-parsing, so callers may edit or Clear the result without
        /// touching the store; a missing key and a stored null both give null.
        /// </summary>
        JSONObject Get(Dictionary<string, JSONObject> dic, string key)
        {
            JSONObject obj;
            if (!dic.TryGetValue(key, out obj) || obj == null)
                return null;
            return JSONObject.Create(obj.ToString());
        }

        /// <summary>
        /// For list-shaped entries a missing entry becomes a fresh empty array, so callers can loop
        /// on Count without a null check.
        /// </summary>
        JSONObject GetList(Dictionary<string, JSONObject> dic, string key)
        {
            JSONObject obj = Get(dic, key);
            return obj ?? JSONObject.Create("[]");
        }

        #region 랭킹
        // 받아오기 전에는 null
        public JSONObject GetRanksList()
        {
            // Null until the rank list has been added.
            return Get(rankData, "RankList");
        }

        public JSONObject GetRankColumn(string rank_column)
        {
            return Get(rankData, rank_column);
        }
        #endregion

        #region 게임 테이블
        public JSONObject GetData_data()
        {
            // Copy of the whole data table entry, or null if it has not been loaded yet.
            return Get(gameData, "data");
        }

        /// <summary>
        /// 캐릭터 첫 줄
        /// </summary>
        public JSONObject GetData_UseCharacter()
        {
            // Only row 0 counts as the character in use; an empty or missing table gives null.
            JSONObject rows = GetList(gameData, GameInfoTable.GetInstance().GetTable_Character().table_key);
            if (rows.Count == 0)
                return null;

            return rows[0];
        }

        /// <summary>
        /// Values are compared as the string under the "S" field, so numbers must be passed as
        /// decimal text; rows without the column are skipped and the first match wins.
        /// </summary>
        JSONObject FindRow(JSONObject rows, string key, string value)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i].HasField(key) && rows[i][key]["S"].str == value)
                    return rows[i];
            }
            return null;
        }

        // 가지고 있지 않으면 null
        JSONObject GetItem(string table_key, string idx_property_key, int idx)
        {
            // The index is turned into text first, so idx 3 looks for the row whose column holds
            // "3".
            return FindRow(GetList(gameData, table_key), idx_property_key, idx.ToString());
        }

        public JSONObject GetData_Dance(int idx)
        {
            Dance t = GameInfoTable.GetInstance().GetTable_Dance();
            // Returns a copy of the owned dance row, or null when that dance is not owned.
            return GetItem(t.table_key, t.idx_property_key, idx);
        }

        public JSONObject GetData_Face(int idx)
        {
            Face t = GameInfoTable.GetInstance().GetTable_Face();
            return GetItem(t.table_key, t.idx_property_key, idx);
        }

        public JSONObject GetData_AccessorieHead(int idx)
        {
            AccessorieHead t = GameInfoTable.GetInstance().GetTable_AccessorieHead();
            return GetItem(t.table_key, t.idx_property_key, idx);
        }

        public JSONObject GetData_AccessorieBody(int idx)
        {
            AccessorieBody t = GameInfoTable.GetInstance().GetTable_AccessorieBody();
            return GetItem(t.table_key, t.idx_property_key, idx);
        }

        public JSONObject GetData_AccessorieWeaponR(int idx)
        {
            AccessorieWeaponR t = GameInfoTable.GetInstance().GetTable_AccessorieWeaponR();
            return GetItem(t.table_key, t.idx_property_key, idx);
        }

        /// <summary>
        /// 테이블 limit 까지 {번호, "true"/"false"(소지)} 목록, 가진 것 먼저
        /// </summary>
        List<string[]> SortHave(string table_key, string idx_property_key, int limit)
        {
            // Each of the limit indexes is looked up once, so an index at or above limit never
            // appears even if a row holds it.
            JSONObject rows = GetList(gameData, table_key);
            List<string[]> have = new List<string[]>();
            List<string[]> notHave = new List<string[]>();
            // With limit 5 and rows for 1 and 3 the result is [1,true], [3,true], [0,false],
            // [2,false], [4,false]; each group keeps ascending order.
            for (int i = 0; i < limit; i++)
            {
                if (FindRow(rows, idx_property_key, i.ToString()) != null)
                    have.Add(new string[] { i.ToString(), "true" });
                else
                    notHave.Add(new string[] { i.ToString(), "false" });
            }
            // Not-owned entries go after the owned ones, so the list has exactly limit entries.
            have.AddRange(notHave);
            return have;
        }

        public List<string[]> GetSortHave_Dance()
        {
            Dance t = GameInfoTable.GetInstance().GetTable_Dance();
            return SortHave(t.table_key, t.idx_property_key, t.limit);
        }

        public List<string[]> GetSortHave_Face()
        {
            Face t = GameInfoTable.GetInstance().GetTable_Face();
            return SortHave(t.table_key, t.idx_property_key, t.limit);
        }

        public bool GetMyCharacterCheck(int c_idx)
        {
            Character t = GameInfoTable.GetInstance().GetTable_Character();
            // Key 0 of the character table is the character number column, so this asks whether
            // any character row holds c_idx.
            return FindRow(GetList(gameData, t.table_key), t.key[0], c_idx.ToString()) != null;
        }

        /// <summary>
        /// 새 캐릭터 한 줄: 캐릭터 번호 외 파츠는 0
        /// </summary>
        public Param NewCharacterInsertInfo(int c_idx)
        {
            string[] key = GameInfoTable.GetInstance().GetTable_Character().key;
            Param param = new Param();
            param.Add(key[0], c_idx.ToString());
            // Key 0 gets the character number and every later key starts at "0"; for c_idx 4 the
            // six columns are 4, 0, 0, 0, 0, 0.
            for (int i = 1; i < key.Length; i++)
                param.Add(key[i], "0");
            return param;
        }

        /// <summary>
        /// 캐릭터 줄에 없는 컬럼(차트에 새로 생긴 키)만 0으로 채운다
        /// </summary>
        public Param ParamUpdate_Character(JSONObject row)
        {
            Param param = new Param();
            // Columns the row already has are left out, so an up-to-date row yields an empty
            // Param.
            foreach (string key in GameInfoTable.GetInstance().GetTable_Character().key)
            {
                if (!row.HasField(key))
                    param.Add(key, "0");
            }
            return param;
        }

        public Param GetParamInsertData()
        {
            Param param = new Param();
            // Every data column with its first value, in the order of the data array.
            foreach (Data d in GameInfoTable.GetInstance().GetTable_Data())
                param.Add(d.key, d.value);
            return param;
        }

        /// <summary>
        /// data 줄에 없는 컬럼만 처음 값으로 채운다
        /// </summary>
        public Param GetParamNewUpdateData(JSONObject row)
        {
            Param param = new Param();
            foreach (Data d in GameInfoTable.GetInstance().GetTable_Data())
            {
                // Existing values are never overwritten; only columns the row lacks are added.
                if (!row.HasField(d.key))
                    param.Add(d.key, d.value);
            }
            return param;
        }
        #endregion

        #region 공개 정보 (userFreedomInfo)
        public JSONObject GetTableJSON_userFreedomInfo()
        {
            // First row of the public table, or null when the player has none yet.
            JSONObject rows = GetList(gameData, GameInfoTable.GetInstance().GetTable_userFreeInfo().table_key);
            return rows.Count > 0 ? rows[0] : null;
        }

        // 사용중인 캐릭터 파츠와 닉네임
        Param UserFreeInfoLook()
        {
            // The first six public keys equal the character table's column names, so they can be
            // read straight from the character row.
            string[] key = GameInfoTable.GetInstance().GetTable_userFreeInfo().idx_property_key;
            JSONObject character = GetData_UseCharacter();
            Param param = new Param();
            // A missing character or column sends "0"; key 6 gets the nickname saved in
            // PlayerPrefs, not one read from the server.
            for (int i = 0; i < 6; i++)
                param.Add(key[i], (character != null && character.HasField(key[i])) ? character[key[i]]["S"].str : "0");
            param.Add(key[6], PlayerPrefs.GetString("TM_playerName"));
            return param;
        }

        public Param ParamInit_UserFreeInfo()
        {
            string[] key = GameInfoTable.GetInstance().GetTable_userFreeInfo().idx_property_key;
            Param param = UserFreeInfoLook();
            // Both ranks start as the text "null" until a ranking result is sent.
            param.Add(key[7], "null");
            param.Add(key[8], "null");
            return param;
        }

        /// <summary>
        /// 현재 캐릭터 모습을 보내고, rank1/rank2 이면 모드1/모드2 내 순위도 받아서 보낸다
        /// </summary>
        public Param ParamUpdate_UserFreeInfo(JSONObject json, bool rank1, bool rank2)
        {
            string[] key = GameInfoTable.GetInstance().GetTable_userFreeInfo().idx_property_key;
            Param param = UserFreeInfoLook();
            // A rank column is left out of the Param unless its flag is set; each set flag fetches
            // that mode's rank through BackendSignUp.
            if (rank1)
                param.Add(key[7], MyRank(BackendSignUp.instance.GetMode1MyRank()));
            if (rank2)
                param.Add(key[8], MyRank(BackendSignUp.instance.GetMode2MyRank()));
            return param;
        }

        // 내 순위 근처 목록에서 내 줄의 순위
        string MyRank(BackendReturnObject bro)
        {
            if (bro.IsSuccess())
            {
                // The player's row is found by matching its nickname to the name saved in
                // PlayerPrefs; the rank is the text of its "N" field.
                JSONObject rows = JSONObject.Create(bro.GetReturnValue())["rows"];
                JSONObject row = rows == null ? null : FindRow(rows, "nickname", PlayerPrefs.GetString("TM_playerName"));
                if (row != null && row.HasField("rank"))
                    return row["rank"]["N"].str;
            }
            // A failed call, no rows or no matching row all give the text "null", the same value
            // ParamInit_UserFreeInfo starts with.
            return "null";
        }
        #endregion

        /// <summary>
        /// itemPrice 차트에서 itemKey 줄의 column 값 (없으면 -1)
        /// </summary>
        public int GetChart_ItemBuyPric(string itemKey, string column)
        {
            // The chart is read from local data; its rows may sit under "rows" or be the top-level
            // array itself.
            JSONObject chart = JSONObject.Create(Backend.Chart.GetLocalChartData(chartItemPrice));
            JSONObject rows = chart.HasField("rows") ? chart["rows"] : chart;
            for (int i = 0; i < rows.Count; i++)
            {
                JSONObject row = rows[i];
                // Only the first row with the matching key that also has the column counts; its
                // string value is parsed as an int.
                if (row.HasField("key") && row["key"]["S"].str == itemKey && row.HasField(column))
                    return int.Parse(row[column]["S"].str);
            }

            if (BackendSignUp.instance.BackendIsDevelop())
                Debug.LogFormat("<color=red>차트에 가격 없음 {0} {1}</color>", itemKey, column);
            // -1 means no price was found, so callers have to check for it before using the value.
            return -1;
        }

        #region 친구
        public JSONObject GetAllMyFriends()
        {
            // Empty array until the friend list has been added.
            return GetList(socialData, "GetFriends");
        }

        public JSONObject GetSendRequestList()
        {
            return GetList(socialData, "GetSentRequestList");
        }

        public JSONObject GetReceivesRequestList()
        {
            return GetList(socialData, "GetReceivedRequestList");
        }

        /// <summary>
        /// 받은 메시지 중 방 초대 하나를 꺼낸다 (보관 목록에서 빠진다). 없으면 null
        /// </summary>
        public JSONObject GetInvitMessage()
        {
            JSONObject messages;
            // Reads the stored list directly rather than through Get, so the RemoveAt below takes
            // the invite out of the store; the next call returns the next invite or null.
            if (!socialData.TryGetValue("GetReceivedMessageList", out messages) || messages == null)
                return null;

            for (int i = 0; i < messages.Count; i++)
            {
                JSONObject content = messages[i]["content"];
                // Messages whose content has no string value are skipped.
                if (content != null && content.HasField("S") && content["S"].str.StartsWith(inviteKey))
                {
                    // The returned message is a copy made before the removal.
                    JSONObject message = JSONObject.Create(messages[i].ToString());
                    messages.list.RemoveAt(i);
                    return message;
                }
            }
            return null;
        }

        /// <summary>
        /// 친구 목록에서 닉네임의 inDate, 없으면 "null"
        /// </summary>
        public string GetGamerInDate(string nickname)
        {
            // The friend list is a copy; the first friend with that nickname wins.
            JSONObject friends = GetAllMyFriends();
            for (int i = 0; i < friends.Count; i++)
            {
                if (friends[i]["nickname"]["S"].str == nickname)
                    return friends[i]["inDate"]["S"].str;
            }
            // The text "null", not a null reference.
            return "null";
        }
        #endregion

        public static string GetServerTime()
        {
            // The returned object is used right away; its utcTime field comes back as text.
            BackendReturnObject bro = Backend.Utils.GetServerTime();
            return JSONObject.Create(bro.GetReturnValue())["utcTime"].str;
        }
    }
}
