/*
 * Builds the level editor scene around one LevelEditor on the canvas. A vertical-only scroll view
 * holds scaled content with four grid roots. Cell and draggable tool prefabs are registered, and
 * tabs and action buttons call editor methods by name. Load and save panels start hidden, and item
 * prefabs are registered under Prefabs/{type}/{name} paths. The editor also gets "hold" and
 * "release" commands that drag one frame at a time. Column stacks a transform's children into a
 * list again every frame.
 */
using Mivalix.PipeInfector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using B = Example.Build;

namespace Example
{
    /// <summary> The level editor: cells 75 pixels apart from 560,60, tool tabs and list (from 1300,760), buttons, load and
    /// save panels, and the item prefabs (Prefabs/{ItemType}/{name}). </summary>
    public static class LevelEditorScene
    {
        public static void Build()
        {
            // A drag in steps: hold X Y presses, or moves while pressed, for a frame; release lets go there.
            Commands.scene["hold"] = a => { Commands.Pointer(int.Parse(a[1]), int.Parse(a[2]), true); return ""; };
            // Release lets go at the current pointer position, which is wherever the last hold
            // left it. Hold's coordinates are parsed as integers.
            Commands.scene["release"] = a => { Commands.Pointer(Input.mousePosition.x, Input.mousePosition.y, false); return ""; };

            var canvas = B.Canvas();
            var e = B.Add<LevelEditor>("LevelEditor", canvas);
            var view = B.Image("GridView", canvas, 710, 450, 450, 900).gameObject.AddComponent<ScrollRect>();
            view.horizontal = false;
            // At a scale of 0.75, 100-pixel cells placed 100 apart show 75 pixels apart.
            var content = view.content = (RectTransform)B.Object("Content", view.transform, -150, -390).transform;
            content.localScale = Vector3.one * 0.75f;
            // All four grid roots are siblings under the same content, created in this order.
            e.cellsRoot = B.Object("Cells", content).transform;
            e.buildingGridRoot = B.Object("BuildingGrid", content).transform;
            e.gridRoot = B.Object("ItemGrid", content).transform;
            e.overlayGridRoot = B.Object("OverlayGrid", content).transform;
            var cell = B.Image("Cell", null, 0, 0, 100, 100).gameObject;
            // The tag is set before the cell becomes a prefab, so every copied cell carries it.
            cell.tag = "SceneArea";
            e.cellPrefab = B.Prefab(cell.AddComponent<Cell>().gameObject);

            // A canvas of its own, so the dragged copy starts where the image is.
            var tool = B.Object("Tool", null, 0, 0, typeof(Canvas)).transform;
            // Each tool copy holds a Text and a draggable Image.
            B.Text("Text", tool, 0, 0);
            var image = B.Image("Image", tool, 0, 0, 100, 100).gameObject;
            var drag = image.AddComponent<DragDrop>();
            var trigger = image.AddComponent<EventTrigger>();
            // BeginDrag calls OnDrag, Drag calls OnScroll and EndDrag calls OnDrop; the method
            // names differ from the events.
            B.Trigger(trigger, EventTriggerType.BeginDrag, drag, "OnDrag");
            B.Trigger(trigger, EventTriggerType.Drag, drag, "OnScroll");
            B.Trigger(trigger, EventTriggerType.EndDrag, drag, "OnDrop");
            e.toolPrefab = B.Prefab(tool.gameObject);
            var tools = B.Add<ScrollRect>("ToolView", canvas, 1300, 760);
            tools.horizontal = false;
            // The tool list's content has both a GridLayoutGroup and a Column, and Column takes
            // its row height from the GridLayoutGroup's cell height.
            e.toolContent = tools.content = (RectTransform)B.Object("ToolContent", tools.transform, 0, 0, typeof(GridLayoutGroup), typeof(Column)).transform;
            e.toolContent.localScale = Vector3.one * 0.75f;
            string[] tabs = { "Rooms", "Pipes", "Props", "Buildings", "Tanks" };
            e.toolButtons = new Image[5];
            for (int i = 0; i < 5; i++)
                e.toolButtons[i] = B.Button(tabs[i], canvas, 1060 + i * 120, 860, 110, 50, e, "Populate" + tabs[i]).GetComponent<Image>();

            string[] methods = { "FloorPlus", "FloorMinus", "ToggleGrid", "RandomizePipes", "SetSolution", "GetSolution",
                "SetShuffle", "GetShuffle", "NewLevel", "ShareCurrentLevel", "Play", "CaptureRoomScreenShots" };
            for (int i = 0; i < methods.Length; i++)
                B.Button(methods[i], canvas, 110 + i % 2 * 220, 860 - i / 2 * 60, 200, 50, e, methods[i]);
            // The ToggleGrid button is found by name and starts tinted translucent green.
            e.gridButton = canvas.Find("ToggleGrid").GetComponent<Image>();
            e.gridButton.color = new Color(0, 1, 0, 0.7f);
            e.floorsText = B.Text("Floors", canvas, 220, 480, 420, 50);
            e.speedDropDown = B.Add<Dropdown>("Speed", canvas, 110, 420);
            e.infectionDropDown = B.Add<Dropdown>("Infection", canvas, 330, 420);
            e.trashButton = B.Image("Trash", canvas, 1000, 60, 100, 100);
            e.faceFont = new Font();
            (e.screenShotCamera = B.Add<Camera>("ScreenShotCamera", null)).enabled = false;

            var load = e.loadPanel = B.Image("LoadPanel", canvas, 800, 450, 800, 800).gameObject;
            e.fileList = B.Object("Files", load.transform, 0, 300, typeof(Column)).transform;
            // The close button calls SetActive(false) on the load panel itself.
            B.Button("CloseLoad", load.transform, 350, 350, 80, 80, load, "SetActive", "false");
            // The Load button has two listeners: the first shows the panel and the second calls
            // PopulateFiles.
            B.Button("Load", canvas, 110, 360, 200, 50, load, "SetActive", "true").onClick.AddPersistentListener(e, "PopulateFiles");
            var save = e.savePanel = B.Image("SavePanel", canvas, 800, 450, 800, 400).gameObject;
            e.fileName = B.Add<InputField>("FileName", save.transform, 0, 50);
            B.Button("SaveLevel", save.transform, 0, -100, 300, 80, e, "SaveLevel");
            B.Button("Save", canvas, 330, 360, 200, 50, save, "SetActive", "true");
            // The panels are hidden only after their buttons are wired.
            load.SetActive(false);
            save.SetActive(false);

            // The sizes are cells and then sprite pixels, 150 pixels per cell in both rooms. For
            // example, the Kitchen is 3 by 2 cells with a 450 by 300 sprite.
            e.rooms = new[] { Item<Room>("Bathroom", ItemType.Room, 2, 2, 300, 300), Item<Room>("Kitchen", ItemType.Room, 3, 2, 450, 300) };
            e.pipes = new[] { Item<Pipe>("Straight", ItemType.Pipe), Item<Pipe>("Corner", ItemType.Pipe), Item<Pipe>("Valve", ItemType.Pipe) };
            ((Pipe)e.pipes[2]).specialType = PipeSpecialType.Fixed;
            // Both props are then marked not enabled.
            e.props = new[] { Item<SceneItem>("Plant", ItemType.Prop, 1, 2, 100, 200), Item<SceneItem>("Lamp", ItemType.Prop) };
            foreach (var prop in e.props) prop.isEnabled = false;
            e.buildings = new[] { Item<Building>("House", ItemType.Building, 5, 4, 650, 400) };
            e.tanks = new[] { Item<SceneItem>("Tank", ItemType.Tank, 4, 3, 300, 300) };
            B.EventSystem();
        }

