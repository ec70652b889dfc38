/*
 * Exercises the level editor scene through synthesised touches and holds at the screen positions
 * of named objects. Start follows the sequence the editor needs: load with fresh data, capture
 * room thumbnails over five frames, start the scene again and open the Pipes tab. Tests place
 * tools with Drag and Place, save through typed names and button taps, and read the editor's grid,
 * cells, level and files back. Turn and Tint read a placed item's rotation and a cell's colour.
 */
using System.IO;
using System.Linq;
using Mivalix.PipeInfector;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class LevelEditorTests
    {
        /// <summary>
        /// The editor is looked up on every use, so after a scene restart it gives the new instance
        /// rather than the old one.
        /// </summary>
        static LevelEditor E => Host.Find<LevelEditor>("LevelEditor");

        // The code's order: a clean first start, capture, restart; then the pipes tab.
        static LevelEditor Start()
        {
            Host.Load("LevelEditor");
            Host.Run("send LevelEditor CaptureRoomScreenShots", "frames 5");
            Example.Scenes.Start("LevelEditor");
            Tap("Pipes");
            return E;
        }

        /// <summary>
        /// Truncates to whole pixels for the command text; for example, (672.5, 172.5) gives "672
        /// 172".
        /// </summary>
        static string At(Vector3 v) => (int)v.x + " " + (int)v.y;

        static string Touch(string name) => "touch " + At(Engine.Find(name).transform.position);

        static void Tap(params string[] names) => Host.Run(names.Select(Touch).ToArray());

        // Drags tool i of the open tab through the points, or onto cell x,y (75 pixels apart from 560,60).
        static void Drag(int tool, params string[] then)
        {
            var p = E.toolContent.GetChild(tool).position;
            // The first hold grabs the tool, and a second hold 10 pixels to the right follows
            // before the given points.
            Host.Run(new[] { "hold " + At(p), "hold " + At(p + Vector3.right * 10) }.Concat(then).ToArray());
        }

        /// <summary>
        /// Cell x,y is held at 570+75x, 60+75y, which is 10 pixels right of the 560,60 grid origin.
        /// For example, cell 1,1 is "hold 645 135".
        /// </summary>
        static void Place(int tool, int x, int y) => Drag(tool, $"hold {570 + 75 * x} {60 + 75 * y}", "release");

        static void Save(string name) => Host.Run("type FileName " + name, Touch("Save"), Touch("SaveLevel"));

        /// <summary>
        /// Rounds the z angle and wraps it at 360, so a rotation of n turns is expected to read 90
        /// × n.
        /// </summary>
        static int Turn(CellItem c) => Mathf.RoundToInt(c.transform.localRotation.eulerZ) % 360;

        static Color Tint(int x, int y) => E.cells[x, y].GetComponent<Image>().color;

        static int Cells() => E.cellsRoot.GetComponentsInChildren<Cell>().Length;

        [Fact]
        public void FloorsStayOneToTwentyKeepItemsTintToggles()
        {
            var e = Start();
            // Three floors show 60 cells, so there are 20 cells per floor.
            Assert.Equal(("Floors : 3", 60), (e.floorsText.text, Cells()));
            Place(0, 1, 1);
            Place(0, 1, 5);
            var kept = Assert.IsType<CellItem>(e.grid[1, 1, 1]);
            // The third tap changes nothing: 20 cells means one floor, the minimum.
            Tap("FloorMinus", "FloorMinus", "FloorMinus");
            // Only the item at row 5 is removed, and the item at row 1 remains.
            Assert.Equal((20, 1, 1), (Cells(), e.level.items.Count, e.gridRoot.childCount)); // the item on a removed floor goes
            for (int i = 0; i < 20; i++) Tap("FloorPlus");
            // Twenty taps up from one floor stop at 20 floors, or 400 cells. The kept item is the
            // same object, and the removed one does not return.
            Assert.Equal(("Floors : 20", 400, kept, null), (e.floorsText.text, Cells(), e.grid[1, 1, 1], e.grid[1, 5, 1]));
            Tap("ToggleGrid");
            // Hiding the grid zeroes the alpha but keeps each cell's colour, white at 0,0 and
            // green at 0,4. Showing it again brings alpha back to 0.5.
            Assert.Equal((new Color(1, 1, 1, 0), new Color(0, 1, 0, 0)), (Tint(0, 0), Tint(0, 4)));
            Tap("ToggleGrid");
            Assert.Equal(new Color(0, 1, 0, 0.5f), Tint(4, 79));
        }

        [Fact]
        public void CaptureWritesThumbnailsTabsListItems()
        {
            var e = Start();
            var png = new Texture2D(1, 1);
            // Capture writes one PNG each for two rooms and the tank. A file that fails to decode
            // puts its name in place of a size, so a failure shows which file it was.
            Assert.Equal("300x300 450x300 600x300", string.Join(" ", new[] { "Bathroom", "Kitchen", "Tank" }
                .Select(n => png.LoadImage(File.ReadAllBytes($"{Host.DataPath}/{n}.png")) ? png.width + "x" + png.height : n)));
            // Each tab lists its tools in order, read from the first Text under each child of
            // toolContent.
            foreach (var (tab, items) in new[] { ("Rooms", "Bathroom Kitchen"), ("Pipes", "Straight Corner Valve"), ("Props", "Plant Lamp"), ("Buildings", "House"), ("Tanks", "Tank") })
            {
                Tap(tab);
                Assert.Equal(items, string.Join(" ", e.toolContent.Cast<Transform>().Select(t => t.GetComponentInChildren<Text>().text)));
            }
        }

        [Fact]
        public void CopyFollowsShowsFreeSpotsPlacedOnCellLayer()
        {
            var e = Start();
            Drag(0, "hold 1010 450");
            var copy = e.toolContent.GetComponentsInChildren<Image>()[1];
            // While dragged over open space, the copy sits 10 pixels left of the pointer at alpha
            // 0.3.
            Assert.Equal((new Vector3(1000, 450), 0.3f), (copy.transform.position, copy.color.a));
            Host.Run("hold 645 135");
            // Over a free cell it snaps to that cell's centre, 672.5,172.5 for cell 1,1, and its
            // alpha becomes 0.7.
            Assert.Equal((new Vector3(672.5f, 172.5f), 0.7f), (copy.transform.position, copy.color.a));
            Host.Run("release");
            // Releasing moves the copy under gridRoot at full alpha and records it at grid[1,1,1].
            Assert.Equal((copy.gameObject, e.gridRoot, 1f), (e.grid[1, 1, 1].gameObject, copy.transform.parent, copy.color.a));
            Place(1, 1, 1);
            Place(1, 6, 1);
            // Neither extra pipe is added: gridRoot still has one child.
            Assert.Equal(1, e.gridRoot.childCount);
            Assert.False(e.CheckGridAvailability(e.cells[0, 0], null, e.rooms[0])); // a 2x2 room reaches off the grid
            Tap("Props");
            Place(1, 1, 1);
            // A prop goes to layer 2 under the overlay root, so it is placed on cell 1,1 even
            // though that cell already holds a pipe.
            Assert.Equal(e.overlayGridRoot, e.grid[1, 1, 2].transform.parent);
        }

        [Fact]
        public void SolutionAndShuffleKeepTurnsFixedPipeNeverTurns()
        {
            var e = Start();
            Place(0, 0, 0);
            Place(2, 1, 0);
            CellItem plain = e.grid[0, 0, 1], valve = e.grid[1, 0, 1];
            // Randomizes up to 40 times until the plain pipe has turned.
            for (int i = 0; i < 40 && plain.cellData.rotation == 0; i++) Tap("RandomizePipes");
            int turns = plain.cellData.rotation;
            Assert.NotEqual(0, turns);
            Tap("SetSolution", "GetShuffle");
            // After SetSolution and then GetShuffle, the pipe is at 0 both in its data and in its
            // transform.
            Assert.Equal((0, 0), (plain.cellData.rotation, Turn(plain)));
            Tap("GetSolution", "SetShuffle");
            // GetSolution and then SetShuffle bring back the randomized turns, copy them into
            // shuffle and set the transform to 90 degrees per turn.
            Assert.Equal((turns, turns, 90 * turns), (plain.cellData.rotation, plain.cellData.shuffle, Turn(plain)));
            // The valve from tool 2 is Fixed and stays unturned through all of this.
            Assert.Equal((PipeSpecialType.Fixed, 0, 0), (valve.cellData.specialType, valve.cellData.rotation, Turn(valve)));
        }

        [Fact]
        public void SaveNeedsNameListedFileLoadsAfterNew()
        {
            var e = Start();
            Place(2, 0, 0);
            Tap("Rooms");
            Place(1, 2, 5);
            Tap("FloorPlus");
            Host.Run("type Speed 4", "type Infection 7");
            Save("");
            // An empty name leaves the save panel open, and the named save after it goes through.
            Assert.True(e.savePanel.activeSelf);
            Save("lvl");
            Tap("NewLevel");
            // NewLevel resets to three floors, no items and speed 0.
            Assert.Equal((3, 0, 0, 0), (e.floorNumber, e.level.items.Count, e.gridRoot.childCount, e.speedDropDown.value));
            Tap("Load");
            // The load list shows the saved file by its name.
            Assert.Contains("File: text \" lvl\"", Host.Run("show"));
            Host.Run(Touch("File"), "frames 1");
            // One frame after the file is touched, the level is back with four floors, speed 4,
            // infection 7, its name and both items.
            Assert.Equal((4, 4, 7, "lvl", 2), (e.floorNumber, e.speedDropDown.value, e.infectionDropDown.value, e.fileName.text, e.gridRoot.childCount));
            Assert.Equal("Kitchen", e.grid[3, 5, 1].cellData.prefab);
        }

        [Fact]
        public void ShareSendsTheSavedFile()
        {
            Start();
            Tap("ShareCurrentLevel");
            // Sharing before any save starts no activity.
            Assert.Empty(AndroidJavaObject.startedActivities);
            Save("lvl");
            Tap("ShareCurrentLevel");
            var intent = Assert.Single(AndroidJavaObject.startedActivities);
            // After a save, a single SEND intent of type text/xml carries a file URI to the level
            // under the data path's Levels folder.
            Assert.Equal(("android.intent.action.SEND", "text/xml", "file://" + Host.DataPath + "/Levels/lvl.txt"),
                (intent.action, intent.type, intent.extras["android.intent.extra.STREAM"].ToString()));
            Assert.EndsWith("Level Data", (string)intent.extras["android.intent.extra.TEXT"]);
            Assert.EndsWith("Level lvl", (string)intent.extras["android.intent.extra.SUBJECT"]);
        }

        [Fact]
        public void TestPlayNeedsFileEditorReopensIt()
        {
            Start();
            Place(0, 2, 2);
            Tap("Play");
            // With no saved file, Play stays in the editor.
            Assert.Equal("LevelEditor", SceneManager.GetActiveScene().name);
            Save("lvl");
            Tap("Play");
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Example.Scenes.Start("LevelEditor");
            Host.Run("frames 1");
            // Restarting the editor after a test play reopens the saved file one frame later, with
            // its straight pipe in place.
            Assert.Equal(("lvl", "Straight"), (E.fileName.text, E.grid[2, 2, 1].cellData.prefab));
        }
    }
}
