/*
 * Tests the purchase flow, rewarded ads and achievement challenges by building small scenes
 * through PlayerLoop, advancing frames, clicking, paying through SoomlaStore and then checking
 * relays, saved flags and GlobalStatistics. The constructor clears every static the store
 * controller, the ads objects and the achievement manager keep, some of them by reflection, so no
 * state carries over between facts. Builder helpers assemble the store item, panel, ad button,
 * manager and challenges, and Buy and Poll advance time. Order matters throughout: a product must
 * be paid with PayFor before Buy can succeed, and a frame must pass before the scene reacts.
 */
using System;
using System.Reflection;
using Assets.Scripts.System.Common;
using Assets.Scripts.System.Security;
using Soomla.Store;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit makes a new instance for every fact, so the constructor's reset runs before each test.
    /// </summary>
    public class StoreJobsTests : SceneTest
    {
        /// <summary>
        /// The enum value for the gold pack, used wherever the code addresses the pack by purchase
        /// rather than by component: direct buys, the price label and the sold-out checks.
        /// </summary>
        const JESniperStore.AllPurchases Gold = JESniperStore.AllPurchases.GoldPackSmall;

        /// <summary>A fresh start of the app: the store, ads and achievement singletons gone, nothing paid.</summary>
        public StoreJobsTests()
        {
            SoomlaStore.Reset();
            JESniperStoreController.Current = null;
            JESniperStoreController.ItemsBought.Clear();
            // handler and lastPurchase are set through the Static reflection helper; lastPurchase
            // goes back to 0 so timing from an earlier test does not carry into the next buy.
            Static(typeof(JESniperStoreController), "handler", null);
            Static(typeof(JESniperStoreController), "lastPurchase", 0f);
            JEVungleAds.adSystem = null;
            JEVungleAds.completedSuccessFully = null;
            JEVungleAds.playWindowsVungle = null;
            JEVungleAds.windowsVungleAdAvailable = null;
            JEVungleAds.lastChecked = DateTime.MinValue;
            JEVungleAds.lastState = false;
            Static(typeof(JEVungleAds), "lastView", DateTime.MinValue);
            // A field-like event is backed by a static field of the same name, so nulling that
            // field drops every handler an earlier test's components subscribed.
            foreach (string e in new[] { "onAdStartedEvent", "onAdEndedEvent", "onAdViewedEvent", "onCachedAdAvailableEvent" })
                Static(typeof(Vungle), e, null);
            Vungle.advertAvailable = false;
            AdColony.v4vcAvailable = false;
            JEAchievementManager.manager = null;
            JESniperAdditiveGameLoading.gameIsActive = false;
        }

        static void Static(Type type, string name, object value)
        {
            // GetField returns null for an unknown or renamed field, so a mistyped name throws
            // here in the constructor rather than leaving stale state; the null target is what
            // SetValue takes for a static field.
            type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        /// <summary>The store controller with one gold pack of two products (500 coins and 2 stars each), then what else the scene holds.</summary>
        static JEStoreItem Store(Action<JEStoreItem> item = null, Action more = null)
        {
            JEStoreItem gold = null;
            // gold is only set if BuildScene runs the builder before it returns, and Store's
            // result depends on that.
            PlayerLoop.BuildScene(() =>
            {
                gold = new GameObject("gold").AddComponent<JEStoreItem>();
                gold.productIDs.AddRange(new[] { "gold.a", "gold.b" });
                gold.coinsAwarded = 500;
                gold.starsAwarded = 2;
                gold.title = new JELocalizeString { text = "Gold" };
                gold.description = new JELocalizeString { text = "A bag of coins" };
                // The item callback runs before the controller is created, so per-test settings
                // such as a reconfirm prefab are already on the item when the controller first
                // sees it.
                item?.Invoke(gold);
                new GameObject("store").AddComponent<JESniperStoreController>().storeItems.Add(gold);
                // more runs after the controller exists and inside the same scene build, which is
                // how panels, price labels and debug labels join the scene.
                more?.Invoke();
            });
            return gold;
        }

        static T Hidden<T>(string name) where T : Component
        {
            var go = new GameObject(name);
            // The object is deactivated before the component is added, so the dialog starts
            // hidden, and tests read a later activeSelf of true as the dialog having been shown.
            go.SetActive(false);
            return go.AddComponent<T>();
        }

        /// <summary>The gold pack's panel with its buy button, result dialogs and relays.</summary>
        static JEStoreItemInfoGUI Panel()
        {
            var panel = new GameObject("panel").AddComponent<JEStoreItemInfoGUI>();
            panel.onBuy = new GameObject("buy").AddComponent<ButtonClicked>();
            panel.onPurchaseCompleted = Hidden<JEConfirmDialog>("thanks");
            panel.onPurchaseFailed = Hidden<JEConfirmDialog>("sorry");
            panel.onBought = new GameObject("bought").AddComponent<OnTriggerInteraction>();
            panel.onFailedBuy = new GameObject("failed").AddComponent<OnTriggerInteraction>();
            panel.outOfStock = new GameObject("soldOut").AddComponent<OnTriggerInteraction>();
            // A single coins label; the purchase test expects it to show the item's coinsAwarded,
            // 500.
            panel.coins = new[] { new GameObject("coins").AddComponent<UILabel>() };
            return panel;
        }

        /// <summary>Clicks buy after the store's half-second pause between purchases, and lets the store answer.</summary>
        static void Buy(JEStoreItemInfoGUI panel)
        {
            PlayerLoop.Run(20);
            UICamera.Click(panel.onBuy.gameObject);
            // One frame lets the store's answer reach the panel's relays and dialogs before the
            // caller asserts.
            PlayerLoop.Frame();
        }

        static bool Saved(string productId)
        {
            // The saved flag is the fixed prefix joined with the product id, with false as the
            // default, so a product that was never written reads as unbought; two tests write this
            // same key directly to seed a purchase.
            return JEDataAccess.GetBool("prurrr" + productId, false);
        }

        [Fact]
        public void BuyGrantsCoinsAndStarsOnlyOnceTheStoreIsPaid()
        {
            JEStoreItemInfoGUI panel = null;
            Store(null, () => panel = Panel());
            // GlobalStatistics is global, so the baseline is captured and the later checks compare
            // against it rather than against zero.
            int coins = GlobalStatistics.AllaMynt, stars = GlobalStatistics.Stjarnor;

            // Nothing is paid yet, so this first buy must fail: failure relay and sorry dialog on,
            // no bought relay, coins unchanged and no saved flag.
            Buy(panel);
            Assert.True(panel.onFailedBuy.triggered);
            Assert.True(panel.onPurchaseFailed.gameObject.activeSelf);
            Assert.False(panel.onBought.triggered);
            Assert.Equal(coins, GlobalStatistics.AllaMynt);
            Assert.False(Saved("gold.a"));

            SoomlaStore.PayFor("gold.a");
            // After payment the same click succeeds and adds the item's 500 coins and 2 stars.
            Buy(panel);

            Assert.Equal(coins + 500, GlobalStatistics.AllaMynt);
            Assert.Equal(stars + 2, GlobalStatistics.Stjarnor);
            Assert.True(Saved("gold.a"));
            Assert.True(panel.onBought.triggered);
            Assert.True(panel.onPurchaseCompleted.gameObject.activeSelf);
            Assert.Equal("500", panel.coins[0].text);
        }

        [Fact]
        public void ABoughtProductIsReconfirmedWhenTheStoreWakes()
        {
            // gold.a is marked as bought before the store exists, as on a later launch of the app.
            JEDataAccess.SetBool("prurrrgold.a", true);
            var thanks = new GameObject("welcome back");
            thanks.SetActive(false);

            Store(g => g.onReConfirmPurchaseCompletedPrefab = thanks);

            // GameObject.Find only returns active objects, so finding the clone means the inactive
            // prefab was instantiated and its copy shown; coins staying 0 means reconfirming
            // grants nothing again.
            Assert.True(GameObject.Find("welcome back(Clone)"));
            Assert.Equal(0, GlobalStatistics.AllaMynt);
        }

        [Fact]
        public void EachBuyTakesTheNextUnboughtProductUntilThePackIsSoldOut()
        {
            JEStoreItemInfoGUI panel = null;
            Store(null, () => panel = Panel());
            SoomlaStore.PayFor("gold.a");
            SoomlaStore.PayFor("gold.b");
            // Both products are paid, but one buy takes only the next unbought product, gold.a, so
            // gold.b is still unsaved and the pack is not yet sold out.
            Buy(panel);
            Assert.False(Saved("gold.b") || panel.outOfStock.triggered);
            Buy(panel);
            Assert.True(Saved("gold.a") && Saved("gold.b"));
            Assert.True(panel.outOfStock.triggered);

            // A third buy of a sold-out pack fails and awards nothing: coins stay at 1000, two
            // buys of 500 each.
            Buy(panel);

            Assert.Equal(1000, GlobalStatistics.AllaMynt);
            Assert.True(panel.onFailedBuy.triggered);
        }

        [Fact]
        public void RestoreReconfirmsWhatTheStoreOwnsAtStartAndOnTheRestoreButton()
        {
            Store();
            // Twenty frames first, so the pause between purchases has passed before the direct
            // buy.
            PlayerLoop.Run(20);
            SoomlaStore.PayFor("gold.a");
            // CommonBuyNextItem with null callbacks buys without any panel.
            JESniperStoreController.CommonBuyNextItem(Gold, null, null);
            PlayerLoop.Frame();
            // The app is installed afresh: no saves, the store account still owns gold.a.
            PlayerPrefs.DeleteAll();
            PlayerLoop.Reset();
            JESniperStoreController.Current = null;
            JESniperStoreController.ItemsBought.Clear();
            Static(typeof(JESniperStoreController), "handler", null);
            Store();
            PlayerLoop.Run(2);
            Assert.True(Saved("gold.a"));
            // The saves were wiped, so restoring gold.a at start grants its 500 coins once more.
            Assert.Equal(500, GlobalStatistics.AllaMynt);

            // A cloud load replaces the saves and re-reads them (JECloudDataWriter).
            PlayerPrefs.DeleteAll();
            // ReEvaluatePurchases is called after the saves are wiped, so gold.a has to be
            // restored from what the store account owns; gold.b was never paid and stays unsaved.
            JESniperStoreController.Current.ReEvaluatePurchases();
            var restore = Make<JEStoreRestore>("restore");
            PlayerLoop.Frame();

            Assert.True(Saved("gold.a"));
            Assert.False(Saved("gold.b"));
            // The restore button deactivates itself once a frame has run.
            Assert.False(restore.gameObject.activeSelf);
        }

        [Fact]
        public void PurchasesRoundTripThroughTheSaveBlockAndOwnedOnesAreKept()
        {
            // gold.b is seeded before the store starts, so the block written below records it.
            JEDataAccess.SetBool("prurrrgold.b", true);
            Store();
            PlayerLoop.Run(20);
            var block = new byte[32];
            // Writes the purchase state into the block from offset 0 and returns the offset just
            // past what it wrote; 32 bytes leaves room for it.
            int end = JESniperStoreController.SerializePurchases(block, 0);
            SoomlaStore.PayFor("gold.a");
            JESniperStoreController.CommonBuyNextItem(Gold, null, null);
            PlayerLoop.Frame();
            // Clearing gold.b after buying gold.a sets up the check that loading the block brings
            // gold.b back without dropping gold.a.
            JEDataAccess.SetBool("prurrrgold.b", false);
            JESniperStoreController.Current.ReEvaluatePurchases();

            // Reading returns the same end offset, so it consumes exactly the bytes
            // SerializePurchases wrote.
            Assert.Equal(end, JESniperStoreController.DeserializePurchases(block, 0));
            PlayerLoop.Frame();

            Assert.True(Saved("gold.b"));
            Assert.True(Saved("gold.a"));
            // With both ids saved the pack counts as sold out.
            Assert.True(JESniperStoreController.OutOfStock(new[] { "gold.a", "gold.b" }));
        }

        [Fact]
        public void PriceLabelShowsTheNextProductsPriceOnceTheStoreKnowsIt()
        {
            JEStoreLocalizedPrice price = null;
            Store(null, () => price = Make<JEStoreLocalizedPrice>("price", p =>
            {
                p.purchase = Gold;
                p.label = new GameObject("label").AddComponent<UILabel>();
                p.activeObject = new GameObject("priced");
                p.noInfoFoundObject = new GameObject("unknown");
            }));
            // Before any frame the store has no price yet, so the label is empty and the
            // unknown-price object is shown.
            Assert.Equal("", price.label.text);
            Assert.True(price.noInfoFoundObject.activeSelf);
            PlayerLoop.Frame();

            // Toggling the object off and on fires Unity's OnDisable and OnEnable, which makes the
            // label read the price again now that a frame has run.
            price.gameObject.SetActive(false);
            price.gameObject.SetActive(true);

            // The price of the next unbought product, gold.a, as the store reports it.
            Assert.Equal("$0.99", price.label.text);
            Assert.True(price.activeObject.activeSelf);
            Assert.False(price.noInfoFoundObject.activeSelf);
        }

        [Fact]
        public void DebugLabelShowsTheStoreInitialized()
        {
            UILabel debug = null;
            Store(null, () =>
            {
                var box = new GameObject("debug box");
                // The label's parent starts inactive, so a later activeSelf of true shows the
                // controller opened it.
                box.SetActive(false);
                debug = new GameObject("debug").AddComponent<UILabel>();
                debug.transform.parent = box.transform;
                UnityEngine.Object.FindObjectOfType<JESniperStoreController>().debugLabel = debug;
            });

            PlayerLoop.Frame();

            Assert.True(debug.transform.parent.gameObject.activeSelf);
            // Both lines are checked as substrings, so other lines in the label's text do not
            // matter.
            Assert.Contains("OnBillingSupported True", debug.text);
            Assert.Contains("OnStoreControllerInitialized True", debug.text);
        }

        /// <summary>The persistent ads object and a rewarded-ad button with its four relays.</summary>
        static JEVungleAd Ad()
        {
            JEVungleAd ad = null;
            PlayerLoop.BuildScene(() =>
            {
                new GameObject("ads").AddComponent<JEVungleAds>();
                ad = new GameObject("watch").AddComponent<JEVungleAd>();
                // The start button sits on the ad's own object, which is why the tests click
                // ad.gameObject.
                ad.onAdStart = ad.gameObject.AddComponent<ButtonClicked>();
                ad.onAdAvailable = new GameObject("available").AddComponent<OnTriggerInteraction>();
                ad.onAdNotAvailable = new GameObject("unavailable").AddComponent<OnTriggerInteraction>();
                ad.onAdCompleted = new GameObject("completed").AddComponent<OnTriggerInteraction>();
                ad.onAdNotCompleted = new GameObject("notCompleted").AddComponent<OnTriggerInteraction>();
            });
            return ad;
        }

        [Fact]
        public void RewardedAdShowsAvailabilityPlaysOnClickAndReportsOnce()
        {
            // Availability is set before the scene is built, so the first frame reports the ad as
            // available.
            Vungle.advertAvailable = true;
            var ad = Ad();
            PlayerLoop.Frame();
            Assert.True(ad.onAdAvailable.triggered);
            Assert.False(ad.onAdNotAvailable.triggered);

            UICamera.Click(ad.gameObject);
            // Completion is checked with no frame in between, so it is reported during the click.
            Assert.True(ad.onAdCompleted.triggered);
            Assert.False(ad.onAdNotCompleted.triggered);
            PlayerLoop.Frame();
            // After one play, the next frame's availability check reports no ad.
            Assert.True(ad.onAdNotAvailable.triggered);

            ad.onAdCompleted.ResetTriggerInstant();
            // A second PlayAd after the relay is reset fires neither relay, so the button receives
            // the result of its own play only once.
            JEVungleAds.PlayAd(true, JEVungleAd.typeOfAd.Coins);
            Assert.False(ad.onAdCompleted.triggered || ad.onAdNotCompleted.triggered);
        }

        [Fact]
        public void APartlyWatchedAdIsNotCompleted()
        {
            // The play delegate reports 24 of 30 seconds watched, 80%, which the test expects to
            // count as not completed.
            JEVungleAds.playWindowsVungle = () => JEVungleAds.WindowsVungleAdViewed(24f, 30f);
            var ad = Ad();
            PlayerLoop.Frame();

            UICamera.Click(ad.gameObject);

            Assert.True(ad.onAdNotCompleted.triggered);
            Assert.False(ad.onAdCompleted.triggered);
        }

        static JEAchievementManager Manager()
        {
            // The notification and its three labels are made with their parent's object as the
            // third argument to Make, like challenges under the manager.
            return Make<JEAchievementManager>("achievements", m => m.notification = Make<JEGUIAchievementNotification>("notification", n =>
            {
                n.title = Make<UILabel>("title", null, n.gameObject);
                n.description = Make<UILabel>("description", null, n.gameObject);
                n.coins = Make<UILabel>("coins", null, n.gameObject);
            }, m.gameObject));
        }

        static T Challenge<T>(JEAchievementManager manager, JEAchievementManager.Achievements achievement, Action<T> inspector) where T : JEChallange
        {
            // The object is named after the achievement, and achievement is set before the
            // inspector runs so the inspector can still override it.
            return Make<T>(achievement.ToString(), c => { c.achievement = achievement; inspector(c); }, manager.gameObject);
        }

        /// <summary>Runs a little over the manager's two-second interval: one poll.</summary>
        static void Poll()
        {
            // Sixty-one frames, enough for one check of the challenges.
            PlayerLoop.Run(61);
        }

        static JEChallengeKills Kills(JEAchievementManager manager, JEAchievementManager.Achievements achievement, JEChallengeKills.ActionTypes type, int tag)
        {
            return Challenge<JEChallengeKills>(manager, achievement, c =>
            {
                c.actionType = type;
                c.unitsToCheck.Add(new JETag.JETagSimple { idx = tag });
                // A target of two kills, so one kill shows progress without completing.
                c.achievements.Add(new JEChallengeKills.KillsChallenge { nbrKills = 2 });
            });
        }

        static HealthBase Runner(string name)
        {
            JETDUnit unit = null;
            PlayerLoop.BuildScene(() =>
            {
                var go = new GameObject(name);
                go.AddComponent<HealthBase>();
                unit = go.AddComponent<JETDUnit>();
                // Type 2002 matches the tag the by-unit kill challenge counts.
                unit.unitType = new JETag.JETagSimple { idx = 2002 };
            });
            return unit.GetHealth();
        }

        [Fact]
        public void KillChallengesCountKillsByUnitTypeAndByDamageType()
        {
            // The kill and building tests switch the game to active before making the manager and
            // challenges.
            JESniperAdditiveGameLoading.gameIsActive = true;
            var manager = Manager();
            var byUnit = Kills(manager, JEAchievementManager.Achievements.Kills_All_01, JEChallengeKills.ActionTypes.UnitDeaths, 2002);
            var byFire = Kills(manager, JEAchievementManager.Achievements.Kills_Explosive_11, JEChallengeKills.ActionTypes.DamageGroup, 3001);
            // The rifle's damage type 3001 matches the tag the by-damage challenge counts; the
            // empty muzzle array gives it no muzzle objects.
            var rifle = Make<JEDamageGroup>("rifle", g => { g.damageType = new JETag.JETagSimple { idx = 3001 }; g.damage = 500f; g.muzzlePosition = new GameObject[0]; });
            PlayerLoop.Frame();
            rifle.DealDamage(Runner("first"));
            Poll();
            // One kill is half of each two-kill target, so neither challenge is complete yet.
            Assert.False(byUnit.completed || byFire.completed);

            rifle.DealDamage(Runner("second"));
            Poll();

            // The second kill reaches two for both the unit-type and the damage-type challenge.
            Assert.True(byUnit.completed && byFire.completed);
        }

        [Fact]
        public void BuildingChallengesCountBuildsSellsAndUpgradesOfTheirBuildings()
        {
            JESniperAdditiveGameLoading.gameIsActive = true;
            var manager = Manager();
            // Every building challenge counts tag 4001 with a target of one, and only the action
            // differs.
            JEChallengeBuildings Count(JEAchievementManager.Achievements achievement, JEChallengeBuildings.Actiontype action)
            {
                return Challenge<JEChallengeBuildings>(manager, achievement, c =>
                {
                    c.action = action;
                    c.buildingsToCheck.Add(new JETag.JETagSimple { idx = 4001 });
                    c.achievements.Add(new JEChallengeBuildings.BuildChallenge { nbrTimes = 1 });
                });
            }
            var built = Count(JEAchievementManager.Achievements.Building_Built_22, JEChallengeBuildings.Actiontype.Build);
            var sold = Count(JEAchievementManager.Achievements.Building_Sold_25, JEChallengeBuildings.Actiontype.Sell);
            var upgraded = Count(JEAchievementManager.Achievements.Building_Upgraded_24, JEChallengeBuildings.Actiontype.Upgrade);
            var tower = Make<JEBuilderObject>("tower", b =>
            {
                b.tag = new JETag.JETagSimple { idx = 4001 };
                // With building on start off, the explicit Build is the only build the challenge
                // can count.
                b.buildOnStart = false;
                // Two levels, so Upgrade has a level to move to.
                b.levels = new[] { Level(), Level() };
            });
            PlayerLoop.Frame();

            tower.Build();
            Poll();
            // After the build only the build challenge is complete; selling and upgrading have not
            // happened yet.
            Assert.Equal(new[] { true, false, false }, new[] { built.completed, sold.completed, upgraded.completed });
            tower.Upgrade();
            // Upgrade and Sell happen before a single poll, and both are still counted.
            tower.Sell();
            Poll();

            Assert.True(sold.completed && upgraded.completed);
        }

        static JEBuilderObject.ObjectLevel Level()
        {
            // Empty arrays rather than null for the objects a level switches on and off.
            return new JEBuilderObject.ObjectLevel { activate = new GameObject[0], deactivate = new GameObject[0] };
        }

        [Fact]
        public void TagChallengeCountsTheListedTagsSet()
        {
            var tags = Challenge<JEChallengeTags>(Manager(), JEAchievementManager.Achievements.Turret_Collector_06, c =>
            {
                c.unitsToCheck.AddRange(new[] { new JETag.JETagSimple { idx = 6001 }, new JETag.JETagSimple { idx = 6002 } });
                // The target is two, so both listed tags have to be set.
                c.achievements.Add(new JEChallengeTags.KillsChallenge { nbrKills = 2 });
            });
            PlayerLoop.Frame();
            new JETag.JETagSimple { idx = 6001 }.Set(true);
            Poll();
            // Only 6001 is set, one of two, so the challenge is not complete yet.
            Assert.False(tags.completed);

            new JETag.JETagSimple { idx = 6002 }.Set(true);
            Poll();

            Assert.True(tags.completed);
        }

        [Fact]
        public void TagChallengeOverAllBuildingsSkipsAnEmptySlot()
        {
            var tower = Make<JEBuilderObject>("tower", b => { b.tag = new JETag.JETagSimple { idx = 4001 }; b.levels = new[] { Level() }; });
            // A null entry comes before the tower in the buildings list, so the challenge has to
            // pass over the empty slot.
            Make<JETDBuildingManagerLogic>("buildings", m => m.buildings.AddRange(new[] { null, tower }));
            var collector = Challenge<JEChallengeTags>(Manager(), JEAchievementManager.Achievements.Turret_Collector_06, c =>
            {
                // The challenge is given no tags of its own; with the Buildings action it gathers
                // them from the building manager's list.
                c.actionType = JEChallengeTags.ActionTypes.Buildings;
                c.achievements.Add(new JEChallengeTags.KillsChallenge { nbrKills = 1 });
            });
            PlayerLoop.Frame();
            tower.tag.Set(true);

            Poll();

            Assert.True(collector.completed);
            // Exactly one tag was gathered, the tower's, which shows the null slot was skipped
            // rather than added.
            Assert.Single(collector.unitsToCheck);
        }
    }
}
