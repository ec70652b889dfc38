/*
 * Builds the level selection screen around a LevelSelectionManager on the canvas. A
 * horizontal-only scroll street shows five stage slots and one scenery prefab. An overlay holds
 * the previous, next, street and performance buttons. There are counters and a message, and a
 * performances panel with five area rows. The loading, coming-soon and fade objects sit on the
 * canvas as well. Card builds either the scenery prefab or the stage prefab, with its purchase
 * panel and start button.
 */
using System.Linq;
using Mivalix.PipeInfector;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using B = Example.Build;

namespace Example
{
    /// <summary> The street of stages and scenery, its overlay and the performances panel. </summary>
    public static class LevelSelectionScene
    {
        public static void Build()
        {
            var canvas = B.Canvas();
            var m = canvas.gameObject.AddComponent<LevelSelectionManager>();
            m.canvas = canvas.GetComponent<Canvas>();
            var scroll = m.scrollRect = B.Image("Scroll", canvas, 800, 450, 1600, 900).gameObject.AddComponent<ScrollRect>();
            // With vertical scrolling off, the street scrolls only sideways.
            scroll.vertical = false;
            // The device's view is one card wide.
            scroll.viewport = R("Viewport", scroll.transform);
            // The viewport is 900 wide inside the 1600-wide scroll image.
            scroll.viewport.sizeDelta = new Vector2(900, 900);
            m.root = scroll.content = R("Root", scroll.viewport);
            m.objectsRoot = R("Objects", m.root);
            // Card runs once, and Repeat puts that same prefab into all five stage slots.
            m.levelPrefabs = Enumerable.Repeat(Card("Card", false), 5).ToArray();
            m.scapePrefabs = new[] { Card("Scenery", true) };
            // The Infector graphic is a child of InfectorUnlock, and that parent is what becomes
            // the prefab.
            m.infectorUnlockPrefab = B.Prefab(B.Add<SkeletonGraphic>("Infector", R("InfectorUnlock", null)).transform.parent.gameObject);

            var overlay = R("Overlay", canvas);
            m.overlayCanvas = overlay.gameObject;
            B.Button("Prev", overlay, 80, 450, 120, 160, m, "PrevLevel");
            B.Button("Next", overlay, 1520, 450, 120, 160, m, "NextLevel");
            m.streetToggles = new Image[5];
            for (int i = 1; i <= 5; i++)
                m.streetToggles[i - 1] = B.Image("Toggle" + i, B.Button("Street" + i, overlay, 440 + i * 120, 40, 100, 60, m, "SelectStreet", i + "").transform, 0, 0, 100, 60);
            m.hand = B.Image("Hand", overlay, 1010, 170, 100, 100).gameObject;
            m.homeButton = B.Button("Home", canvas, 80, 840, 100, 100, m, "ToMenu").gameObject;
            // Each counter is a text child set 20 pixels right inside its badge image.
            m.coinsText = B.Text("CoinsText", B.Image("Coins", canvas, 1150, 850, 220, 70).transform, 20, 0);
            m.infectionsText = B.Text("InfectionsText", B.Image("Infections", canvas, 1420, 850, 220, 70).transform, 20, 0);
            m.messageAnimation = B.Add<Animation>("Message", canvas, 800, 650);
            m.messageText = B.Text("MessageText", m.messageAnimation.transform, 0, 0, 900, 120);
            m.loadingText = B.Text("Loading", canvas, 800, 450, text: "LOADING...");
            // The loading text starts hidden.
            m.loadingText.gameObject.SetActive(false);

            var perf = B.Image("Performances", canvas, 800, 450, 1400, 800).gameObject.AddComponent<FillPerformances>();
            perf.manager = m;
            var items = perf.items = new GameObject[10];
            Text[] b = perf.buildingTexts = new Text[5], s = perf.starTexts = new Text[5], n = perf.infectionTexts = new Text[5];
            // Rows run from y 240 down in steps of 120 to -240.
            for (int i = 0, y = 240; i < 5; i++, y -= 120)
            {
                var k = i + 1;
                var row = R("Area" + k, perf.transform, y);
                items[i] = row.gameObject;
                b[i] = B.Text("Buildings" + k, row, -300, 0);
                s[i] = B.Text("Stars" + k, row, 0, 0);
                n[i] = B.Text("Infected" + k, row, 300, 0);
                // items holds the five area rows at 0 to 4 and their Locked overlays at 5 to 9,
                // each overlay at the same y as its row.
                items[5 + i] = B.Image("Locked" + k, perf.transform, 0, y, 1200, 100).gameObject;
            }
            B.Button("Close", perf.transform, 650, 350, 80, 80, perf.gameObject, "SetActive", "false");
            perf.gameObject.SetActive(false);
            // Performance first shows the panel and then calls UpdateStats; Close only hides the
            // panel.
            B.Button("Performance", overlay, 1520, 700, 120, 100, perf.gameObject, "SetActive", "true").onClick.AddPersistentListener(perf, "UpdateStats");

            m.comingSoonCanvas = B.Text("ComingSoon", canvas, 800, 600, text: "COMING SOON").gameObject;
            m.comingSoonCanvas.SetActive(false);
            (m.fadeAnimation = B.Add<Animation>("Fade", canvas)).gameObject.AddComponent<Canvas>();
            B.EventSystem();
        }

