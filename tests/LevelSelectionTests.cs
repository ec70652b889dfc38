/*
 * Tests the level selection screen: a horizontal street of stage cards for each area, which snaps
 * so that one card sits at x = 800. The screen also has street toggles, area locks based on the
 * Infection total, a purchase that unlocks the next infector, and a performance panel. Cards are
 * found by scanning scene objects for LevelSelectionLevel and skipping fill cards. Tests set
 * PlayerPrefs before loading, touch screen points, advance frames, and read back prefs, sounds,
 * texts and Spine animation names.
 */
using System.Linq;
using Mivalix.PipeInfector;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class LevelSelectionTests
    {
        /// <summary>
        /// The last test shows this id raising Unlock while a different id leaves it alone.
        /// </summary>
        const string UnlockId = "com.mivalix.pipeinfector.unlock_infector";

        static LevelSelectionLevel Card(int area, int stage) => Cards().First(c => c.area == area && c.stage == stage);

        /// <summary> The stage card snapped to the middle of the screen. </summary>
        static LevelSelectionLevel Centre() => Cards().Single(c => c.transform.position.x == 800);

        /// <summary>
        /// Centre's Single needs exactly one of these cards at x = 800, so snapping must land
        /// precisely.
        /// </summary>
        static LevelSelectionLevel[] Cards() =>
            Engine.SceneObjects().Select(g => g.GetComponent<LevelSelectionLevel>()).Where(c => c != null && !c.isFill).ToArray();

        static string Anim(SkeletonGraphic g) => g.AnimationState.GetCurrent(0).Animation;

        static string Scene => SceneManager.GetActiveScene().name;

        [Fact]
        public void StreetShowsStagesMovesAndGoesHome()
        {
            // With stage 1-1 played, the street centres on 1-2 after 30 frames, and 1-1's counter
            // reads 7/9.
            Host.Load("LevelSelection", ("Stars1-1", 3), ("Infect1-1", 7));
            Host.Run("frames 30");
            var first = Card(1, 1);
            Assert.Equal(("No. 1/30", "7/9", "3Stars"), (first.levelNameText.text, first.infectionCounter.text, Anim(first.stars)));
            Assert.Equal(Card(1, 2), Centre());
            Assert.Equal("LvlCounter01", Anim(Centre().startButton));

            // Touching the right edge moves forward one stage. Stage 1-3 is locked and hides its
            // infection counter, and two touches on the left return to 1-1.
            Host.Run("touch 1520 450", "frames 30");
            Assert.Equal(3, Centre().stage);
            Assert.Equal("LockedArea01Idle", Anim(Centre().startButton));
            Assert.False(Centre().infectionCounter.gameObject.activeSelf);
            Host.Run("touch 80 450", "frames 30", "touch 80 450", "frames 30");
            Assert.Equal(Card(1, 1), Centre());
            var m = Host.Find<LevelSelectionManager>("Canvas");
            Host.Run("drag 300 450 1300 450"); // past the first stage: the street stops at its start
            // The street is clamped at 0 while dragged, and 60 frames later it snaps back to 1-1.
            Assert.Equal(0, m.root.anchoredPosition.x);
            Host.Run("frames 60");
            Assert.Equal(Card(1, 1), Centre());

            // The toggle at 800,40 opens the third street. It shows its first stage locked by area
            // with the purchase panel visible, and only the third toggle is enabled.
            Host.Run("touch 800 40", "frames 30");
            Assert.Equal(("No. 1/45", "LockedArea03Idle"), (Centre().levelNameText.text, Anim(Centre().startButton)));
            Assert.True(Centre().purchasePanel.activeSelf);
            Assert.Equal(new[] { false, false, true, false, false }, m.streetToggles.Select(t => t.enabled));

            Host.Run("touch 80 840", "touch 1520 450", "frames 40"); // next stage while the fade runs
            // The scene has switched to Menu, and the touch on the next stage made while the fade
            // ran did not stop it.
            Assert.Equal("Menu", Scene);

            // Every stage played: the street starts at its end, and stops there.
            Host.Load("LevelSelection", Constants.stageCountsInAreas.SelectMany((n, a) => Enumerable.Range(1, n).Select(st => ("Stars" + (a + 1) + "-" + st, 1))).ToArray());
            m = Host.Find<LevelSelectionManager>("Canvas");
            Host.Run("frames 60", "drag 1300 450 300 450");
            // Dragging back from the end stays between the last two card positions, 900 apart, and
            // then snaps to area 5, stage 61.
            Assert.InRange(m.root.anchoredPosition.x, -(m.levels.Count - 1) * 900f, -(m.levels.Count - 2) * 900f);
            Host.Run("frames 60");
            Assert.Equal(Card(5, 61), Centre());
        }

        [Fact]
        public void OpenStageIsStoredAndGameLoads()
        {
            Host.Load("LevelSelection", ("Stars1-1", 3));
            PlayerPrefs.SetString("TestLevel", "Custom");
            // Touching start on the centred stage 1-2 plays Start, stores Area 1 and Stage 2 and
            // clears TestLevel. Game loads within 60 frames.
            Host.Run("frames 30", "touch 800 170");
            Assert.Equal("Start", Host.Find<AudioSource>("SoundFX").played.Single().name);
            Host.Run("frames 60");
            Assert.Equal("Game", Scene);
            Assert.Equal((1, 2, ""), (PlayerPrefs.GetInt("Area"), PlayerPrefs.GetInt("Stage"), PlayerPrefs.GetString("TestLevel")));
        }

        [Fact]
        public void UnplayedPreviousStageAndClosedAreaReject()
        {
            Host.Load("LevelSelection");
            // With nothing played, moving one stage right and touching start rejects with the
            // locked message.
            Host.Run("frames 30", "touch 1520 450", "frames 30", "touch 800 170");
            Assert.Equal("Reject", Host.Find<AudioSource>("SoundFX").played.Single().name);
            Assert.Equal("LOCKED!!!\nINFECT PREVIOUS BUILDINGS FIRST", Host.Find<Text>("MessageText").text);

            Host.Load("LevelSelection", ("Infection", 100));
            // The street behind the toggle at 680,40 needs 170. With 100 it shows 70 remaining and
            // rejects with no message, and nothing is stored or unlocked.
            Host.Run("frames 30", "touch 680 40", "frames 30", "touch 800 170");
            Assert.Equal("170 REQUIRED\n<color=#FFFF00>70</color> REMAINED", Centre().youNeedText.text);
            Assert.Equal("Reject", Host.Find<AudioSource>("SoundFX").played.Single().name);
            Assert.Equal("", Host.Find<Text>("MessageText").text);
            Host.Run("frames 60");
            Assert.Equal(("LevelSelection", false, 0), (Scene, PlayerPrefs.HasKey("Stage"), PlayerPrefs.GetInt("Unlock")));
        }

        [Fact]
        public void ReachingRequirementUnlocksNextInfector()
        {
            Host.Load("LevelSelection", ("Infection", 170));
            // At exactly 170 the next infector shows after 70 frames. Within 200 more, Unlock is
            // 1, LOOK_AT_THAT progress is 100 and the first card reads No. 1/40.
            Host.Run("frames 30", "touch 680 40", "frames 70");
            Assert.Equal("Infector02Idle", Anim(Host.Find<SkeletonGraphic>("Infector")));
            Host.Run("frames 200");
            Assert.Equal(1, PlayerPrefs.GetInt("Unlock"));
            Assert.Equal(100, Social.progress["LOOK_AT_THAT"]);
            Assert.Equal(("No. 1/40", "LvlCounter02"), (Centre().levelNameText.text, Anim(Centre().startButton)));
            Assert.False(Centre().purchasePanel.activeSelf);
        }

        [Fact]
        public void UnlockButtonBuysOnceOnlyWhenPaidAndInteractableAndOnlyItsProduct()
        {
            Host.Load("LevelSelection", ("Infection", 100));
            // Without payment, the purchase touch unlocks nothing.
            Host.Run("frames 30", "touch 680 40", "frames 30", "touch 900 390", "frames 300");
            Assert.Equal(0, PlayerPrefs.GetInt("Unlock"));
            try
            {
                // Reset in finally, so a failed assertion does not leave it set for later tests.
                Store.Pays = true;
                Host.Run("touch 800 40", "frames 30", "touch 900 390", "frames 300"); // street 3: its button is not interactable
                Assert.Equal(0, PlayerPrefs.GetInt("Unlock"));
                Host.Run("touch 680 40", "frames 30", "touch 900 390", "frames 70");
            }
            finally
            {
                Store.Pays = false;
            }
            Assert.Equal(1, PlayerPrefs.GetInt("Unlock"));
            Assert.Equal("Infector02Idle", Anim(Host.Find<SkeletonGraphic>("Infector")));
            Assert.Equal(100, Social.progress["LOOK_AT_THAT"]);
            Host.Run("frames 200");
            Assert.Equal("LvlCounter02", Anim(Centre().startButton));

            // Calling the purchase handler directly: a different product id leaves Unlock at 1,
            // and the unlock id raises it to 2.
            Centre().PurchaseInfector(new Product(new ProductDefinition("other", ProductType.Consumable)));
            Assert.Equal(1, PlayerPrefs.GetInt("Unlock"));
            Centre().PurchaseInfector(new Product(new ProductDefinition(UnlockId, ProductType.NonConsumable)));
            Assert.Equal(2, PlayerPrefs.GetInt("Unlock"));
        }

        [Fact]
        public void PerformancesSumEachAreaAndHideLockedOnes()
        {
            // Area 1 has two stage keys, so Buildings reads 2/30 even though 1-2 has no stars.
            // Stars sum 3 + 0 = 3 and infected 9 + 5 = 14. With Unlock 1, areas 1 and 2 are shown
            // and areas 3 to 5 show their locks.
            Host.Load("LevelSelection", ("Unlock", 1), ("Stars1-1", 3), ("Stars1-2", 0), ("Infect1-1", 9), ("Infect1-2", 5), ("Stars2-1", 2), ("Infect2-1", 8));
            Host.Run("frames 30", "touch 1520 700");
            var texts = new[] { "Buildings1", "Stars1", "Infected1", "Buildings2", "Stars2", "Infected2", "Buildings3", "Infected5" };
            Assert.Equal(new[] { "2/30", "3/90", "14/246", "1/40", "2/120", "8/312", "0/45", "0/854" }, texts.Select(n => Host.Find<Text>(n).text));
            Assert.Equal(new[] { true, true, false, false, false }, Enumerable.Range(1, 5).Select(i => Engine.Find("Area" + i).activeSelf));
            Assert.Equal(new[] { false, false, true, true, true }, Enumerable.Range(1, 5).Select(i => Engine.Find("Locked" + i).activeSelf));
        }
    }
}
