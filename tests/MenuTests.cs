/*
 * Drives the menu scene through a test host and checks its shop, ads, banner and decoration. Each
 * test loads the Menu scene with seeded PlayerPrefs values. It then acts by sending text commands
 * to Host.Run or by advancing frames with Engine. It asserts on stored PlayerPrefs, UI component
 * state and the command output. Time is counted as 60 frames per second, so a wait of N seconds is
 * N * 60 frames.
 */
using System.IO;
using System.Linq;
using Example;
using GoogleMobileAds.Api;
using Mivalix.Ads;
using Mivalix.PipeInfector;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary> The menu's jobs. Ad timing is static for the process, so the ad tests first let any earlier cooldown pass. </summary>
    public class MenuTests
    {
        /// <summary>
        /// Finds the shop item by the enum member's name, so its scene object must be named exactly
        /// like the member, e.g. TOOLBOX_PACK.
        /// </summary>
        static InAppPurchaseItem Item(InAppType type) => Host.Find<InAppPurchaseItem>(type.ToString());

        static string Touch(string name)
        {
            // The int casts truncate the object's position, so the touch lands on whole
            // coordinates; the host's reply to the touch is returned.
            var p = Engine.Find(name).transform.position;
            return Host.Run("touch " + (int)p.x + " " + (int)p.y);
        }

        /// <summary>
        /// Buy buttons are named after the type plus _Buy, e.g. DOUBLE_COINS_Buy.
        /// </summary>
        static void Buy(InAppType type) => Touch(type + "_Buy");

        [Fact]
        public void ShopShowsStoredCountsAndOwnedDoubleCoins()
        {
            Host.Load("Menu", ("ToolBox", 3));
            Assert.Equal("3", Item(InAppType.TOOLBOX_PACK).amountText.text);
            // Hints is not seeded yet shows 1, so an unset count displays as 1.
            Assert.Equal("1", Item(InAppType.HINT_BOOSTER).amountText.text);
            Assert.Equal(0, Item(InAppType.DOUBLE_COINS).amount);
            Assert.True(Item(InAppType.DOUBLE_COINS).buyButton.interactable);

            Host.Load("Menu", ("CoinBooster", 1));
            var coins = Item(InAppType.DOUBLE_COINS);
            // With CoinBooster set, double coins counts as owned: its buy image is greyed to 0.5
            // and its check is fully opaque.
            Assert.Contains("DOUBLE_COINS_Buy: image DOUBLE_COINS_Buy RGBA(0.5, 0.5, 0.5, 1)", Host.Run("show"));
            Assert.Equal(1f, coins.check.color.a);
            Buy(InAppType.DOUBLE_COINS);
            // Tapping buy on an owned item spends nothing, so Golds stays unset.
            Assert.False(PlayerPrefs.HasKey("Golds"));
        }

        [Fact]
        public void BuyingTakesThePriceAndAddsOneUnlessCoinsAreShort()
        {
            Host.Load("Menu", ("Golds", 500));
            Buy(InAppType.TOOLBOX_PACK);
            // TOOLBOX_PACK costs 300, and the count starts from the default of 1, so one purchase
            // gives 2.
            Assert.Equal(500 - 300, PlayerPrefs.GetInt("Golds"));
            Assert.Equal(2, PlayerPrefs.GetInt("ToolBox"));
            Assert.Contains("TOOLBOX_PACK_Count: text \"2\"", Host.Run("show"));
            Assert.True(Item(InAppType.TOOLBOX_PACK).image.GetComponent<Animation>().isPlaying);

            // The remaining 200 coins are short of the revive price, so no count is stored and no
            // purchase animation plays.
            Buy(InAppType.REVIVE_BOOSTER);
            Assert.Equal(200, PlayerPrefs.GetInt("Golds"));
            Assert.False(PlayerPrefs.HasKey("PaidRevives"));
            Assert.False(Item(InAppType.REVIVE_BOOSTER).image.GetComponent<Animation>().isPlaying);
        }

        [Fact]
        public void PackAddsOneToEachBoosterAndDoubleCoinsIsBoughtOnce()
        {
            Host.Load("Menu", ("Golds", 5000), ("Hints", 4));
            Buy(InAppType.BOOSTER_PACK);
            // Each booster goes up by one: unset keys from 1 to 2, Hints from 4 to 5.
            // ROSOLVE_BOOSTER pairs with the AutoResolve key.
            Assert.Equal(new[] { 2, 5, 2, 2, 2 }, new[] { "AutoResolve", "Hints", "Pause", "SlowMotion", "PaidRevives" }.Select(k => PlayerPrefs.GetInt(k)));
            Assert.Equal(new[] { "2", "5", "2", "2", "2" }, new[] { InAppType.ROSOLVE_BOOSTER, InAppType.HINT_BOOSTER, InAppType.PAUSE_BOOSTER, InAppType.SLOW_MOTION_BOOSTER, InAppType.REVIVE_BOOSTER }.Select(t => Item(t).amountText.text));
            Buy(InAppType.DOUBLE_COINS);
            Buy(InAppType.DOUBLE_COINS);
            Assert.Equal(1, PlayerPrefs.GetInt("CoinBooster"));
            // The second double coins purchase is refused, so only one 900 charge follows the 800
            // pack: 5000 - 800 - 900 = 3300.
            Assert.Equal(5000 - 800 - 900, PlayerPrefs.GetInt("Golds"));
            Assert.False(Item(InAppType.DOUBLE_COINS).buyButton.interactable);
        }

        [Fact]
        public void InterstitialPausesTheAppAndWaits120sFromItsClose()
        {
            Host.Load("Menu");
            // Waiting 121 s first clears any interstitial cooldown left over from an earlier test.
            Engine.Frames(121 * 60);
            Assert.Contains("interstitial loaded", Host.Run("ad interstitial load"));
            // Showing the ad pauses the app and sets AdManager.isAdShown until the ad has run for
            // AdNetwork.AdSeconds.
            Assert.Contains("ad pre-shown\napp paused\nisAdShown True", Host.Run("ad interstitial show"));
            Engine.Frames((int)(AdNetwork.AdSeconds * 60));
            Assert.False(AdManager.isAdShown);
            Assert.Contains("app resumed", Host.Run("ad log"));

            Assert.DoesNotContain("failed", Host.Run("ad interstitial load")); // a new one after the shown one
            Engine.Frames(117 * 60); // past 120 s from the show, not from the close
            Assert.DoesNotContain("loaded", Host.Run("ad interstitial load"));
            // Four more seconds make 121 s since the close, which is past the cooldown.
            Engine.Frames(4 * 60);
            Assert.Contains("interstitial loaded", Host.Run("ad interstitial load"));
        }

        [Fact]
        public void RewardReportsShownTypeAndLoadedAmountAndWaits60sFromTheReward()
        {
            Host.Load("Menu");
            Engine.Frames(61 * 60);
            Assert.Contains("reward fetched coins 200", Host.Run("ad reward load coins 200"));
            // The load names coins and the show names gems, and completion reports the shown type
            // with the loaded amount: gems 200.
            Assert.Contains("ad pre-shown", Host.Run("ad reward show gems"));
            Assert.True(AdManager.isAdShown);
            Engine.Frames((int)(AdNetwork.AdSeconds * 60));
            Assert.Contains("reward complete gems 200", Host.Run("ad log"));

            AdNetwork.NoFill = true;
            var failed = Host.Run("ad reward load coins 50");
            // NoFill is reset straight after the load so that later loads are not refused.
            AdNetwork.NoFill = false;
            Assert.Contains("reward failed", failed);

            Host.Run("ad reward load coins 50");
            Engine.Frames(57 * 60); // past 60 s from the show, not from the reward
            Assert.DoesNotContain("fetched", Host.Run("ad reward load hints 3"));
            // 57 + 4 = 61 s, which is past the 60 s wait.
            Engine.Frames(4 * 60);
            Assert.Contains("reward fetched hints 3", Host.Run("ad reward load hints 3"));
        }

        [Fact]
        public void BannerFetchesOnceCachesRotatesFadesAndLogsClicks()
        {
            var server = MenuScene.server;
            // The server is shared, so the request count is read first and later checks are
            // relative to it.
            int requests = server.AdRequests;
            Host.Load("Menu");
            Assert.Contains("coords (x:0, y:0.75", Host.Run("frames 60", "show"));
            Assert.Equal(requests + 1, server.AdRequests);
            // One fetch stores the ad both as a file under DataPath and as text in PlayerPrefs.
            Assert.True(File.Exists(Path.Combine(Host.DataPath, "adnetad_menu.dat")));
            Assert.Contains("<url>http://ads.example/app/menu</url>", PlayerPrefs.GetString("AdNetAdData_menu"));
            // Between the two checks the texture coords move from y 0.75 to 0.5.
            Assert.Contains("gui: texture 512x128 at (x:378, y:26, w:844, h:211) coords (x:0, y:0.5,", Host.Run("frames 240", "show"));

            Assert.Contains("opened url: http://ads.example/app/menu", Host.Run("touch 800 769", "show"));
            // LoggedClicks is locked because the server may be writing to it while it is read.
            lock (server.LoggedClicks) Assert.Equal((requests + 1).ToString(), server.LoggedClicks.Last());
            Touch("HideBanner");
            Assert.DoesNotContain("gui:", Host.Run("frames 120", "show"));

            Example.Scenes.Start("Menu");
            Assert.Contains("gui: texture 512x128", Host.Run("frames 10", "show"));
            // The restarted scene shows the banner within 10 frames without a new request.
            Assert.Equal(requests + 1, server.AdRequests);
        }

        [Fact]
        public void UiCloudsSwayAroundTheirStart()
        {
            Host.Load("Menu");
            var cloud = Host.Find<RectTransform>("Cloud1");
            float y = cloud.localPosition.y, min = float.MaxValue, max = float.MinValue;
            // Tracks the lowest and highest x over 20 s of frames while y must stay fixed.
            for (int i = 0; i < 20 * 60; i++)
            {
                Engine.Frame();
                min = Mathf.Min(min, cloud.localPosition.x);
                max = Mathf.Max(max, cloud.localPosition.x);
                Assert.Equal(y, cloud.localPosition.y);
            }
            // The sway spans about 100 units and is centred on x 800, to zero decimal places.
            Assert.InRange(max - min, 99.9f, 100.01f);
            Assert.Equal(800, (min + max) / 2, 0);
        }
    }
}
