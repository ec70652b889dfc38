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
        static LevelEditor E => Host.Find<LevelEditor>("LevelEditor");

        /// <summary> The code's order: a clean first start, capture (into the data folder), restart. Place drags
        /// tool i of the open tab by its middle onto cell x,y (cells are 75 pixels apart from 560,60). </summary>
        static LevelEditor Start()
        {
            Host.Load("LevelEditor");
            Directory.CreateDirectory(Host.DataPath);
            Host.Run("send LevelEditor CaptureRoomScreenShots", "frames 5");
            Example.Scenes.Start("LevelEditor");
            return E;
        }

        static string At(Vector3 v) => (int)v.x + " " + (int)v.y;

        static void Tap(params string[] names) => Host.Run(names.Select(n => "touch " + At(Engine.Find(n).transform.position)).ToArray());

        static void Grab(int tool)
        {
            var p = E.toolContent.GetChild(tool).position;
            Host.Run("hold " + At(p), "hold " + At(p + Vector3.right * 10));
        }

        static void Place(int tool, int x, int y)
        {
            Grab(tool);
            Host.Run($"hold {570 + 75 * x} {60 + 75 * y}", "release");
        }

        static void Save(string name)
        {
            Host.Run("type FileName " + name);
            Tap("Save", "SaveLevel");
        }

        static int Turn(CellItem c) => (int)System.Math.Round(c.transform.localRotation.eulerZ) % 360;

        static Color Tint(int x, int y) => E.cells[x, y].GetComponent<Image>().color;

        static int Cells() => E.cellsRoot.GetComponentsInChildren<Cell>().Length;

        [Fact]
        public void FloorsStayOneToTwentyKeepItemsThatFitTintToggles()
        {
            Host.Load("LevelEditor");
            var e = E;
            Assert.Contains("Floors : 3", Host.Run("show"));
            Assert.Equal(60, Cells());
            Tap("Pipes");
            Place(0, 1, 1);
            Place(0, 1, 5);
            var kept = e.grid[1, 1, 1];
            Assert.NotNull(kept);
            for (int i = 0; i < 3; i++) Tap("FloorMinus");
            Assert.Equal(20, Cells());
            for (int i = 0; i < 20; i++) Tap("FloorPlus");
            Assert.Equal(("Floors : 20", 400, kept, null), (e.floorsText.text, Cells(), e.grid[1, 1, 1], e.grid[1, 5, 1]));
            Tap("ToggleGrid");
            Assert.Equal((new Color(1, 1, 1, 0), new Color(0, 1, 0, 0)), (Tint(0, 0), Tint(0, 4)));
            Tap("ToggleGrid");
            Assert.Equal(new Color(0, 1, 0, 0.5f), Tint(4, 79));
        }

        [Fact]
        public void CaptureWritesThumbnailsThenTabsListItems()
        {
            var e = Start();
            foreach (var (name, w) in new[] { ("Bathroom", 300), ("Kitchen", 450), ("Tank", 600) })
            {
                var png = new Texture2D(1, 1);
                png.LoadImage(File.ReadAllBytes(Host.DataPath + "/" + name + ".png"));
                Assert.Equal((w, 300), (png.width, png.height));
            }
            foreach (var (tab, items) in new[] { ("Rooms", "Bathroom Kitchen"), ("Pipes", "Straight Corner Valve"), ("Props", "Plant Lamp"), ("Buildings", "House"), ("Tanks", "Tank") })
            {
                Tap(tab);
                Assert.Equal(items, string.Join(" ", e.toolContent.Cast<Transform>().Select(t => t.GetComponentInChildren<Text>().text)));
            }
        }

        [Fact]
        public void CopyFollowsShowsFreeSpotsAndIsPlacedOnCellAndLayer()
        {
            var e = Start();
            Tap("Pipes");
            Grab(0);
            Host.Run("hold 1010 450");
            var copy = e.toolContent.GetComponentsInChildren<Image>()[1];
            Assert.Equal((new Vector3(1000, 450), 0.3f), (copy.transform.position, copy.color.a));
            Host.Run("hold 645 135");
            Assert.Equal((e.cells[1, 1].transform.position + new Vector3(37.5f, 37.5f), 0.7f), (copy.transform.position, copy.color.a));
            Host.Run("release");
            var pipe = e.grid[1, 1, 1];
            Assert.Equal((copy.gameObject, e.gridRoot, 1f), (pipe.gameObject, pipe.transform.parent, copy.color.a));
            Place(1, 1, 1);
            Place(1, 6, 1);
            Assert.Equal(1, e.gridRoot.childCount);
            Tap("Props");
            Place(1, 1, 1);
            Assert.Equal(e.overlayGridRoot, e.grid[1, 1, 2].transform.parent);
        }

        [Fact]
        public void SolutionAndShuffleKeepTurnsFixedPipeNeverTurns()
        {
            var e = Start();
            Tap("Pipes");
            Place(0, 0, 0);
            Place(2, 1, 0);
            CellItem plain = e.grid[0, 0, 1], valve = e.grid[1, 0, 1];
            for (int i = 0; i < 40 && plain.cellData.rotation == 0; i++) Tap("RandomizePipes");
            int turns = plain.cellData.rotation;
            Assert.NotEqual(0, turns);
            Tap("SetSolution", "GetShuffle");
            Assert.Equal((0, 0), (plain.cellData.rotation, Turn(plain)));
            Tap("GetSolution", "SetShuffle");
            Assert.Equal((turns, turns, 90 * turns), (plain.cellData.rotation, plain.cellData.shuffle, Turn(plain)));
            Assert.Equal((PipeSpecialType.Fixed, 0, 0), (valve.cellData.specialType, valve.cellData.rotation, Turn(valve)));
        }

        [Fact]
        public void SaveNeedsNameListedFileLoadsBackAfterNewLevel()
        {
            var e = Start();
            Tap("Rooms");
            Place(1, 2, 5);
            Tap("Pipes");
            Place(2, 0, 0);
            Tap("FloorPlus");
            Host.Run("type Speed 4", "type Infection 7");
            Save("");
            Assert.Equal((true, false), (e.savePanel.activeSelf, Directory.Exists(Host.DataPath + "/Levels")));
            Save("lvl");
            Assert.False(e.savePanel.activeSelf);
            Tap("NewLevel");
            Assert.Equal((3, 0, 0, 0), (e.floorNumber, e.level.items.Count, e.gridRoot.childCount, e.speedDropDown.value));
            Tap("Load");
            Assert.Contains("File: text \" lvl\"", Host.Run("show"));
            Tap("File");
            Host.Run("frames 2");
            Assert.Equal((4, 4, 7, "lvl", 2), (e.floorNumber, e.speedDropDown.value, e.infectionDropDown.value, e.fileName.text, e.gridRoot.childCount));
            Assert.Equal(("Kitchen", PipeSpecialType.Fixed), (e.grid[3, 5, 1].cellData.prefab, e.grid[0, 0, 1].cellData.specialType));
        }

        [Fact]
        public void ShareSendsTheSavedFile()
        {
            Start();
            Save("lvl");
            Tap("ShareCurrentLevel");
            Assert.Contains("activity: android.intent.action.SEND text/xml android.intent.extra.STREAM=file://" + Host.DataPath + "/Levels/lvl.txt,"
                + " android.intent.extra.TEXT=Pipe Infector Level Data, android.intent.extra.SUBJECT=Pipe Infector Level lvl", Host.Run("show"));
        }

        [Fact]
        public void TestPlayNeedsFileLoadsGameAndEditorReopensIt()
        {
            Start();
            Tap("Pipes");
            Place(0, 2, 2);
            Tap("Play");
            Assert.Equal("LevelEditor", SceneManager.GetActiveScene().name);
            Save("lvl");
            Tap("Play");
            Assert.Equal(("Game", Host.DataPath + "/Levels/lvl.txt"), (SceneManager.GetActiveScene().name, PlayerPrefs.GetString("TestLevel")));
            Example.Scenes.Start("LevelEditor");
            Host.Run("frames 2");
            Assert.Equal(("lvl", "Straight"), (E.fileName.text, E.grid[2, 2, 1].cellData.prefab));
        }
    }
}
