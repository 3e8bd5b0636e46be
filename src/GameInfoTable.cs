/*
 * Holds the fixed definitions the rest of the code reads: server table and column names, item
 * limits and placeholder icons, gacha card names, mode scenes, rank columns, attendance rewards,
 * the character-to-prefab map and shop entries. One instance is built lazily by GetInstance, and
 * every field is set by its initialiser. The getters hand out the stored objects and arrays
 * themselves, so a change made through one is seen by every later reader.
 */
using UnityEngine;

namespace PelreLin
{
    /// <summary>
    /// 게임 테이블 정의: 서버 테이블 이름과 컬럼 키, 확률 카드, 랭킹, 상점, 출석 보상
    /// </summary>
    public class GameInfoTable
    {
        /// <summary>
        /// Built on the first GetInstance call.
        /// </summary>
        private static GameInfoTable instance;

        public static GameInfoTable GetInstance()
        {
            if (instance == null)
                instance = new GameInfoTable();
            return instance;
        }

        // data 테이블 컬럼 (순서로 읽는 곳이 있으니 바꾸지 말 것)
        private Data[] data = new Data[]
        {
            new Data { key = "gold", value = "0" },
            new Data { key = "tbc2", value = "0" },           // 무료 다이아
            new Data { key = "useCharacter", value = "0" },   // 사용중인 캐릭터 번호
            new Data { key = "tutorial", value = "0" },
            new Data { key = "attendCnt", value = "0" },
            new Data { key = "attendDate", value = "0" },     // 마지막 출석 날짜
            new Data { key = "tbc2Time", value = "0" },       // 무료 다이아 충전 시간
            new Data { key = "danceTime", value = "0" },
            new Data { key = "bestScore", value = "0" },
            new Data { key = "playCount", value = "0" },
        };

        /// <summary>
        /// Key order is the look order used elsewhere: 0 character, 1 head, 2 body, 3 weapon, 4
        /// dance, 5 face. Key 0 must stay the character number, because rows are matched and new
        /// rows seeded by it.
        /// </summary>
        private Character character = new Character
        {
            table_key = "character",
            key = new string[] { "_IdxCharacter", "_IdxAccessorieHead", "_IdxAccessorieBody", "_IdxAccessorieWeaponR", "_IdxDance", "_IdxFace" },
            limit = 6
        };

        /// <summary>
        /// Each accessory table stores one row per owned item, found by the same column name the
        /// character row uses for that part.
        /// </summary>
        private AccessorieHead accessorieHead = new AccessorieHead { table_key = "accessorieHead", idx_property_key = "_IdxAccessorieHead", limit = 6 };
        private AccessorieBody accessorieBody = new AccessorieBody { table_key = "accessorieBody", idx_property_key = "_IdxAccessorieBody", limit = 6 };
        private AccessorieWeaponR accessorieWeaponR = new AccessorieWeaponR { table_key = "accessorieWeaponR", idx_property_key = "_IdxAccessorieWeaponR", limit = 6 };

        /// <summary>
        /// Five faces and five dances, each with one colour and one gray icon per index; limit also
        /// sizes the inventory lists and the dance flags the preview resets.
        /// </summary>
        private Face face = new Face { table_key = "face", idx_property_key = "_IdxFace", limit = 5, item_sprite = Icons("face", 5), item_gray_sprite = Icons("face_gray", 5) };
        private Dance dance = new Dance { table_key = "dance", idx_property_key = "_IdxDance", limit = 5, item_sprite = Icons("dance", 5), item_gray_sprite = Icons("dance_gray", 5) };

        /// <summary>
        /// Each card name equals the table key of its item kind.
        /// </summary>
        private GachaData gacha = new GachaData
        {
            gacha_key_character = "character",
            gacha_key_accesHead = "accessorieHead",
            gacha_key_accesBody = "accessorieBody",
            gacha_key_accesWeaponR = "accessorieWeaponR",
            gacha_key_dance = "dance",
            gacha_key_face = "face"
        };

        // PlayGameMode 순서
        private GameMode[] gameMode = new GameMode[]
        {
            new GameMode { sceneIdx = 2 },
            new GameMode { sceneIdx = 3 },
        };