        /// <summary> An item prefab: its sprite (w x h pixels), its size in cells. </summary>
        static SceneItem Item<T>(string name, ItemType type, int width = 1, int height = 1, int w = 100, int h = 100) where T : SceneItem
        {
            // The object gets both components at creation, so the SpriteRenderer is there when the
            // next line sets it.
            var item = new GameObject(name, typeof(SpriteRenderer), typeof(T)).GetComponent<T>();
            item.GetComponent<SpriteRenderer>().sprite = B.Sprite(name, w, h);
            (item.type, item.width, item.height) = (type, width, height);
            // The Valve, for example, is registered at "Prefabs/Pipe/Valve".
            B.Prefab(item.gameObject, "Prefabs/" + type + "/" + name);
            // The registered object itself is returned, typed as SceneItem.
            return item;
        }
    }

    /// <summary> Unity's list layout: children a GridLayoutGroup cell (or 70) apart downwards, images as tall as the cell. </summary>
    public class Column : MonoBehaviour
    {
        /// <summary>
        /// This runs every frame after Update, so children added by the editor are restacked each
        /// frame.
        /// </summary>
        protected void LateUpdate()
        {
            // The row height is 70 when there is no GridLayoutGroup.
            float h = GetComponent<GridLayoutGroup>()?.cellSize.y ?? 70;
            int i = 0;
            foreach (RectTransform t in transform)
            {
                // Child i is placed at y = -h·i. With h = 70, the third child goes to -140.
                t.localPosition = new Vector3(0, -h * i++, 0);
                if (t.Find("Image") is RectTransform image) image.sizeDelta.y = h;
            }
        }
    }
}
