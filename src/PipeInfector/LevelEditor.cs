/*
 * Runs a grid-based level editor for a pipe puzzle: it builds a cell grid sized by floor count,
 * lists placeable items by category and tracks which item covers each cell. Each placed item has a
 * CellData record in level.items, and a slot in the grid array on one of three layers: buildings
 * and tanks, enabled items, and other items. PlaceSceneItem and RemoveSceneItem keep that list and
 * the grid array in step. Levels are saved as XML text files under persistentDataPath and loaded
 * back by rebuilding the grid and replaying PlaceSceneItem for each record. Room and tank previews
 * come from PNG files that CaptureRoomScreenShots must have written first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.IO;

namespace Mivalix.PipeInfector
{
    public class LevelEditor : MonoBehaviour
    {
        public SceneItem[] rooms;
        public SceneItem[] pipes;
        public SceneItem[] props;
        public SceneItem[] buildings;
        public SceneItem[] tanks;

        public GameObject cellPrefab;
        public GameObject toolPrefab;
        public Transform cellsRoot;
        public Transform toolContent;

        public Camera screenShotCamera;

        public Text floorsText;

        public Image[] toolButtons;

        [HideInInspector]
        public int floorNumber = 3;

        public Transform buildingGridRoot;

        public Transform gridRoot;
        public Transform overlayGridRoot;

        /// <summary>
        /// Indexed as [x, y, layer], with every cell of an item's footprint pointing at the same
        /// CellItem. It starts empty, so GetUpperBound returns -1 on each axis and the first
        /// SetFloors(…, false) copies nothing.
        /// </summary>
        public CellItem[,,] grid = new CellItem[0, 0, 0];
        /// <summary>
        /// Cell objects by [x, y], rebuilt by every SetFloors call; LoadLevel looks up each
        /// record's anchor cell here.
        /// </summary>
        public Cell[,] cells = new Cell[0, 0];

        /// <summary>
        /// The level being edited. SetFloors with clear replaces it, so anything holding the old
        /// instance or its items list goes stale.
        /// </summary>
        public LevelContent level = new LevelContent();

        public Image gridButton;

        /// <summary>
        /// Read by SetFloors when tinting new cells, so a rebuilt grid keeps the current
        /// visibility.
        /// </summary>
        bool showGrid = true;

        public Image trashButton;

        public GameObject loadPanel;
        public GameObject savePanel;

        public Transform fileList;

        public InputField fileName;

        /// <summary>
        /// Folder for saved levels, set in Start; SaveLevel and PopulateFiles both depend on it.
        /// </summary>
        string path;

        /// <summary>
        /// Full path of the level last saved or loaded. Play and ShareCurrentLevel do nothing while
        /// it is empty.
        /// </summary>
        string currentFile = null;

        public Font faceFont;

        public Dropdown speedDropDown;
        public Dropdown infectionDropDown;

        /// <summary>
        /// Prepares the editor and, if the previous session stored a level under the "TestLevel"
        /// key (set by Play), reloads it.
        /// </summary>
        protected void Start()
        {
            Application.targetFrameRate = 60;

            path = Application.persistentDataPath + "/Levels/";

            // Builds a fresh grid with clear set, which also replaces level with an empty
            // LevelContent.
            SetFloors(floorNumber);

            PopulateTools(ItemType.Room);

            FillCombos();

            // The empty default means no stored level, and the branch below is skipped.
            currentFile = PlayerPrefs.GetString("TestLevel", string.Empty);

            if (currentFile != string.Empty)
            {
                fileName.text = Path.GetFileNameWithoutExtension(currentFile);
                StartCoroutine(LoadLevel(currentFile));
            }
        }

        /// <summary>
        /// Dropdown index maps straight to the stored value: infection index 0 is "NO INF." and
        /// index i is "INF.i", while speed index 0 shows "SPEED.1", so a saved speed of 0 means
        /// speed 1.
        /// </summary>
        void FillCombos()
        {
            for (int i = 0; i < 100; i++)
            {
                Dropdown.OptionData data = new Dropdown.OptionData((i == 0) ? "NO INF." : "INF." + i);
                infectionDropDown.options.Add(data);
            }

            for (int i = 1; i < 11; i++)
            {
                Dropdown.OptionData data = new Dropdown.OptionData("SPEED." + i);
                speedDropDown.options.Add(data);
            }
        }

        /// <summary>
        /// Starts a blank three-floor level and clears the stored test level, so the next Start
        /// opens empty and Play is blocked until the level is saved.
        /// </summary>
        public void NewLevel()
        {
            currentFile = string.Empty;
            fileName.text = string.Empty;

            level.speed = 0;
            level.target = 0;

            infectionDropDown.value = 0;
            speedDropDown.value = 0;

            PlayerPrefs.SetString("TestLevel", currentFile);

            NewLevel(3);
        }

        /// <summary>
        /// DestroyImmediate is needed because each loop checks childCount: Destroy only removes a
        /// child at the end of the frame, so the count would never drop and the loop would not end.
        /// </summary>
        public void NewLevel(int newLevels)
        {
            while (buildingGridRoot.childCount > 0)
                DestroyImmediate(buildingGridRoot.GetChild(0).gameObject);

            while (gridRoot.childCount > 0)
                DestroyImmediate(gridRoot.GetChild(0).gameObject);

            while (overlayGridRoot.childCount > 0)
                DestroyImmediate(overlayGridRoot.GetChild(0).gameObject);

            // Because clear defaults to true, this also discards level and the grid contents.
            SetFloors(newLevels);
        }

        /// <summary>
        /// Copies the dropdown indices into level, then writes it if the trimmed name is not empty.
        /// With an empty name nothing is written and the save panel stays open.
        /// </summary>
        public void SaveLevel()
        {
            level.speed = speedDropDown.value;
            level.target = infectionDropDown.value;

            if (fileName.text.Trim().Length > 0)
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                string xmlData = XMLSerializer.Serialize<LevelContent>(level);
                // For example, " roof " saves as path + "roof.txt"; an existing file of that name
                // is overwritten.
                string ePath = path + fileName.text.Trim() + ".txt";
                File.WriteAllText(ePath, xmlData);
                savePanel.SetActive(false);
                // Setting this is what lets Play and ShareCurrentLevel act on the level just
                // saved.
                currentFile = ePath;
            }
        }

        public void ShareCurrentLevel()
        {
            if (!string.IsNullOrEmpty(currentFile))
                ShareLevelFile(currentFile);
        }

        /// <summary>
        /// Runs as a coroutine: the first yield defers the load by one frame, then the screen and
        /// level are rebuilt from the file.
        /// </summary>
        public IEnumerator LoadLevel(string fileName)
        {
            yield return null;

            currentFile = fileName;
            this.fileName.text = Path.GetFileNameWithoutExtension(fileName);

            loadPanel.SetActive(false);

            // Zero floors with clear set empties all three item roots and replaces level, leaving
            // an empty grid for the copy below.
            NewLevel(0);

            string xmlData = File.ReadAllText(fileName);

            LevelContent loadedLevel = XMLSerializer.Deserialize<LevelContent>(xmlData);

            // Only these three fields are copied; items are added again one by one by
            // PlaceSceneItem, which appends each record to level.items.
            level.floors = loadedLevel.floors;
            level.speed = loadedLevel.speed;
            level.target = loadedLevel.target;

            speedDropDown.value = level.speed;
            infectionDropDown.value = level.target;

            // With clear false, the zero-sized grid contributes nothing, so this just sizes the
            // grid and cells for the loaded floor count.
            SetFloors(level.floors, false);

            for (int i = 0; i < loadedLevel.items.Count; i++)
            {
                CellData cellData = loadedLevel.items[i];

                // The stored x and y are the anchor cell the footprint is centred on, not a
                // corner.
                Cell cell = cells[cellData.x, cellData.y];

                // Prefabs are loaded from Resources under "Prefabs/<type>/<prefab name>", so the
                // type's enum name must match the folder name.
                string path = "Prefabs/" + cellData.type + "/" + cellData.prefab;

                GameObject prefab = Resources.Load<GameObject>(path);
                GameObject newObject = new GameObject(cellData.prefab);
                CellItem cellItem = newObject.AddComponent<CellItem>();
                cellItem.cellData = cellData;
                cellItem.cell = cell;
                cellItem.editor = this;
                cellItem.item = prefab.GetComponent<SceneItem>();

                Image image = newObject.AddComponent<Image>();

                // The parent follows the same layer rule as the grid: buildings and tanks, then
                // enabled items, then the overlay.
                newObject.transform.parent = (cellData.type == ItemType.Building || cellData.type == ItemType.Tank) ? buildingGridRoot :
                    (cellItem.item.isEnabled ? gridRoot : overlayGridRoot);
                newObject.transform.localScale = Vector3.one;

                switch (cellData.type)
                {
                    case ItemType.Room:
                        // Rooms and tanks use the PNGs written by CaptureAccordingly, named after
                        // the prefab; if the capture has not been run, File.ReadAllBytes throws
                        // and the load stops here.
                        byte[] fileData = File.ReadAllBytes(Application.persistentDataPath + "/" + prefab.name + ".png");

                        Texture2D tex = new Texture2D(1, 1);
                        tex.LoadImage(fileData);

                        Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f);

                        image.sprite = sprite;

                        // Height is fixed at 200 and width follows the sprite's ratio; a 500x200
                        // sprite becomes 500 wide.
                        image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 200.0f);
                        image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200.0f * sprite.rect.width / sprite.rect.height);

                        break;
                    case ItemType.Pipe:
                        image.sprite = prefab.GetComponent<SpriteRenderer>().sprite;
                        image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 100.0f);
                        image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 100.0f);

                        // The special type is refreshed from the prefab, so a saved value is
                        // overridden by the current prefab.
                        cellData.specialType = prefab.GetComponent<Pipe>().specialType;

                        break;
                    case ItemType.Building:
                        image.sprite = prefab.GetComponent<SpriteRenderer>().sprite;
                        image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 400.0f);
                        image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 650.0f);

                        break;
                    case ItemType.Tank:
                        fileData = File.ReadAllBytes(Application.persistentDataPath + "/" + prefab.name + ".png");

                        tex = new Texture2D(1, 1);
                        tex.LoadImage(fileData);

                        sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f);

                        image.sprite = sprite;

                        // Tank captures are 600x300 pixels (6 by 3 units at 100 pixels each),
                        // which matches this 600 by 300 size.
                        image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 300.0f);
                        image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 600.0f);

                        break;

                    case ItemType.Prop:
                        image.sprite = prefab.GetComponent<SpriteRenderer>().sprite;
                        image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 200.0f);
                        image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200.0f * image.sprite.rect.width / image.sprite.rect.height);

                        break;
                }

                // Loaded pipes show their shuffled rotation, so the level opens in the state a
                // player would start from.
                cellData.rotation = cellData.shuffle;

                image.preserveAspect = true;
                image.color = cellItem.item.isEnabled ? Color.white : new Color(1, 1, 1, 1.0f);

                newObject.GetComponent<RectTransform>().position = cellItem.GetPlacePosition(cell);
                // Rotation counts quarter turns about z: a value of 3 gives 270 degrees.
                newObject.transform.localRotation = Quaternion.Euler(0, 0, 90 * cellData.rotation);

                // Registers the record in level.items and marks the footprint in grid; the bounds
                // are not checked again here.
                PlaceSceneItem(cell, cellItem);
            }
        }

        /// <summary>
        /// Outside the editor, builds an Android send intent carrying a file URI for the level, a
        /// text line and a subject with the file's base name, then starts it from Unity's current
        /// activity. In the editor it does nothing.
        /// </summary>
        public void ShareLevelFile(string fileName)
        {
            if (!Application.isEditor)
            {
                AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");

                AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
                intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

                AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
                AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + fileName);

                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), "Pipe Infector Level Data");
                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), "Pipe Infector Level " + Path.GetFileNameWithoutExtension(fileName));
                intentObject.Call<AndroidJavaObject>("setType", "text/xml");

                AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
                currentActivity.Call("startActivity", intentObject);
            }
        }

        /// <summary>
        /// Rebuilds the load list with one button per file found in the levels folder, of any
        /// extension; clicking an entry's text loads that file.
        /// </summary>
        public void PopulateFiles()
        {
            while (fileList.childCount > 0)
                DestroyImmediate(fileList.GetChild(0).gameObject);

            if (Directory.Exists(path))
            {
                // GetFiles returns full paths, so the value passed to LoadLevel can be read
                // directly.
                string[] files = Directory.GetFiles(path);

                for (int i = 0; i < files.Length; i++)
                {
                    // Declared inside the loop so each click handler below captures its own file
                    // name and image rather than the last one.
                    string fileName = files[i];

                    GameObject button = new GameObject("FileButton");

                    Image image = button.AddComponent<Image>();

                    image.color = Color.gray;

                    GameObject text = new GameObject("File");

                    Text txt = text.AddComponent<Text>();
                    txt.font = faceFont;
                    txt.text = " " + Path.GetFileNameWithoutExtension(fileName);
                    txt.fontSize = 40;
                    txt.color = Color.white;
                    txt.alignment = TextAnchor.MiddleLeft;
                    txt.horizontalOverflow = HorizontalWrapMode.Overflow;
                    txt.verticalOverflow = VerticalWrapMode.Overflow;

                    button.transform.SetParent(fileList);

                    LayoutElement element = button.AddComponent<LayoutElement>();

                    Button b = button.AddComponent<Button>();

                    ColorBlock block = b.colors;
                    block.highlightedColor = Color.grey;
                    block.pressedColor = Color.green;

                    button.GetComponent<Button>().colors = block;

                    RectTransform rt = button.GetComponent<RectTransform>();
                    rt.anchoredPosition = Vector2.zero;
                    rt.localScale = Vector3.one;

                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60f);
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 700.0f);

                    text.transform.SetParent(button.transform);

                    rt = text.GetComponent<RectTransform>();
                    rt.anchoredPosition = Vector2.zero;
                    rt.localScale = Vector3.one;

                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60f);
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 700.0f);

                    // The click trigger sits on the text child, which covers the whole 700x60
                    // button, so clicks on the label reach it.
                    EventTrigger trigger = text.AddComponent<EventTrigger>();
                    EventTrigger.Entry entry = new EventTrigger.Entry();
                    entry.eventID = EventTriggerType.PointerClick;
                    EventTrigger.TriggerEvent triggerEvent = new EventTrigger.TriggerEvent();

                    // Marks the entry green, then starts LoadLevel, which also hides the load
                    // panel.
                    triggerEvent.AddListener((data) =>
                    {
                        image.color = Color.green;
                        StartCoroutine(LoadLevel(fileName));
                    });

                    entry.callback = triggerEvent;

                    trigger.triggers.Add(entry);
                }
            }
        }

        /// <summary>
        /// Shows or hides the cell grid by changing only the alpha of each cell image, so the
        /// alternating white and green tint set in SetFloors is kept.
        /// </summary>
        public void ToggleGrid()
        {
            showGrid = !showGrid;

            gridButton.color = showGrid ? new Color(0, 1.0f, 0, 0.7f) : new Color(0, 1.0f, 0, 0.2f);

            Cell[] cells = cellsRoot.GetComponentsInChildren<Cell>();

            for (int i = 0; i < cells.Length; i++)
            {
                Image image = cells[i].GetComponent<Image>();
                Color c = image.color;
                c.a = showGrid ? 0.5f : 0f;
                image.color = c;
            }
        }

        /// <summary>
        /// Adds a floor, up to 20, keeping all placed items because clear is false.
        /// </summary>
        public void FloorPlus()
        {
            if (floorNumber < 20)
            {
                floorNumber++;
                SetFloors(floorNumber, false);
            }
        }

        /// <summary>
        /// Removes the top floor, down to 1. SetFloors removes items that reach into it from both
        /// the level and the screen.
        /// </summary>
        public void FloorMinus()
        {
            if (floorNumber > 1)
            {
                floorNumber--;
                SetFloors(floorNumber, false);
            }
        }

        /// <summary>
        /// Records each plain pipe's current rotation as its solution; pipes with a special type
        /// are skipped by this and the three methods below.
        /// </summary>
        public void SetSolution()
        {
            for (int i = 0; i < level.items.Count; i++)
            {
                CellData cellData = level.items[i];

                if (cellData.type == ItemType.Pipe && cellData.specialType == PipeSpecialType.None)
                {
                    cellData.solution = cellData.rotation;
                }
            }
        }

        /// <summary>
        /// Turns each plain pipe back to its stored solution. The pipe's object is found at its
        /// anchor cell on layer 1, the layer for enabled items.
        /// </summary>
        public void GetSolution()
        {
            for (int i = 0; i < level.items.Count; i++)
            {
                CellData cellData = level.items[i];

                if (cellData.type == ItemType.Pipe && cellData.specialType == PipeSpecialType.None)
                {
                    cellData.rotation = cellData.solution;
                    grid[cellData.x, cellData.y, 1].transform.localRotation = Quaternion.Euler(0, 0, 90 * cellData.rotation);
                }
            }
        }

        /// <summary>
        /// Records the current rotations as the shuffled start state, which LoadLevel applies when
        /// a level is opened.
        /// </summary>
        public void SetShuffle()
        {
            for (int i = 0; i < level.items.Count; i++)
            {
                CellData cellData = level.items[i];

                if (cellData.type == ItemType.Pipe && cellData.specialType == PipeSpecialType.None)
                {
                    cellData.shuffle = cellData.rotation;
                }
            }
        }

        /// <summary>
        /// Restores the shuffled start rotations, both in the data and on screen.
        /// </summary>
        public void GetShuffle()
        {
            for (int i = 0; i < level.items.Count; i++)
            {
                CellData cellData = level.items[i];

                if (cellData.type == ItemType.Pipe && cellData.specialType == PipeSpecialType.None)
                {
                    cellData.rotation = cellData.shuffle;
                    grid[cellData.x, cellData.y, 1].transform.localRotation = Quaternion.Euler(0, 0, 90 * cellData.rotation);
                }
            }
        }

        /// <summary>
        /// Renders each room and tank prefab to a PNG in persistentDataPath; the tool list and
        /// LoadLevel read these files for their previews.
        /// </summary>
        public void CaptureRoomScreenShots()
        {
            StartCoroutine(CaptureAccordingly());
        }

        /// <summary>
        /// Works through the rooms and then the tanks, spawning each at the origin, rendering it to
        /// a texture sized 100 pixels per world unit, saving it and destroying the copy. The camera
        /// is on only while this runs.
        /// </summary>
        IEnumerator CaptureAccordingly()
        {
            screenShotCamera.enabled = true;

            for (int i = 0; i < rooms.Length; i++)
            {
                GameObject go = Instantiate(rooms[i].gameObject, Vector3.zero, Quaternion.identity);

                // Waits one frame after spawning before reading bounds and rendering.
                yield return null;

                Bounds bounds = go.GetComponent<SpriteRenderer>().bounds;

                screenShotCamera.aspect = bounds.size.x / bounds.size.y;

                // A room 4.9 units wide and 2 high gives a 490x200 texture; the casts truncate any
                // fraction of a pixel.
                RenderTexture renderTarget = new RenderTexture((int)(bounds.size.x * 100), (int)(bounds.size.y * 100), 24);

                screenShotCamera.targetTexture = renderTarget;
                screenShotCamera.Render();

                SaveToFile(renderTarget, Application.persistentDataPath + "/" + rooms[i].gameObject.name + ".png");
                Destroy(renderTarget);

                Destroy(go);
            }

            for (int i = 0; i < tanks.Length; i++)
            {
                GameObject go = Instantiate(tanks[i].gameObject, Vector3.zero, Quaternion.identity);
                // Tanks are shrunk to 70% and raised half a unit so they fit the fixed frame
                // below.
                go.transform.localScale = Vector3.one * 0.7f;
                go.transform.localPosition = Vector3.up * 0.5f;

                yield return null;

                // Tanks use a fixed 6x3 frame rather than their own bounds, so each tank image is
                // 600x300 pixels with an aspect of 2.
                Bounds bounds = new Bounds(Vector3.up, new Vector3(6, 3.0f, 0));

                screenShotCamera.aspect = bounds.size.x / bounds.size.y;

                RenderTexture renderTarget = new RenderTexture((int)(bounds.size.x * 100), (int)(bounds.size.y * 100), 24);

                screenShotCamera.targetTexture = renderTarget;
                screenShotCamera.Render();

                SaveToFile(renderTarget, Application.persistentDataPath + "/" + tanks[i].gameObject.name + ".png");
                Destroy(renderTarget);

                Destroy(go);
            }

            // The camera's targetTexture still points at the last texture, which has been
            // destroyed.
            screenShotCamera.enabled = false;
        }

        /// <summary>
        /// Copies a render texture's pixels into a PNG file at the given path.
        /// </summary>
        void SaveToFile(RenderTexture renderTexture, string name)
        {
            RenderTexture previous = RenderTexture.active;
            // ReadPixels reads from the active render texture, so the target is made active first
            // and the previous one is restored afterwards.
            RenderTexture.active = renderTexture;

            Texture2D tex = new Texture2D(renderTexture.width, renderTexture.height);
            tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);

            byte[] data = tex.EncodeToPNG();
            File.WriteAllBytes(name, data);
            Destroy(tex);

            RenderTexture.active = previous;
        }

        /// <summary>
        /// Resizes the grid to the given number of floors and rebuilds every cell. With clear set,
        /// the level is replaced and old grid contents are dropped. Without it, items that fit in
        /// the new size are carried over and the rest are removed.
        /// </summary>
        public void SetFloors(int floors, bool clear = true)
        {
            // The grid height is floors times the floor height in cells; the width never changes.
            cells = new Cell[Constants.floorCellWidth, floors * Constants.floorCellHeight];

            // The third dimension holds the three layers: 0 for buildings and tanks, 1 for enabled
            // items, 2 for the rest.
            CellItem[,,] newGrid = new CellItem[Constants.floorCellWidth, floors * Constants.floorCellHeight, 3];

            if (!clear)
            {
                // Upper bounds of the overlap between the old and new grids; an empty old grid
                // gives -1, so the copy loops do not run.
                int min0 = Mathf.Min(grid.GetUpperBound(0), newGrid.GetUpperBound(0));
                int min1 = Mathf.Min(grid.GetUpperBound(1), newGrid.GetUpperBound(1));
                int min2 = Mathf.Min(grid.GetUpperBound(2), newGrid.GetUpperBound(2));

                // Items that reach into a removed floor leave the level and the screen.
                for (int j = newGrid.GetLength(1); j <= grid.GetUpperBound(1); j++)
                {
                    for (int i = 0; i <= min0; i++)
                    {
                        for (int k = 0; k <= min2; k++)
                        {
                            CellItem item = grid[i, j, k];
                            if (item != null)
                            {
                                RemoveSceneItem(item.cell, item.item, item);
                                Destroy(item.gameObject);
                            }
                        }
                    }
                }

                // Copies only references, so the same CellItem objects stay in place in the rows
                // both grids share.
                for (int i = 0; i <= min0; i++)
                {
                    for (int j = 0; j <= min1; j++)
                    {
                        for (int k = 0; k <= min2; k++)
                        {
                            newGrid[i, j, k] = grid[i, j, k];
                        }
                    }
                }
            }
            else
            {
                // Only the data is replaced here; callers that clear must also destroy the item
                // objects, as NewLevel does.
                level = new LevelContent();
            }

            grid = newGrid;

            level.floors = floors;

            floorNumber = floors;

            floorsText.text = "Floors : " + floorNumber;

            // Old cells are destroyed at once so the grid can be rebuilt in the same frame.
            while (cellsRoot.childCount > 0)
                DestroyImmediate(cellsRoot.GetChild(0).gameObject);

            // The scroll content is made tall enough for every row at 100 pixels per cell.
            cellsRoot.parent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, floors * Constants.floorCellHeight * 100);

            for (int i = 0; i < floors * Constants.floorCellWidth * Constants.floorCellHeight; i++)
            {
                // A faint line is added at every twentieth cell index. Its height is the row of
                // that cell times 100, minus 5; if the width were 10, i = 20 would be row 2 and y
                // = 195.
                if ((i % 20) == 0)
                {
                    GameObject seperator = new GameObject("Seperator");
                    seperator.transform.SetParent(cellsRoot);

                    RectTransform seperatorTransform = seperator.AddComponent<RectTransform>();
                    Image seperatorImage = seperator.AddComponent<Image>();

                    seperatorImage.color = new Color(1, 1, 1, 0.25f);
                    seperatorImage.raycastTarget = false;

                    seperatorTransform.anchoredPosition = new Vector2(0, (i / Constants.floorCellWidth) * 100 - 5);

                    seperatorTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 2);
                    seperatorTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 2000);
                }

                Cell c = Instantiate(cellPrefab, cellsRoot).GetComponent<Cell>();
                // Cells alternate between white and green in blocks of 20 indices, and alpha
                // follows showGrid.
                c.GetComponent<Image>().color = ((i / 20) % 2) == 0 ? new Color(1, 1, 1, showGrid ? 0.5f : 0.0f) : new Color(0, 1.0f, 0, showGrid ? 0.5f : 0.0f);
                // Cells fill row by row from the bottom: index i goes to column i mod width and
                // row i / width, placed at 100 pixels per cell.
                c.x = i % Constants.floorCellWidth;
                c.y = i / Constants.floorCellWidth;

                c.GetComponent<RectTransform>().anchoredPosition = new Vector2(c.x * 100, c.y * 100);
                c.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);

                c.transform.localScale = Vector3.one;

                cells[c.x, c.y] = c;
            }
        }

        /// <summary>
        /// Calls RotateRandom on every CellItem under gridRoot, the enabled-item layer; buildings,
        /// tanks and overlay items are not touched.
        /// </summary>
        public void RandomizePipes()
        {
            CellItem[] items = gridRoot.GetComponentsInChildren<CellItem>();

            foreach (var item in items)
            {
                item.RotateRandom();
            }
        }

        public void PopulateRooms()
        {
            PopulateTools(ItemType.Room);
        }

        public void PopulatePipes()
        {
            PopulateTools(ItemType.Pipe);
        }

        public void PopulateProps()
        {
            PopulateTools(ItemType.Prop);
        }

        public void PopulateBuildings()
        {
            PopulateTools(ItemType.Building);
        }

        public void PopulateTanks()
        {
            PopulateTools(ItemType.Tank);
        }

        /// <summary>
        /// Fills the tool panel with one draggable entry for each SceneItem of the chosen category
        /// and highlights that category's button. The DragDrop on each preview image is given the
        /// item, the editor and the prefab name.
        /// </summary>
        public void PopulateTools(ItemType type)
        {
            SceneItem[] items = null;

            for (int i = 0; i < toolButtons.Length; i++)
                toolButtons[i].color = Color.white;

            // The buttons are indexed by the enum value, so toolButtons must be in the same order
            // as ItemType.
            toolButtons[(int)type].color = Color.green;

            switch (type)
            {
                case ItemType.Building: items = buildings; toolContent.GetComponent<GridLayoutGroup>().cellSize = new Vector2(650, 400); break;
                case ItemType.Pipe: items = pipes; toolContent.GetComponent<GridLayoutGroup>().cellSize = new Vector2(445, 100); break;
                case ItemType.Prop: items = props; toolContent.GetComponent<GridLayoutGroup>().cellSize = new Vector2(490, 200); break;
                case ItemType.Room: items = rooms; toolContent.GetComponent<GridLayoutGroup>().cellSize = new Vector2(490, 200); break;
                case ItemType.Tank: items = tanks; toolContent.GetComponent<GridLayoutGroup>().cellSize = new Vector2(650, 300); break;
            }

            // Destroyed at once so the loop ends and the new entries are added to an empty panel;
            // the list is then scrolled back to the top.
            while (toolContent.childCount > 0)
                DestroyImmediate(toolContent.GetChild(0).gameObject);

            toolContent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            for (int i = 0; i < items.Length; i++)
            {
                GameObject t = Instantiate(toolPrefab);
                t.transform.SetParent(toolContent);

                t.transform.localScale = Vector3.one;
                t.GetComponentInChildren<Text>().text = items[i].name;

                // FindChild returns null if the tool prefab has no child named "Image", and the
                // lines below would then fail.
                Image image = t.transform.FindChild("Image").GetComponentInChildren<Image>();

                image.GetComponent<DragDrop>().item = items[i];
                image.GetComponent<DragDrop>().editor = this;
                image.GetComponent<DragDrop>().prefab = items[i].name;

                switch (type)
                {
                    case ItemType.Room:
                        byte[] fileData = File.ReadAllBytes(Application.persistentDataPath + "/" + items[i].name + ".png");

                        Texture2D tex = new Texture2D(1, 1);
                        tex.LoadImage(fileData);

                        Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f);

                        image.sprite = sprite;

                        // Only the width is set here; the height comes from the layout cell size
                        // chosen above.
                        image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200.0f * sprite.rect.width / sprite.rect.height);

                        break;
                    case ItemType.Pipe:
                        image.sprite = items[i].GetComponent<SpriteRenderer>().sprite;
                        image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 100.0f);
                        ((Pipe)image.GetComponent<DragDrop>().item).specialType = items[i].GetComponent<Pipe>().specialType;
                        break;
                    case ItemType.Building:
                        image.sprite = items[i].GetComponent<SpriteRenderer>().sprite;
                        image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 650.0f);
                        break;
                    case ItemType.Prop:
                        image.sprite = items[i].GetComponent<SpriteRenderer>().sprite;
                        image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200.0f * image.sprite.rect.width / image.sprite.rect.height);
                        break;

                    case ItemType.Tank:
                        fileData = File.ReadAllBytes(Application.persistentDataPath + "/" + items[i].name + ".png");

                        tex = new Texture2D(1, 1);
                        tex.LoadImage(fileData);

                        sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f);

                        image.sprite = sprite;

                        // A 600x300 tank capture gives 300 * 600 / 300 = 600 wide.
                        image.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 300.0f * sprite.rect.width / sprite.rect.height);

                        break;
                }
            }
        }

        /// <summary>
        /// Reports whether the item's footprint, centred on the cell, stays inside the grid and
        /// finds its layer free. Pass a CellItem to move an item already placed, or null together
        /// with a SceneItem for a new one from the tool panel.
        /// </summary>
        public bool CheckGridAvailability(Cell cell, CellItem item, SceneItem sItem = null)
        {
            // A given CellItem's own SceneItem overrides sItem.
            if (item != null)
                sItem = item.item;

            // The same rule picks the layer in PlaceSceneItem, RemoveSceneItem and the parent
            // choice in LoadLevel; they must stay the same, or items would be marked on one layer
            // and looked for on another.
            int layer = (sItem.type == ItemType.Building || sItem.type == ItemType.Tank) ? 0 : (sItem.isEnabled ? 1 : 2);

            int x = cell.x, y = cell.y, width = sItem.width, height = sItem.height;

            // The footprint covers rows y - height/2 to y + (height-1)/2, and columns the same
            // way: a height of 3 spans y-1 to y+1, a width of 4 spans x-2 to x+1.
            for (int i = y - height / 2; i <= y + (height - 1) / 2; i++)
            {
                for (int j = x - width / 2; j <= x + (width - 1) / 2; j++)
                {
                    // An item only blocks itself if it is a different CellItem. This lets an item
                    // already on the grid be checked again at a new cell while its old footprint
                    // is still marked. A footprint that leaves the grid does not fit.
                    if (j < 0 || j > grid.GetUpperBound(0) || i < 0 || i > grid.GetUpperBound(1))
                        return false;
                    CellItem currentItem = grid[j, i, layer];
                    if (currentItem != null && currentItem != item)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds the item's record to level.items and marks its whole footprint with it. There is no
        /// bounds check, so CheckGridAvailability must have passed for this cell first.
        /// </summary>
        public void PlaceSceneItem(Cell cell, CellItem item)
        {
            // Adding the same record twice would save it twice.
            level.items.Add(item.cellData);

            int layer = (item.item.type == ItemType.Building || item.item.type == ItemType.Tank) ? 0 : (item.item.isEnabled ? 1 : 2);

            int x = cell.x, y = cell.y, width = item.item.width, height = item.item.height;

            // Uses the same footprint rule as CheckGridAvailability, so the same cells are marked.
            for (int i = y - height / 2; i <= y + (height - 1) / 2; i++)
            {
                for (int j = x - width / 2; j <= x + (width - 1) / 2; j++)
                {
                    grid[j, i, layer] = item;
                }
            }
        }

        /// <summary>
        /// Removes the record from level.items and clears the footprint. The cell must be the one
        /// the item was placed at; any other cell clears the wrong slots.
        /// </summary>
        public void RemoveSceneItem(Cell cell, SceneItem item, CellItem cellItem)
        {
            // Matches by reference on the CellData object; a record that is not found is ignored
            // and the slots are still cleared.
            level.items.Remove(cellItem.cellData);

            int layer = (item.type == ItemType.Building || item.type == ItemType.Tank) ? 0 : (item.isEnabled ? 1 : 2);

            int x = cell.x, y = cell.y, width = item.width, height = item.height;

            for (int i = y - height / 2; i <= y + (height - 1) / 2; i++)
            {
                for (int j = x - width / 2; j <= x + (width - 1) / 2; j++)
                {
                    grid[j, i, layer] = null;
                }
            }
        }

        /// <summary>
        /// Stores the current file under "TestLevel" and opens the "Game" scene. Start reads the
        /// same key when the editor opens, so the level is reloaded on return.
        /// </summary>
        public void Play()
        {
            if (currentFile != string.Empty)
            {
                PlayerPrefs.SetString("TestLevel", currentFile);
                SceneManager.LoadScene("Game");
            }
        }
    }
}
