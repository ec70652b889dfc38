using System.Collections.Generic;
using System.Globalization;
using Mivalix.Ads;
using Mivalix.PipeInfector;
using UnityEngine;
using UnityEngine.UI;
using B = Example.Build;

namespace Example
{
    /// <summary> The menu: ads (interstitial, rewarded, cross-promotion banner), the shop, UI clouds, the way to level selection. </summary>
    public static class MenuScene
    {
        /// <summary> The ad server stand-in, one per process, set as the proxy before anything fetches. </summary>
        public static readonly AdServerStub.AdServer server = new AdServerStub.AdServer();
        static readonly List<string> log = new List<string>();
        static readonly float[] prices = { 800, 900, 300, 400, 200, 250, 250, 500 };
        static readonly string[] titles = { "Booster pack", "Double coins", "Toolboxes", "Auto resolve", "Hint", "Pause", "Slow motion", "Revive" };

        static MenuScene()
        {
            System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy("http://127.0.0.1:" + server.Port);
            AdManager.OnInterstitialLoaded += () => log.Add("interstitial loaded");
            AdManager.OnInterstitialFailedToLoad += () => log.Add("interstitial failed");
            AdManager.OnAdPreShown += () => log.Add("ad pre-shown");
            AdManager.OnRewardAdFecthed += (type, amount) => log.Add("reward fetched " + type + " " + N(amount));
            AdManager.OnRewardAdComplete += (type, amount) => log.Add("reward complete " + type + " " + N(amount));
            AdManager.OnRewardAdFailedToFetch += () => log.Add("reward failed");
            Commands.scene["ad"] = Ad;
        }

        static string N(float f) => f.ToString(CultureInfo.InvariantCulture);

        /// <summary> What the menu's ad buttons call, then one frame; answers the ad events since the last ad command
        /// ("ad log" only answers them, with what the ad server got). </summary>
        static string Ad(string[] a)
        {
            if (a[1] == "interstitial" && a[2] == "load") AdManager.LoadInterstitialAd();
            else if (a[1] == "interstitial" && a[2] == "show") AdManager.ShowInterstitial();
            else if (a[1] == "reward" && a[2] == "load") AdManager.LoadRewardAd(a[3], float.Parse(a[4], CultureInfo.InvariantCulture));
            else if (a[1] == "reward" && a[2] == "show") AdManager.ShowRewarded(a[3]);
            else if (a[1] != "log") return "bad command: " + Commands.Help;
            Engine.Frame();
            log.Add("isAdShown " + AdManager.isAdShown);
            if (a[1] == "log")
                lock (server.LoggedClicks) log.Add("ad server: " + server.AdRequests + " ad requests, clicks " + string.Join(" ", server.LoggedClicks));
            var output = string.Join("\n", log);
            log.Clear();
            return output;
        }

        public static void Build()
        {
            log.Clear();
            new GameObject("AdManager", typeof(AdManager));
            var canvas = B.Canvas();
            B.EventSystem();

            var clouds = B.Add<CloudsVerticalMove>("Clouds", canvas);
            clouds.clouds = new RectTransform[3];
            for (int i = 0; i < 3; i++)
            {
                var cloud = B.Image("Cloud" + i, clouds.transform, 300 + 500 * i, 560 + 60 * (i % 2), 260, 110);
                cloud.raycastTarget = false;
                clouds.clouds[i] = cloud.rectTransform;
            }

            var ads = B.Add<AdNetAds>("AdNetAds", canvas);
            ads.appName = "menu";

            var shop = B.Add<PurchaseManager>("Shop", canvas);
            for (var type = InAppType.BOOSTER_PACK; type <= InAppType.REVIVE_BOOSTER; type++)
                Item(shop.transform, type, 100 + 200 * (int)type, 350);

            B.Add<MenuHost>("MenuHost", canvas).coins = B.Text("Coins", canvas, 1450, 850, 200, 60);
            var loader = B.Add<SceneLoader>("SceneLoader", canvas);
            B.Text("PlayLabel", B.Button("Play", canvas, 800, 110, 300, 100, loader, "Load", "LevelSelection").transform, 0, 0, 300, 100, "Play");
            B.Text("HideLabel", B.Button("HideBanner", canvas, 1300, 110, 180, 80, ads, "ToggleVisibility", "false").transform, 0, 0, 180, 80, "Hide ad");
            B.Text("ShowLabel", B.Button("ShowBanner", canvas, 1500, 110, 180, 80, ads, "ToggleVisibility", "true").transform, 0, 0, 180, 80, "Show ad");
        }

        /// <summary> A shop entry as the prefab holds it: image with its change animation, check, title, info, the count
        /// under its badge, and a buy button with its Price text. </summary>
        static void Item(Transform shop, InAppType type, float x, float y)
        {
            var item = B.Add<InAppPurchaseItem>(type.ToString(), shop, x, y);
            var t = item.transform;
            item.type = type;
            item.inAppMoneyType = InAppMoneyType.GAME_MONEY;
            item.price = prices[(int)type];
            item.showAmount = type != InAppType.BOOSTER_PACK; // UpdateAmount has no count for the pack
            item.image = B.Image(type + "_Image", t, 0, 60, 120, 120);
            item.image.gameObject.AddComponent<Animation>().clip = "CountChanged";
            item.check = B.Image(type + "_Check", t, 50, 110, 40, 40);
            item.check.color = new Color(1, 1, 1, 0);
            item.title = B.Text(type + "_Title", t, 0, 150, 190, 40, titles[(int)type]);
            item.info = B.Text(type + "_Info", t, 0, -20, 190, 60, type == InAppType.DOUBLE_COINS ? "Doubles coins won" : type == 0 ? "+1 each booster" : "+1");
            item.amountText = B.Text(type + "_Count", B.Image(type + "_Badge", t, 50, 20, 50, 40).transform, 0, 0, 50, 40);
            item.buyButton = B.Button(type + "_Buy", t, 0, -80, 160, 60, item, "Purchase");
            B.Text("Price", item.buyButton.transform, 0, 0, 160, 60);
        }

        /// <summary> The host's part of the menu: notes the device pausing and resuming the app, and shows the coins
        /// (the counter's script is not in the game's folder). </summary>
        public class MenuHost : MonoBehaviour
        {
            public Text coins;

            void OnApplicationPause(bool paused) => log.Add(paused ? "app paused" : "app resumed");

            void LateUpdate() => coins.text = "Coins " + PlayerPrefs.GetInt("Golds", Constants.defaultCoinCount);
        }
    }
}
