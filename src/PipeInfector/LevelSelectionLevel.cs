/*
 * One page of the level-selection strip, set up by LevelSelectionManager through Initialize. A
 * non-fill page reads progress from PlayerPrefs to decide whether its area's pack is available,
 * and shows a purchase panel if it is not. It then builds a building preview from cached XML level
 * data and cached prefabs. A fill page only picks scenery sprites. StartGame either runs
 * LoadScene, which hides the manager's UI, stores Area and Stage and loads the Game scene, or
 * plays a locked animation and a reject sound.
 */
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Mivalix.PipeInfector
{
	public class LevelSelectionLevel : MonoBehaviour
	{
        [HideInInspector]
        private LevelSelectionManager manager;
        
        public Color[] areaColors;
		public Sprite[] areaBackgrounds, areaLandscapes, areaRoads, pipes, areaClouds, areaTrees1, areaTrees2, areaProps1, areaProps2, areaProps3;
		public Image background, landscape, road, pipe;
		public Image[] clouds, trees, props;
		public RectTransform buildingRoot, propsRoot;
		public SkeletonGraphic startButton, stars;
        public Text levelNameText, infectionCounter;
        public bool isFill;
        public Color[] backDarkColors, backLightColors;
        public Image[] darkColorImages, lightColorImages;

        public GameObject purchasePanel;

        public Text youNeedText;
        public Color[] infectorColors;
		public Material overrideMaterial;
		public Image purchaseBackground;
        public CanvasGroup purchaseButton;

        [HideInInspector]
        public int area, stage;
		public SkeletonGraphic purchaseInfectorGhost;

        private float cellSize = 125f;
        private bool isPackAvailable = true;
		private bool isReadyToPlay = true;

		public AudioClip startSound;
		public AudioClip rejectSound;
		
        /// <summary>
        /// Both caches are static and keyed by resource path, so every page instance shares them
        /// for the life of the app.
        /// </summary>
        private static Dictionary<string, GameObject> prefabCache = new Dictionary<string, GameObject>();
        private static Dictionary<string, LevelContent> levelCache = new Dictionary<string, LevelContent>();

        /// <summary>
        /// Takes zero-based area and stage, stores them one-based in the fields, and returns
        /// whether the page is playable.
        /// </summary>
        public bool Initialize(int area, int stage, bool isActive, LevelSelectionManager levelManager)
        {
            // True when the stored unlock count reaches area − 1; with Unlock = 0, areas 0 and 1
            // qualify.
            var levelUnlock = PlayerPrefs.GetInt("Unlock", 0) >= area - 1;
            this.manager = levelManager;
			
            this.area = area + 1;
            this.stage = stage + 1;
            background.sprite = areaBackgrounds[area];
            landscape.sprite = areaLandscapes[area];
			road.sprite = areaRoads[area];

            // The first stage of a reachable area is playable even when the manager did not mark
            // it done.
            isActive |= stage == 0 && levelUnlock;
			
			if (!isFill)
			{
				var infectionProgress = PlayerPrefs.GetInt("Infection", 0);
				var unlocked = PlayerPrefs.GetInt("Unlock", 0) >= area;
				var requirement = Constants.packRequiredInfects[area];
        		// The pack is available once the infection total meets the area's requirement or
        		// the area is already unlocked (Unlock ≥ area).
        		isPackAvailable = infectionProgress >= requirement || unlocked;
                
				// Meeting the requirement without an unlock grants it through the manager, which
				// increments Unlock and plays the unlock animation.
				if(!unlocked && infectionProgress >= requirement)
					manager.PurchaseInfector();

                if (!isPackAvailable)
				{
					purchasePanel.gameObject.SetActive(true);
					var infectorName = Strings.infectorNames[area];
					var colorCode = infectorColors[area];
					var colorHex = (Mathf.RoundToInt(colorCode.r * 255f)).ToString("X2") + (Mathf.RoundToInt(colorCode.g * 255f)).ToString("X2") + (Mathf.RoundToInt(colorCode.b * 255f)).ToString("X2");
					// With requirement 50 and progress 30 this shows "50 REQUIRED" and a yellow
					// "20 REMAINED".
					youNeedText.text = string.Format("{0} REQUIRED\n<color=#FFFF00>{1}</color> REMAINED", requirement, requirement - infectionProgress);
					// Animation names use the one-based area, e.g. index 2 gives "Infector03Idle".
					purchaseInfectorGhost.AnimationState.SetAnimation(0, "Infector0" + (area + 1) + "Idle", true);
				}
				
				

				// this.stage and this.area are one-based here, so the stage count is looked up at
				// this.area − 1.
				levelNameText.text = "No. " + this.stage + "/" + Constants.stageCountsInAreas[this.area - 1];
				// A fixed formula gives each page a stable pipe variant; area 1, stage 2 gives 13
				// + 54 = 67 modulo the sprite count.
				pipe.sprite = pipes[(area * 13 + stage * 27) % pipes.Length];

            	// Passes one-based numbers; the preview is darkened when the pack is unavailable.
            	LoadBuildingPreview(area + 1, stage + 1, !isPackAvailable);
				startButton.AnimationState.SetAnimation(0, "LvlCounter0" + (area + 1), true);

				for (var i = 0; i < darkColorImages.Length; i++) darkColorImages[i].color = backDarkColors[area];
				for (var i = 0; i < lightColorImages.Length; i++) lightColorImages[i].color = backLightColors[area];

				// The same "Stars{area}-{stage}" key decides completion in LevelSelectionManager;
				// a count of 0 maps to "NoStar", 1 to "1Star" and n to "nStars".
				var starCount = PlayerPrefs.GetInt("Stars" + this.area + "-" + this.stage, 0);
				stars.AnimationState.SetAnimation(0, (starCount == 0 ? "NoStar" : (starCount == 1 ? "1Star" : "" + starCount + "Stars")), false);
				purchaseBackground.color = backLightColors[area];
				// The button is usable when the page is active or its area is reachable, and drawn
				// at 25% opacity otherwise.
				purchaseButton.interactable = isActive || levelUnlock;
				purchaseButton.alpha = purchaseButton.interactable ? 1f : 0.25f;
			}
            else
            {
                // Fill pages only get scenery; isPackAvailable keeps its default of true, so only
                // isActive can lock them.
                for (var i = 0; i < clouds.Length; i++) clouds[i].sprite = areaClouds[area];
                
                for (var i = 0; i < trees.Length; i++)
                {
                    // Because 11 is odd, consecutive trees alternate between the two sprites; area
                    // 0 gives sprite 1 for tree 0 and sprite 2 for tree 1.
                    switch ((area * 7 + i * 11) % 2)
                    {
                        case 0: trees[i].sprite = areaTrees1[area]; break;
                        case 1: trees[i].sprite = areaTrees2[area]; break;
                    }
                }
                for (var i = 0; i < props.Length; i++)
                {
                    // Props cycle through the three sprite sets modulo 3, offset by area.
                    switch ((area * 11 + i * 7) % 3)
                    {
                        case 0: props[i].sprite = areaProps1[area]; break;
                        case 1: props[i].sprite = areaProps2[area]; break;
                        case 2: props[i].sprite = areaProps3[area]; break;
                    }
                }
            }
			
			// A locked page shows the locked animation and hides its counter, and clearing
			// isReadyToPlay makes StartGame refuse it.
			if (!isPackAvailable || !isActive)
			{
				startButton.AnimationState.SetAnimation(0, "LockedArea0" + (area + 1) + "Idle", true);
				infectionCounter.gameObject.SetActive(false);
				isReadyToPlay = false;
			}

			return isPackAvailable && isActive;
        }

		public void StartGame()
		{
			if (isPackAvailable && isReadyToPlay)
			{
				StartCoroutine(LoadScene());
				PlaySound(startSound);
            }
			else
			{
				startButton.AnimationState.SetAnimation(0, "LockedArea0" + this.area + "Try", false);
            	// The "infect previous buildings" message appears only when the pack is owned but
            	// the page is inactive; a missing pack just plays the reject sound.
            	if (!isReadyToPlay && isPackAvailable)
				{
					manager.ShowMessage("LOCKED!!!\nINFECT PREVIOUS BUILDINGS FIRST");
					PlaySound(rejectSound);
				}
				else
				{
					PlaySound(rejectSound);
				}
			}
		}
		
		public void PlaySound(AudioClip clip)
		{
			// Each sound gets its own 2D AudioSource object, removed after the clip's length, so
			// sounds can overlap.
			var go = new GameObject("SoundFX");
			var source = go.AddComponent<AudioSource>();
			source.spatialBlend = 0f;
			source.clip = clip;
			source.Play();
			Object.Destroy(go, clip.length);
		}
		
		/// <summary>
		/// Hides the manager's HUD and plays the page's building animation. After 0.6 s it shows
		/// the loading text, then after 0.2 s more it writes the level keys and starts the Game
		/// scene load.
		/// </summary>
		private IEnumerator LoadScene()
		{
			manager.homeButton.SetActive(false);
			manager.messageAnimation.gameObject.SetActive(false);
			manager.coinsText.transform.parent.gameObject.SetActive(false);
			manager.infectionsText.transform.parent.gameObject.SetActive(false);
			manager.overlayCanvas.SetActive(false);
			buildingRoot.GetComponentInParent<Animation>().Play();

			yield return new WaitForSeconds(0.6f);

			manager.loadingText.gameObject.SetActive(true);

			yield return new WaitForSeconds(0.2f);

			PlayerPrefs.SetString("TestLevel", string.Empty);
			// Area and Stage are stored one-based.
			PlayerPrefs.SetInt("Area", area);
			PlayerPrefs.SetInt("Stage", stage);

			SceneManager.LoadSceneAsync("Game");
		}

		/// <summary>
		/// Reacts only to the unlock product id; any other product is ignored here.
		/// </summary>
		public void PurchaseInfector(Product product)
		{
			if (product.definition.id == "com.mivalix.pipeinfector.unlock_infector")
			{
				manager.PurchaseInfector();
			}
		}

        /// <summary>
        /// area and stage arrive one-based, giving paths such as "Levels/Previews/1-1"; parsed
        /// content is cached per path.
        /// </summary>
        private void LoadBuildingPreview(int area, int stage, bool locked)
        {            
            LevelContent levelData = null;
            var levelPath = "Levels/Previews/" + area + "-" + stage;
            if(levelCache.ContainsKey(levelPath))
            {
                levelData = levelCache[levelPath];
            }
            else 
            {
                var content = Resources.Load<TextAsset>(levelPath).text;
                levelData = XMLSerializer.Deserialize<LevelContent>(content);
                levelCache.Add(levelPath, levelData);
            }

            // Shows stored infections against the level target, e.g. "3/10".
            var currentInfect = PlayerPrefs.GetInt("Infect" + this.area + "-" + this.stage, 0);
            
            infectionCounter.text = "" + currentInfect + "/" + levelData.target;

            for (var i = 0; i < levelData.items.Count; i++)
            {
                var data = levelData.items[i];

                GameObject prefab = null;
                // The prefab path is built from the item type name and the prefab name, and the
                // loaded prefab is cached.
                var prefabPath = "Prefabs/" + data.type.ToString() + "/" + data.prefab;
                if(prefabCache.ContainsKey(prefabPath))
                {
                    prefab = prefabCache[prefabPath];
                }
                else
                {
                    prefab = Resources.Load<GameObject>(prefabPath);
                    prefabCache.Add(prefabPath, prefab);
                }

                // SceneItem gives the item's footprint in cells.
                var si = prefab.GetComponent<SceneItem>();

                switch (data.type)
                {
                    case ItemType.Building:
                        var go = new GameObject("Item", new System.Type[] { typeof(CanvasRenderer), typeof(Image) });
                        go.transform.SetParent(buildingRoot);
                        go.transform.localScale = Vector3.one;
                        var img = go.GetComponent<Image>();
                        img.sprite = prefab.GetComponent<SpriteRenderer>().sprite;
                        var rt = go.GetComponent<RectTransform>();
                        // x is shifted by two cells; x = 3, y = 1 places the item at (125, 125).
                        rt.anchoredPosition = new Vector3((data.x - 2) * cellSize, data.y * cellSize, 0);
                        // Width covers the footprint plus 1.3 cells, so width 2 gives 125 × 3.3 =
                        // 412.5.
                        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, cellSize * (si.width + 1.3f));
                        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, cellSize * si.height);
						if (locked)
						{
							img.material = overrideMaterial;
							// backDarkColors is indexed with area − 1 because area is one-based in
							// this method.
							img.color = backDarkColors[area - 1];
						}
                        break;
                    case ItemType.Prop:
                        go = new GameObject("Item", new System.Type[] { typeof(CanvasRenderer), typeof(Image) });
                        go.transform.SetParent(propsRoot);
                        go.transform.localScale = Vector3.one;
                        img = go.GetComponent<Image>();
                        img.sprite = prefab.GetComponent<SpriteRenderer>().sprite;
                        img.preserveAspect = true;
                        rt = go.GetComponent<RectTransform>();
                        // Even-width props are shifted half a cell left (width 2 gives −62.5) and
                        // odd widths are not; both sides use the height, and preserveAspect keeps
                        // the sprite's shape.
                        rt.anchoredPosition = new Vector3((data.x - 2) * cellSize - (1 - (si.width % 2)) * cellSize / 2f, data.y * cellSize, 0);
                        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, cellSize * si.height);
                        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, cellSize * si.height);
						if (locked)
						{
							img.material = overrideMaterial;
							img.color = backDarkColors[area - 1];
						}
                        break;
                }
            }
        }
	}
}
