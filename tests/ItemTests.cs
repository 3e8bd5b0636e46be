/*
 * Runs the shop, gacha, inventory, attendance and coupon flows end to end against a private server
 * state. Each test starts the game through Game, drives it with command lines and direct button
 * calls, then reads the player's server rows back through Backend.GameInfo. Helpers build server
 * configs that force every card draw or fix the server clock. To grant currency, they write to the
 * data row and restart with the state kept, and they allow store payments only around a dia
 * purchase. Names added to BackendServer.Failing make those server calls fail until cleared, so
 * failure paths are checked for both what the player sees and what was charged.
 */
using System;
using System.IO;
using System.Linq;
using BackEnd;
using LitJson;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace PelreLin.Tests
{
    public class ItemTests
    {
        /// <summary>
        /// The player's own rows of a table. Each column value is wrapped in a type key such as "S"
        /// or "N".
        /// </summary>
        static JsonData Rows(string table) => Backend.GameInfo.GetPrivateContents(table).GetReturnValuetoJSON()["rows"];

        /// <summary>
        /// The first data row holds counters such as gold, tbc2 and attendCnt as strings, so tests
        /// compare them as text like "1500".
        /// </summary>
        static string Data(string key) => (string)Rows("data")[0][key]["S"];

        /// <summary>
        /// Purchased dia, kept apart from the free "tbc2" value in the data row. Shop tests check
        /// both to see which one paid.
        /// </summary>
        static int PaidTBC => (int)Backend.TBC.GetTBC().GetReturnValuetoJSON()["amountTBC"];

        /// <summary>
        /// Counts the rows whose key column equals idx, so a duplicate insert shows as 2 and a
        /// missing one as 0.
        /// </summary>
        static int Owned(string table, string key, string idx) => Rows(table).Cast<JsonData>().Count(r => (string)r[key]["S"] == idx);

        /// <summary>
        /// Same steps as Game.SignUp, but it can pass a server config, which Game.SignUp does not
        /// accept.
        /// </summary>
        static void SignUp(string account, string config = null)
        {
            Game.Start(account, config: config);
            Game.Do("press InitBackentScene CreateAccount InputFieldNickName");
            Game.Do("wait 2");
        }

        // Every probability card draws idx.
        static string Cards(string idx) => Game.Config("probabilityCards", "[" + string.Join(",",
            new[] { "character", "accessorieHead", "accessorieBody", "accessorieWeaponR", "dance", "face" }
            .Select(n => "{\"name\":\"" + n + "\",\"uuid\":\"" + n + "\",\"elements\":[{\"idx\":\"" + idx + "\"}]}")) + "]");

        /// <summary>
        /// Config with the server clock at ten o'clock on the given day of the month. The day is
        /// written as one digit after a 0, so only days 1 to 9 form a valid time.
        /// </summary>
        static string Day(int day) => Game.Config("serverTime", "\"2030-01-0" + day + "T10:00:00\"");

        // The account got gold or dia elsewhere, then starts the game again.
        static void Give(string account, string key, string value, string config = null)
        {
            // Writes the value straight into the data row, keyed by the row's inDate. The game
            // only sees it after the restart below reloads.
            var param = new Param();
            param.Add(key, value);
            Backend.GameInfo.Update("data", (string)Rows("data")[0]["inDate"]["S"], param);
            // keepState keeps both the server file and the saved device settings, so the restart
            // logs in as the same account.
            Game.Start(account, keepState: true, config: config);
        }

        /// <summary>
        /// The store completes a purchase only while AcceptPayments is true. The finally turns it
        /// off again even if the lookup throws, so later unpaid buys stay unpaid.
        /// </summary>
        static void BuyDia(int idx)
        {
            StandardPurchasingModule.AcceptPayments = true;
            try { Find<ListInfoCallbackShopTBC>(c => c.IDX == idx).BuyConsumable(); }
            finally { StandardPurchasingModule.AcceptPayments = false; }
        }

        /// <summary>
        /// First matching component among all loaded objects. First throws if none match, which
        /// fails the test.
        /// </summary>
        static T Find<T>(Func<T, bool> which) where T : Component => UnityEngine.Object.FindObjectsOfType<T>().First(which);

        /// <summary>
        /// Inventory cell found by its label. The label number is one above the dance idx, so
        /// Dance(3) is idx "2", as the asserts on the rows show.
        /// </summary>
        static ListInfoCallbackInventoryDance Dance(int no) => Find<ListInfoCallbackInventoryDance>(c => c.text.text == "no." + no);

        // The object a component's field refers to.
        static Transform Part(Component owner, string field) => Find<Transform>(t => t.name == field && t.parent.parent == owner.transform);

        /// <summary>
        /// Single throws unless exactly one CharacterStatus under the holder is active, so this
        /// also checks that one character is on show.
        /// </summary>
        static CharacterStatus Shown(Component owner, string parent) => Part(owner, parent).GetComponentsInChildren<CharacterStatus>().Single(c => c.gameObject.activeSelf);

        /// <summary>
        /// Text of the message popup, or null when it is closed, so asserting null checks that no
        /// message appeared.
        /// </summary>
        static string Notice => Game.Active("window") ? Game.Text("TXT_content") : null;

        [Fact]
        public void InventoryListsEveryDanceAndSelectEquipsAnOwnedOne()
        {
            // Every draw gives idx "2", the dance shown as no.3, so the dance gacha below unlocks
            // it.
            SignUp("inv", Cards("2"));
            Dance table = GameInfoTable.GetInstance().GetTable_Dance();
            // All five dances are listed although only the first is owned. The unowned ones use
            // the gray sprite of their index.
            Assert.Equal(new[] { "no.1", "no.2", "no.3", "no.4", "no.5" }, UnityEngine.Object.FindObjectsOfType<ListInfoCallbackInventoryDance>().Select(c => c.text.text));
            Assert.Equal(5, UnityEngine.Object.FindObjectsOfType<ListInfoCallbackInventoryFace>().Length);
            Assert.Same(table.item_sprite[0], Dance(1).image.sprite);
            Assert.Same(table.item_gray_sprite[2], Dance(3).image.sprite);
            // Alpha 1 on useItemImage marks the equipped item. After selecting no.3 it moves there
            // and no.1 drops to 0.
            Assert.Equal(1f, Dance(1).useItemImage.color.a);

            Game.Do("press CachaObjectShake BTNGacha_Dance");
            // Inventory init runs again so the newly drawn dance swaps its gray sprite for the
            // colored one.
            Game.Do("press InventoryMng SetInventoryInit");
            Assert.Same(table.item_sprite[2], Dance(3).image.sprite);
            Dance(3).BTNSelect();
            // Selecting an owned item writes the choice to both the character and userFreedomInfo
            // rows and opens no buy popup.
            Assert.Equal("2", (string)Rows("character")[0]["_IdxDance"]["S"]);
            Assert.Equal("2", (string)Rows("userFreedomInfo")[0]["_IdxDance"]["S"]);
            Assert.Equal((1f, 0f), (Dance(3).useItemImage.color.a, Dance(1).useItemImage.color.a));
            Assert.Null(Game.Find<POP_InventoryItemBuy>());
        }

        [Fact]
        public void BuyingAnItemAsksSpendsFreeDiaFirstAndAddsIt()
        {
            SignUp("buyer");
            // Selecting an unowned item opens the buy popup at 30 dia and leaves the equipped
            // dance at "0".
            Dance(3).BTNSelect();
            var pop = Game.Find<POP_InventoryItemBuy>();
            Assert.Equal("Buy Dance no.3?", Part(pop, "TXT_noti").GetComponent<Text>().text);
            Assert.Equal("x30", Part(pop, "TXT_dia").GetComponent<Text>().text);
            Assert.Equal("0", (string)Rows("character")[0]["_IdxDance"]["S"]);
            // With no dia at all, buying closes the popup and shows the notice instead of
            // charging.
            pop.BTNBuyItem();
            Assert.False(pop.gameObject.activeSelf);
            Assert.Equal("Not enough dia.", Notice);

            Give("buyer", "tbc2", "10");
            // BuyDia(0) adds 30 paid dia, so the balance is 10 free plus 30 paid.
            BuyDia(0);
            Dance(3).BTNSelect();
            pop = Game.Find<POP_InventoryItemBuy>();
            pop.BTNBuyItem();
            Game.Do("wait 1");
            Assert.Equal(1, Owned("dance", "_IdxDance", "2"));
            // Free dia is spent first: 10 free covers part of the 30 price, and the other 20 comes
            // from paid, leaving 30 - 20 = 10.
            Assert.Equal(("0", 10), (Data("tbc2"), PaidTBC));
            Assert.False(pop.gameObject.activeSelf);
            // The dia label shows free plus paid: 0 + 10.
            Assert.Equal("10", Game.Text("TXT_dia"));
            Assert.Same(GameInfoTable.GetInstance().GetTable_Dance().item_sprite[2], Dance(3).image.sprite);
        }

        [Fact]
        public void FailedBuyEndsTheLoadingAndChargesOnlyForAnAddedItem()
        {
            SignUp("unlucky");
            Give("unlucky", "tbc2", "100");
            // With Insert failing, the item is never added. The popup and loading window must
            // still close, and the failure notice must show.
            BackendServer.Failing.Add("Insert");
            Dance(3).BTNSelect();
            Game.Find<POP_InventoryItemBuy>().BTNBuyItem();
            Game.Do("wait 1");
            Assert.Equal("Purchase failed. Please try again.", Notice);
            Assert.False(Game.Active("loadingWindow") || Game.Active("POP_InventoryItemBuy"));

            BackendServer.Failing.Clear();
            // Here the insert succeeds and the reload after it fails. The item counts as bought,
            // so it is charged once: 100 - 30 = 70 with one row. The first attempt charged
            // nothing.
            BackendServer.Failing.Add("GetPrivateContents");
            Dance(3).BTNSelect();
            Game.Find<POP_InventoryItemBuy>().BTNBuyItem();
            Game.Do("wait 1");
            Assert.False(Game.Active("loadingWindow"));
            BackendServer.Failing.Clear();
            Assert.Equal(("70", 1), (Data("tbc2"), Owned("dance", "_IdxDance", "2")));
        }

        [Fact]
        public void ClosingTheBuyPopupClearsTheChoice()
        {
            SignUp("closer");
            Give("closer", "tbc2", "100");
            Dance(3).BTNSelect();
            var pop = Game.Find<POP_InventoryItemBuy>();
            // Closing resets the pending choice to the string "null" and idx -1, so the buy call
            // after it adds nothing and charges nothing.
            pop.BTNCloseData();
            pop.BTNBuyItem();
            Game.Do("wait 1");
            Assert.Equal(("null", -1), (pop.BUYItemKey, pop.BUYItemIdx));
            Assert.Equal(("100", 0), (Data("tbc2"), Owned("dance", "_IdxDance", "2")));
        }

        [Fact]
        public void CharacterGachaNeedsGoldThenAddsANewCharacterOnce()
        {
            SignUp("gacha", Cards("3"));
            // The account starts with 500 gold, below the character gacha price, so this press
            // only shows the notice and leaves the start screen as it was.
            Game.Do("press CachaObjectShake BTNGachaCharacter");
            Game.Do("wait 1");
            Assert.Equal("Not enough gold.", Notice);
            Assert.True(Game.Active("BTNStart") && Game.Active("BTNClose") && !Game.Active("result"));

            Give("gacha", "gold", "2500", Cards("3"));
            Game.Do("press CachaObjectShake BTNGachaCharacter");
            Game.Do("wait 1");
            // Price is 1000 gold: 2500 becomes 1500, both on the server and on the label.
            Assert.Equal(1, Owned("character", "_IdxCharacter", "3"));
            Assert.Equal(("1500", "1500"), (Data("gold"), Game.Text("TXT_gold")));
            Assert.True(Game.Active("result") && Game.Active("BTNStart"));
            var shown = Shown(Game.Find<CachaObjectShake>(), "myCharParent");
            // The drawn character is shown in the gacha preview with its dance flag bDance_0 set.
            Assert.Equal(("Character1(Clone)", true), (shown.name, shown.animator.GetBool("bDance_0")));

            // A second draw of the same character charges again (1500 to 500) but adds no second
            // row.
            Game.Do("press CachaObjectShake BTNGachaCharacter");
            Game.Do("wait 1");
            Assert.Equal((1, "500"), (Owned("character", "_IdxCharacter", "3"), Data("gold")));
        }

        [Theory]
        [InlineData("Insert")]
        [InlineData("GetProbabilityCardList")]
        public void FailedCharacterGachaKeepsTheGold(string failing)
        {
            SignUp("gachafail", Cards("3"));
            Give("gachafail", "gold", "2500", Cards("3"));
            // A failure in either the insert or the card lookup leaves gold at 2500 and no
            // character row, and no error may be recorded on the host.
            BackendServer.Failing.Add(failing);
            Game.Do("press CachaObjectShake BTNGachaCharacter");
            Game.Do("wait 1");
            BackendServer.Failing.Clear();
            Assert.Equal((0, "2500"), (Owned("character", "_IdxCharacter", "3"), Data("gold")));
            Assert.True(Game.Active("BTNStart") && !Game.Active("result"));
            Assert.Empty(Host.Errors);
        }

        [Theory]
        [InlineData("BTNGacha_AccessorieHead", "accessorieHead", "_IdxAccessorieHead")]
        [InlineData("BTNGacha_AccessorieBody", "accessorieBody", "_IdxAccessorieBody")]
        [InlineData("BTNGacha_AccessorieWeaponR", "accessorieWeaponR", "_IdxAccessorieWeaponR")]
        [InlineData("BTNGacha_Dance", "dance", "_IdxDance")]
        [InlineData("BTNGacha_Face", "face", "_IdxFace")]
        public void ItemGachaAddsTheDrawnItemOnce(string button, string table, string key)
        {
            SignUp("items", Cards("4"));
            // Pressed twice with the same forced card, so only one row may result.
            Game.Do("press CachaObjectShake " + button);
            Game.Do("press CachaObjectShake " + button);
            Assert.Equal(1, Owned(table, key, "4"));
        }

        /// <summary>
        /// Gold idx 0 costs 10 dia and adds 1000 gold to the starting 500. With 20 free, 10 are
        /// left. With 4 free plus 30 paid, the 4 free go first and 6 come from paid (30 - 6 = 24).
        /// With 9 free and nothing paid, the buy fails and gold stays 500.
        /// </summary>
        [Theory]
        [InlineData(0, 20, false, "10", 0, "1500")]
        [InlineData(0, 4, true, "0", 24, "1500")]
        [InlineData(0, 9, false, "9", 0, "500")]
        public void GoldShopSpendsFreeDiaFirst(int idx, int tbc2, bool paid, string tbc2After, int paidAfter, string gold)
        {
            SignUp("goldshop");
            Give("goldshop", "tbc2", tbc2.ToString());
            if (paid) BuyDia(0);
            Find<ListInfoCallbackShopGold>(c => c.IDX == idx).TBCUseBuyGold();
            Game.Do("wait 1");
            Assert.Equal((gold, tbc2After, paidAfter), (Data("gold"), Data("tbc2"), PaidTBC));
            Assert.Equal(gold == "500" ? "Not enough dia." : null, Notice);
        }

        [Fact]
        public void ShopRowsShowGoldAndStoreProductsAndUnpaidAddsNoDia()
        {
            SignUp("diashop");
            var gold = Find<ListInfoCallbackShopGold>(c => c.IDX == 1);
            // Gold rows take their name and dia price from the server config. Dia rows take theirs
            // from the store product.
            Assert.Equal(("Gold x5500", "x50"), (gold.text_productName.text, gold.text_Pric.text));
            var dia = Find<ListInfoCallbackShopTBC>(c => c.IDX == 1);
            Assert.Equal(("100 Dia", "₩3,900"), (dia.text_productName.text, dia.text_Pric.text));
            // With payments off, the store purchase does not complete and no dia is added. After
            // BuyDia(1), 100 paid dia show on the label.
            dia.BuyConsumable();
            Assert.Equal(0, PaidTBC);
            BuyDia(1);
            Assert.Equal((100, "100"), (PaidTBC, Game.Text("TXT_dia")));
        }

        [Fact]
        public void AttendanceGivesEachNewDaysRewardAndShowsIt()
        {
            // The first login on a new day counts attendance and pays that day's reward: count 1,
            // gold 500. The day effect shows, but no success mark or close button yet.
            SignUp("attend", Day(1));
            Assert.Equal(("1", "500"), (Data("attendCnt"), Data("gold")));
            Assert.True(Game.Active("OBJ_dayEffect0") && !Game.Active("OBJ_rewardSuccess0") && !Game.Active("BTN_close"));
            // A second start on the same day adds nothing and plays no day effect.
            Game.Start("attend", keepState: true, config: Day(1));
            Assert.Equal(("1", "500"), (Data("attendCnt"), Data("gold")));
            Assert.False(Game.Active("OBJ_dayEffect0"));
            // One start on each of days 2 to 4 pays three more rewards: count 4, gold 3000, free
            // dia 5.
            for (int day = 2; day <= 4; day++) Game.Start("attend", keepState: true, config: Day(day));
            Assert.Equal(("4", "3000", "5"), (Data("attendCnt"), Data("gold"), Data("tbc2")));

            Game.Do("press AttendRewardMng BUTTON_RewardView");
            Game.Do("wait 0.2");
            // Reward marks are zero-based, so mark 3 is the fourth day. The view shows the last
            // reward gained, its gold icon and the dancing character.
            Assert.True(Game.Active("OBJ_rewardSuccess3") && !Game.Active("OBJ_rewardSuccess4") && Game.Active("BTN_close"));
            Assert.Equal("x1,500", Game.Text("TXT_value"));
            var view = Game.Find<AttendRewardView>();
            Assert.Equal("gold", Part(view, "IMG_icon").GetComponent<Image>().sprite.name);
            Assert.True(Shown(view, "myMainCharParent").animator.GetBool("bDance_0"));
        }

        [Fact]
        public void AttendanceStartsOverAfterTheLastDay()
        {
            SignUp("week", Day(1));
            // A count of 7 on a new day wraps to 1 and pays the first day's 500 again: 500 becomes
            // 1000.
            Give("week", "attendCnt", "7", Day(2));
            Assert.Equal(("1", "1000"), (Data("attendCnt"), Data("gold")));

            // A count past the table shows its last day.
            Give("week", "attendCnt", "9", Day(2));
            Game.Do("press AttendRewardMng BUTTON_RewardView");
            Game.Do("wait 0.2");
            Assert.True(Game.Active("attendRewardView") && Game.Active("OBJ_dayEffect6"));
        }

        [Fact]
        public void CouponIsUsedOnceAndUnknownCodesFail()
        {
            SignUp("coupon");
            // The coupon coroutines are checked through what they print, so console output is
            // captured and restored in the finally.
            var log = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(log);
            try
            {
                var main = Game.Find<UIMain>();
                // The coroutines run together on UIMain. The first PELRELIN succeeds, the repeat
                // gets status 409, and the unknown code gets 404.
                main.StartCoroutine(BackendCoupon.GetCouponList());
                foreach (string code in new[] { "PELRELIN", "PELRELIN", "NOPE" })
                    main.StartCoroutine(BackendCoupon.CouponEnter(code));
                Game.Do("wait 0.2");
            }
            finally { Console.SetOut(stdout); }
            string text = log.ToString();
            foreach (string seen in new[] { "welcome", "itemCount", "GetStatusCode 409", "GetStatusCode 404" })
                Assert.Contains(seen, text);
        }
    }
}
