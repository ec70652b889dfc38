/*
 * Drives the horizontal level-selection strip, in which every page occupies a 900-unit slot.
 * LoadLevels lays out stage pages with scenery pages between them, and fills itemsToLoad, objects
 * and levels with matching indexes; it must run before LateUpdate reads them. When not touched,
 * LateUpdate snaps the strip to the nearest stage page, creates pages within one slot of the view
 * and destroys pages further away. The class also listens for Unity IAP purchases and unlocks the
 * next infector for each one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using Mivalix.GPS;

namespace Mivalix.PipeInfector
{
	public class LevelSelectionManager : MonoBehaviour, IStoreListener
	{
		/// <summary>
		/// stage −1 marks a scenery page; isDone is passed to the page as its isActive flag.
		/// </summary>
		public struct LoadItem
		{
			public GameObject prefab;
			public int area, stage;
			public bool isDone;
		}
		
		/// <summary>
		/// Slot index of each area's first page, used by SelectStreet.
		/// </summary>
		private int[] areas;
		public List<LevelSelectionLevel> levels = new List<LevelSelectionLevel>();

		public RectTransform root;
		public ScrollRect scrollRect;
		public RectTransform objectsRoot;

        public GameObject[] levelPrefabs, scapePrefabs;
        private List<GameObject> objects = new List<GameObject>();
        private List<LoadItem> itemsToLoad = new List<LoadItem>();

		public Text loadingText, infectionsText, coinsText;
		public GameObject homeButton;
		public Animation messageAnimation;
		public Text messageText;
        public GameObject overlayCanvas, comingSoonCanvas;
		public Animation fadeAnimation;
        public GameObject infectorUnlockPrefab;
        public Canvas canvas;
        public GameObject hand;
        public Image[] streetToggles;
		
		private Canvas fadeCanvas;
        private int lastView = -1;
        private int snapObject = -1;
        private Coroutine scrolling;

		protected void Awake()
		{
			// Products from the default catalog are registered only on Android and iPhone; on
			// other platforms the empty OnInitialized is called once per product instead.
			var builder = StandardPurchasingModule.Instance();
			builder.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;

			var configurationBuilder = ConfigurationBuilder.Instance(builder);
			var catalog = ProductCatalog.LoadDefaultCatalog();
			foreach (var product in catalog.allProducts)
			{
				switch (Application.platform)
				{
					case RuntimePlatform.Android:
						configurationBuilder.AddProduct(product.id, product.type);
						break;
					case RuntimePlatform.IPhonePlayer:
						configurationBuilder.AddProduct(product.id, product.type);
						break;
					default:
						OnInitialized(null, null);
						break;
				}
			}

			UnityPurchasing.Initialize(this, configurationBuilder);
		}

		protected void Start()
		{
			LoadLevels();
			
			// "N0" adds group separators, so 12345 shows as "12,345" under an English culture.
			var golds = PlayerPrefs.GetInt("Golds", Constants.defaultCoinCount);
			coinsText.text = golds.ToString("N0");

			var infects = PlayerPrefs.GetInt("Infection", 0);
			infectionsText.text = infects.ToString();
			
			fadeCanvas = fadeAnimation.GetComponent<Canvas>();
            PlayServicesManager.LogAnalyticsScreen(SceneManager.GetActiveScene().name);
			
			// One-shot flag, reset as soon as the coming-soon canvas is shown.
			if (PlayerPrefs.GetInt("ShowComingSoon", 0) == 1)
			{
				comingSoonCanvas.SetActive(true);
				PlayerPrefs.SetInt("ShowComingSoon", 0);
			}
		}
        /// <summary>
        /// no is one-based; the strip jumps to the first slot of that street and inertia is
        /// cleared.
        /// </summary>
        public void SelectStreet(int no)
        {
            snapObject = areas[no - 1];
            root.anchoredPosition = new Vector2(-snapObject * 900, 0);
            scrollRect.velocity = Vector2.zero;
        }
		public void ShowMessage(string message)
		{
			messageText.text = message;
			messageAnimation.Play();
		}

		public void ToMenu()
		{
			StartCoroutine(GoToMenu());
		}

		/// <summary>
		/// Starts the fade, then loads Menu half a second later.
		/// </summary>
		private IEnumerator GoToMenu()
		{
			fadeAnimation.CrossFade("FadeIn");
			yield return new WaitForSeconds(0.5f);
			SceneManager.LoadSceneAsync("Menu");
		}

        private void LoadLevels()
        {               
            areas = new int[Constants.stageCountsInAreas.Length];
            var offset = 0;
            var previousDone = true;
            for (var i = 0; i < Constants.stageCountsInAreas.Length; i++)
            {                
                areas[i] = offset;
                for (var j = 0; j < Constants.stageCountsInAreas[i]; j++)
                {
                    var item = new LoadItem();
                    item.prefab = levelPrefabs[i];
                    item.area = i;
                    item.stage = j;
                    // The first stage overall is always done; each later stage takes whether the
                    // stage before it has a Stars entry (default −1 means never finished).
                    item.isDone = previousDone;
                    itemsToLoad.Add(item);
                    objects.Add(null);
					levels.Add(null);
					offset += 1;
                    previousDone = PlayerPrefs.GetInt("Stars" + (i + 1) + "-" + (j + 1), -1) >= 0;
					
					// snapObject points to the slot after the finished stage, so the view starts
					// at the first unfinished stage or the scenery before it.
					if (previousDone)
					{
						snapObject = offset;
						root.anchoredPosition = new Vector2(-snapObject * 900, 0);
					}

					// Scenery is inserted by fixed arithmetic on offset; after stage 2 (offset 2),
					// 42 % 13 = 3 adds scenery at slot 2.
					if ((offset * 21) % 13 < 7)
                    {
						var propIndex = offset % scapePrefabs.Length;
                        item = new LoadItem();
                        item.prefab = scapePrefabs[propIndex];
                        item.area = i;
                        item.stage = -1;
                        item.isDone = true;
                        itemsToLoad.Add(item);
                        objects.Add(null);
						levels.Add(null);
						offset += 1;
                    }
                    // Checked on the updated offset, so in that case 69 % 17 = 1 adds a second
                    // scenery page at slot 3 and offset becomes 4.
                    if ((offset * 23) % 17 < 3)
                    {
						var propIndex = (offset + 9) % scapePrefabs.Length;
                        item = new LoadItem();
                        item.prefab = scapePrefabs[propIndex];
                        item.area = i;
                        item.stage = -1;
                        item.isDone = true;
                        itemsToLoad.Add(item);
                        objects.Add(null);
						levels.Add(null);
						offset += 1;
                    }
                }
            }
            // The content width equals slot count × 900.
            root.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, offset * 900);
        }

        protected void LateUpdate()
        {
            if (!Input.GetMouseButton(0))
            {
                // Searches up to two slots from the nearest slot for a stage page, checking the
                // right side before the left.
                var view = Mathf.Clamp(Mathf.RoundToInt(-root.anchoredPosition.x / 900), 0, objects.Count - 1);
                for (var i = 0; i < 3; i++)
                {
                    if(view + i < itemsToLoad.Count && itemsToLoad[view + i].stage >= 0)
                    {
                        snapObject = view + i;
                        break;
                    }
                    if(itemsToLoad[view - i].stage >= 0)
                    {
                        snapObject = view - i;
                        break;
                    }
                }

                if (snapObject >= 0)
                {
                    var targetX = -snapObject * 900;
                    // The gap is clamped to ±70, so far targets are approached 70 units per frame
                    // at most.
                    var distance = Mathf.Clamp(targetX - root.anchoredPosition.x, -70f, 70f);
                    var absDist = Mathf.Abs(distance);
                    if (absDist > 5)
                    {
                        // Step = 20000 / distance ÷ max(speed, 1) × 1000/60, clamped to the gap.
                        // At distance 70 with no inertia this gives about 4762, clamped to 70. At
                        // a scroll speed of 10000 it gives about 0.48, so the snap yields while
                        // the drag still moves.
                        root.anchoredPosition += Mathf.Clamp((20000 / distance) / Mathf.Max(scrollRect.velocity.magnitude, 1f) * (1f / 60f) * 1000, -absDist, absDist) * Vector2.right;
                    }
                    else
                    {
                        // Within 5 units it lands exactly on the slot and kills inertia.
                        scrollRect.velocity = Vector2.zero;
                        root.anchoredPosition = new Vector2(-snapObject * 900, 0);
                    }
                }
            } else {
                // The first press removes the hand hint.
                if(hand != null){
                    Destroy(hand);
                    hand = null;
                }
            }

            var currentView = Mathf.Clamp(Mathf.RoundToInt(-root.anchoredPosition.x / 900), 0, objects.Count - 1);

            if (currentView != lastView)
            {
                // Scans five slots each side. Pages within one slot are created and others are
                // destroyed. Unity's == null is true for destroyed objects, so they are recreated
                // when they come back into range.
                for (var i = Mathf.Max(0, currentView - 5); i < Mathf.Min(objects.Count, currentView + 6); i++)
                {
                    var visible = i >= currentView - 1 && i <= currentView + 1;
                    var go = objects[i];
                    if (visible && go == null)
                    {
                        var item = itemsToLoad[i];
                        go = Instantiate(item.prefab, objectsRoot);
                        // New pages go to the front when scrolling left and to the back when
                        // scrolling right.
                        if (currentView < lastView)
                            go.transform.SetAsFirstSibling();
                        else
                            go.transform.SetAsLastSibling();
                        var level = go.GetComponent<LevelSelectionLevel>();
                        // The page gets zero-based area and stage and turns them one-based itself.
                        level.Initialize(item.area, item.stage, item.isDone, this);
                        go.transform.localScale = Vector3.one;
                        var rt = go.GetComponent<RectTransform>();
                        rt.anchoredPosition = new Vector3(i * 900, 0, 0);
                        // Stretches the page to full height, anchored to the left edge at i × 900.
                        rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 0);
                        rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, 0);
                        rt.anchorMin = new Vector2(0, 0);
                        rt.anchorMax = new Vector2(0, 1);
                        objects[i] = go;
                        if (levels[i] == null)
                            levels[i] = go.GetComponent<LevelSelectionLevel>();
                        fadeCanvas.sortingOrder = 2;
                    }
                    if (!visible)
                    {
                        Destroy(go);
                    }
                }
                lastView = currentView;
            }
            // The page's area field is one-based, so only that street's toggle is shown.
            var areaIndex = levels[currentView].area - 1;
            for (var i = 0; i < streetToggles.Length; i++) streetToggles[i].enabled = i == areaIndex;
        }
		
		public void PurchaseInfector()
		{
			// Each call adds one to the unlock count, whatever the current value.
			PlayerPrefs.SetInt("Unlock", PlayerPrefs.GetInt("Unlock", 0) + 1);
			StartCoroutine(ShowUnlockAnimation());
            PlayServicesManager.CompleteAchievement(PlayServicesManager.Achievements.LOOK_AT_THAT);
		}

        private IEnumerator ShowUnlockAnimation()
        {
            yield return new WaitForSeconds(1f);

            var unlock = Instantiate(infectorUnlockPrefab, canvas.transform);
            // Read after the increment, so Unlock = 1 shows "Infector02Idle".
            var currentInfector = PlayerPrefs.GetInt("Unlock", 0) + 1;
            unlock.transform.localScale = Vector3.one;
            unlock.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
            unlock.transform.FindChild("Infector").GetComponent<Spine.Unity.SkeletonGraphic>().AnimationState.SetAnimation(0, "Infector0" +  currentInfector + "Idle", true);
            Destroy(unlock, 3);

            yield return new WaitForSeconds(3f);

            // Clears pages within two slots, and resetting lastView makes LateUpdate rebuild them
            // with the new unlock state.
            var view = Mathf.RoundToInt(-root.anchoredPosition.x / 900);
            for (var i = Mathf.Max(0, view - 2); i < Mathf.Min(objects.Count, view + 3); i++)
            {
                var go = objects[i];
                if (go != null)
                {
                    Destroy(go);
                }
                objects[i] = null;
            }
            lastView = -1;
        }
public void OnInitializeFailed(InitializationFailureReason error)
		{
		}

		/// <summary>
		/// Every processed purchase counts as an infector unlock and is completed at once.
		/// </summary>
		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
		{
			PurchaseInfector();
			return PurchaseProcessingResult.Complete;
		}

		public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
		{
		}

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
		}

        /// <summary>
        /// Moves to the next stage page, skipping scenery; if none is left, snapObject stops at the
        /// last slot without scrolling.
        /// </summary>
        public void NextLevel()
        {
            while (snapObject < itemsToLoad.Count - 1)
            {
                snapObject += 1;
                if(itemsToLoad[snapObject].stage >= 0)
                {
                    if (scrolling != null) StopCoroutine(scrolling);
                    scrolling = StartCoroutine(ScrollToView(root.anchoredPosition, new Vector2(-snapObject * 900, 0)));
                    break;
                }
            }
        }
        public void PrevLevel()
        {
            while (snapObject > 0)
            {
                snapObject -= 1;
                if(itemsToLoad[snapObject].stage >= 0)
                {
                    if (scrolling != null) StopCoroutine(scrolling);
                    scrolling = StartCoroutine(ScrollToView(root.anchoredPosition, new Vector2(-snapObject * 900, 0)));
                    break;
                }
            }
        }

        /// <summary>
        /// Interpolates linearly over 0.25 s and zeroes inertia each frame; the loop can end short
        /// of the target, and the LateUpdate snap settles it.
        /// </summary>
        private IEnumerator ScrollToView(Vector2 fromPosition, Vector2 toPosition)
        {
            var time = Time.time;
            var duration = 0.25f;
            while (Time.time < time + duration)
            {
                var phase = Mathf.Clamp01((Time.time - time) / duration);
                root.anchoredPosition = Vector2.Lerp(fromPosition, toPosition, phase);
                scrollRect.velocity = Vector2.zero;
                yield return null;
            }
        }
	}
}