        /// <summary>
        /// Each column value equals its field name; a result is sent to the mode column and the
        /// unlimited, 1-day, 7-day and 30-day columns.
        /// </summary>
        private DataTable_rank rank = new DataTable_rank
        {
            table_key = "rank",
            rank1DayHighScore = "rank1DayHighScore",
            rank7DayHighScore = "rank7DayHighScore",
            rank30DayHighScore = "rank30DayHighScore",
            rankUnlimitedtHighScore = "rankUnlimitedtHighScore",
            mode1_unlimit_hScore = "mode1_unlimit_hScore",
            mode2_unlimit_hScore = "mode2_unlimit_hScore"
        };

        /// <summary>
        /// Nine public columns: the first six reuse the character column names so the character row
        /// can be copied over, followed by nickname and the two mode ranks.
        /// </summary>
        private DataTable_userFreeInfo userFreeInfo = new DataTable_userFreeInfo
        {
            table_key = "userFreedomInfo",
            idx_property_key = new string[] { "_IdxCharacter", "_IdxAccessorieHead", "_IdxAccessorieBody", "_IdxAccessorieWeaponR", "_IdxDance", "_IdxFace", "nickname", "mode1Rank", "mode2Rank" }
        };

        /// <summary>
        /// Shared by every attendance reward of the same currency.
        /// </summary>
        static readonly Sprite goldIcon = new Sprite { name = "gold" }, diaIcon = new Sprite { name = "dia" };

        /// <summary>
        /// Seven entries, each rKey naming a data column, gold or tbc2.
        /// </summary>
        private AttendanceReward[] attendanceReward = new AttendanceReward[]
        {
            new AttendanceReward { rKey = "gold", rVal = 500, sprite = goldIcon },
            new AttendanceReward { rKey = "gold", rVal = 1000, sprite = goldIcon },
            new AttendanceReward { rKey = "tbc2", rVal = 5, sprite = diaIcon },
            new AttendanceReward { rKey = "gold", rVal = 1500, sprite = goldIcon },
            new AttendanceReward { rKey = "gold", rVal = 2000, sprite = goldIcon },
            new AttendanceReward { rKey = "tbc2", rVal = 10, sprite = diaIcon },
            new AttendanceReward { rKey = "gold", rVal = 3000, sprite = goldIcon },
        };

        // 캐릭터 번호 -> 프리팹 번호 (0 Bunny, 1 Cat, 2 Bear)
        private int[] loadCharIdx = { 0, 0, 1, 1, 2, 2 };

        /// <summary>
        /// rewardValue gold for produtPriceTBC; for example 50 buys 5500.
        /// </summary>
        public ShopGold[] shopGold = new ShopGold[]
        {
            new ShopGold { rewardValue = 1000, produtPriceTBC = 10 },
            new ShopGold { rewardValue = 5500, produtPriceTBC = 50 },
            new ShopGold { rewardValue = 12000, produtPriceTBC = 100 },
        };

        /// <summary>
        /// Product ids for the diamond packs.
        /// </summary>
        public ShopTBC[] shopTBC = new ShopTBC[]
        {
            new ShopTBC { productId = "dia_30" },
            new ShopTBC { productId = "dia_100" },
            new ShopTBC { productId = "dia_300" },
        };

        // 아이콘 자리 (빈 스프라이트)
        static Sprite[] Icons(string name, int count)
        {
            // Placeholder sprites named by prefix and index, so Icons("face", 5) gives face0 to
            // face4.
            Sprite[] icons = new Sprite[count];
            for (int i = 0; i < count; i++)
                icons[i] = new Sprite { name = name + i };
            return icons;
        }

        /// <summary>
        /// Returns the array itself, not a copy.
        /// </summary>
        public Data[] GetTable_Data() { return data; }
        public Character GetTable_Character() { return character; }
        public AccessorieHead GetTable_AccessorieHead() { return accessorieHead; }
        public AccessorieBody GetTable_AccessorieBody() { return accessorieBody; }
        public AccessorieWeaponR GetTable_AccessorieWeaponR() { return accessorieWeaponR; }
        public Face GetTable_Face() { return face; }
        public Dance GetTable_Dance() { return dance; }
        public GachaData GetTable_Gacha() { return gacha; }
        public GameMode[] GetTable_GameMode() { return gameMode; }
        public DataTable_rank GetTable_rank() { return rank; }
        public DataTable_userFreeInfo GetTable_userFreeInfo() { return userFreeInfo; }
        public AttendanceReward[] Get_AttendanceReward() { return attendanceReward; }

        public int GetLoadCharIdx(string charNumber)
        {
            // Character numbers 0 to 5 map two by two onto three prefabs, so "3" gives 1; the text
            // must parse as an int inside that range.
            return loadCharIdx[int.Parse(charNumber)];
        }
    }
}