        /// <summary>
        /// An empty object at x 0 and the given y, returned as its RectTransform.
        /// </summary>
        static RectTransform R(string name, Transform parent, float y = 0) => (RectTransform)B.Object(name, parent, 0, y).transform;

        /// <summary>
        /// The sprites are name1 to name5, cached by name, so every card using the same name shares
        /// them.
        /// </summary>
        static Sprite[] Five(string name) => Enumerable.Range(1, 5).Select(i => B.Sprite(name + i)).ToArray();

        /// <summary>
        /// Red is v, green runs 0, 0.25, 0.5, 0.75, 1, and blue is 1 - v. For example, Colors(0.2f)
        /// at i = 2 gives (0.2, 0.5, 0.8).
        /// </summary>
        static Color[] Colors(float v) => Enumerable.Range(0, 5).Select(i => new Color(v, i / 4f, 1 - v)).ToArray();

        /// <summary> A 900-wide slot of the street: a stage card or scenery. </summary>
        static GameObject Card(string name, bool fill)
        {
            var c = B.Object(name, null, 0, 0, typeof(Animation)).AddComponent<LevelSelectionLevel>();
            var t = c.transform;
            c.isFill = fill;
            c.areaBackgrounds = Five("Background");
            c.areaLandscapes = Five("Landscape");
            c.areaRoads = Five("Road");
            c.background = B.Image("Background", t, 0, 0, 900, 900);
            c.landscape = B.Image("Landscape", t, 0, 100, 900, 300);
            c.road = B.Image("Road", t, 0, -350, 900, 200);
            // The scenery path returns here, so its card never gets the stage fields below.
            if (fill)
            {
                c.areaClouds = Five("Cloud");
                // The fields share one array each: two for trees and three for props.
                c.areaTrees1 = c.areaTrees2 = Five("Tree");
                c.areaProps1 = c.areaProps2 = c.areaProps3 = Five("Prop");
                c.clouds = new[] { B.Image("Cloud", t, -150, 350, 300, 120) };
                c.trees = new[] { B.Image("Tree", t, -250, -100, 200, 300) };
                c.props = new[] { B.Image("Prop", t, 200, -250, 100, 100) };
                return B.Prefab(c.gameObject);
            }
            c.pipes = Five("Pipe");
            c.pipe = B.Image("Pipe", t, 250, -150, 80, 200);
            c.buildingRoot = R("Building", t, -100);
            c.propsRoot = R("Props", t, -100);
            c.levelNameText = B.Text("Name", t, 0, 390);
            c.infectionCounter = B.Text("Counter", t, 0, 320);
            c.stars = B.Add<SkeletonGraphic>("Stars", t, 0, 250);
            // The dark background colours and the infector colours are the same array.
            c.backDarkColors = c.infectorColors = Colors(0.2f);
            c.backLightColors = Colors(0.8f);
            c.darkColorImages = new[] { c.road };
            c.lightColorImages = new[] { c.landscape };
            var panel = R("Purchase", t);
            c.purchasePanel = panel.gameObject;
            c.purchaseBackground = B.Image("PurchaseBack", panel, 0, 20, 700, 360);
            c.youNeedText = B.Text("YouNeed", panel, 100, 100, 400, 120);
            c.purchaseInfectorGhost = B.Add<SkeletonGraphic>("Ghost", panel, -200, 50);
            c.purchaseButton = B.Image("Unlock", panel, 100, -60, 300, 100).gameObject.AddComponent<CanvasGroup>();
            // The unlock image gets a Button and an IAPButton; a completed purchase calls
            // PurchaseInfector on the card.
            var unlock = c.purchaseButton.gameObject.AddComponent<Button>().gameObject.AddComponent<IAPButton>();
            unlock.productId = "com.mivalix.pipeinfector.unlock_infector";
            unlock.onPurchaseComplete.AddPersistentListener(c, "PurchaseInfector");
            // The purchase panel starts hidden.
            panel.gameObject.SetActive(false);
            c.startButton = B.Add<SkeletonGraphic>("Start", t, 0, -280);
            B.Size(c.startButton, 300, 120);
            // Clicking the start skeleton calls StartGame on the card.
            c.startButton.gameObject.AddComponent<Button>().onClick.AddPersistentListener(c, "StartGame");
            c.startSound = B.Clip("Start");
            c.rejectSound = B.Clip("Reject");
            return B.Prefab(c.gameObject);
        }
    }
}
