/*
 * Drives the game scene through Host text commands and checks residents, the infector, the
 * infection icon, the fast-forward effect, the clouds and the back key. Each test starts with
 * Host.Load, which resets the data path and PlayerPrefs. Time then advances either with a fixed
 * "frames N" command or with Until, which returns the number of frames it ran so that animation
 * lengths can be asserted as narrow ranges. Helpers read state back: the current Spine track, the
 * renderer colour, the door a resident stands at and the two stored infection values.
 */
using System;
using System.Linq;
using Mivalix.PipeInfector;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class GameTests
    {
        // Runs frames until the condition holds; returns how many it took.
        static int Until(Func<bool> done)
        {
            int n = 0;
            for (; !done(); Engine.Frame())
                Assert.True(++n < 1500, "timed out");
            return n;
        }

        // A track's animation, with a trailing _ when it loops (the game's notation).
        static string Track(Spine.AnimationState state, int track = 0) =>
            state.GetCurrent(track).Animation + (state.GetCurrent(track).Loop ? "_" : "");

        /// <summary>
        /// The command's output starts with the new actor's name, as in "Resident1 enters by …", so
        /// its first word finds the actor that was just created.
        /// </summary>
        static Actor Send(string command) => Host.Find<Actor>(Host.Run(command).Split(' ')[0]);

        // The door whose doorway (or spot inside) the resident is at.
        static Appliance Door(Actor actor, bool inside) => Host.Find<Room>("Room").GetComponentsInChildren<Appliance>()
            .Single(a => a.type == Appliance.Type.Door && a.GetUsePosition(inside) == actor.transform.position);

        /// <summary>
        /// The tests read the red channel of this colour to follow the resident's shade while
        /// passing through a door.
        /// </summary>
        static Color Shade(Actor actor) => actor.GetComponent<MeshRenderer>().material.color;

        /// <summary>
        /// These are the per-stage value stored under Infect2-3 and the overall Infection value;
        /// the second test loads area 2, stage 3 to match.
        /// </summary>
        static (int, int) Counts() => (PlayerPrefs.GetInt("Infect2-3"), PlayerPrefs.GetInt("Infection"));

        [Fact]
        public void ResidentWithoutWaterUsesTheApplianceAndLeaves()
        {
            Host.Load("Game");
            var output = Host.Run("resident Sink 2 0");
            var actor = Host.Find<Actor>("Resident1");
            var door = Door(actor, false);
            var skeleton = actor.GetComponent<SkeletonAnimation>().state;
            Assert.Equal("Resident1 enters by " + door.name, output);
            // A door facing front starts a looping EnterRoom animation, and any other facing
            // starts a looping walk.
            Assert.Equal(door.facing == Appliance.Facing.Front ? "EnterRoom_" : "Walk_", Track(skeleton));
            Host.Run("frames 60");
            // Sixty frames into entering, red sits between 0.4 and 0.6. It is back to white once
            // the resident walks.
            Assert.InRange(Shade(actor).r, 0.4f, 0.6f);
            Until(() => actor.state == Actor.State.Walking);
            Assert.Equal(Color.white, Shade(actor));

            var sink = Host.Find<Appliance>("Sink");
            Until(() => actor.state == Actor.State.UsingAppliance);
            Assert.Equal(sink.GetUsePosition(), actor.transform.position);
            Assert.Equal("WashHandsBack_", Track(skeleton));
            Assert.Equal("On", sink.GetComponent<Animation>().playing);
            // Using the sink lasts about 120 frames; the range 119 to 121 allows for the frame on
            // which the state changes. Afterwards the sink's animation has stopped and every one
            // of its markers is enabled.
            Assert.InRange(Until(() => actor.state == Actor.State.Walking), 119, 121);
            Assert.Null(sink.GetComponent<Animation>().playing);
            Assert.All(sink.markers, m => Assert.True(m.enabled));

            Until(() => actor.state == Actor.State.Finished);
            // The finished resident is matched to an exit by its door's inside use position, and
            // it plays that door's activate animation on a loop.
            var exit = Door(actor, true);
            Assert.Equal(exit.activateAnimation + "_", Track(skeleton));
            Host.Run("frames 100");
            // After 100 more frames red is 0 for an exit facing front and 1 otherwise. The
            // resident is destroyed about 20 frames later, which Unity's null check on actor
            // detects.
            Assert.Equal(exit.facing == Appliance.Facing.Front ? 0 : 1, Shade(actor).r);
            Assert.InRange(Until(() => actor == null), 19, 21);
        }

        [Fact]
        public void ResidentWithWaterIsInfectedWhileBelowTheTarget()
        {
            // Loads stage 2-3 with a stored stage value of 1 and a total of 5. The water command
            // then puts water in the sink used by the next residents.
            Host.Load("Game", ("Area", 2), ("Stage", 3), ("Infect2-3", 1), ("Infection", 5));
            var sounds = Host.Find<AudioSource>("GameManager").played;
            Host.Run("water Sink 1");
            var actor = Send("resident Sink 6 1");
            var toolbox = Engine.Find("Toolbox");
            Until(() => actor.state == Actor.State.UsingAppliance);
            // About 180 frames pass between starting to use the sink and dying. Death plays
            // Infected and a male sound, and it moves the toolbox out so its parent has no parent.
            // The toolbox plays its collect animation, and the stored ToolBox count rises by one.
            Assert.InRange(Until(() => actor.state == Actor.State.Die), 179, 181);
            Assert.Equal("Infected", Track(actor.GetComponent<SkeletonAnimation>().state));
            Assert.Equal("InfectedMan", sounds.Last().name);
            Assert.Null(toolbox.transform.parent.parent);
            Assert.Equal("ToolboxCollect", toolbox.GetComponent<Animation>().playing);
            Assert.Equal(Constants.defaultToolboxCount + 1, PlayerPrefs.GetInt("ToolBox"));
            Assert.InRange(Until(() => actor == null), 299, 301);
            Assert.True(toolbox == null);
            Assert.Equal((1, 5), Counts()); // not above the stage's best of 1

            actor = Send("resident Sink 6 0 female");
            Until(() => actor.state == Actor.State.Die);
            Assert.Equal("InfectedWoman", sounds.Last().name);
            // The stored values change between 115 and 125 frames after this death, moving from
            // (1, 5) to (2, 6).
            Host.Run("frames 115");
            Assert.Equal((1, 5), Counts());
            Host.Run("frames 10");
            Assert.Equal((2, 6), Counts());

            // Target 2 reached: the next resident uses the sink and leaves (dying would time this out).
            actor = Send("resident Sink 6 0");
            Until(() => actor.state == Actor.State.Finished);
        }

        [Fact]
        public void InfectorPlaysOnTrackOneAndGoesBackToIdle()
        {
            Host.Load("Game");
            var state = Host.Find<SkeletonAnimation>("Infector").state;
            // ChangeAnimation plays on track 1, and a name ending in _ loops, as Track shows.
            // AnimationComplete returns to a looping Idle.
            Host.Run("send Infector ChangeAnimation Attack");
            Assert.Equal("Attack", Track(state, 1));
            Host.Run("send Infector ChangeAnimation Laugh_");
            Assert.Equal("Laugh_", Track(state, 1));
            Host.Run("send Infector AnimationComplete");
            Assert.Equal("Idle_", Track(state, 1));
        }

        [Fact]
        public void InfectionIconFliesToTheCounterThenGoes()
        {
            Host.Load("Game");
            var icon = Host.Find<Image>("InfectIcon");
            var skull = Host.Find<SkeletonGraphic>("CounterSkull");
            Host.Run("frames 30");
            // After 30 frames the icon rests at 800,450, and only AnimationComplete starts its
            // flight.
            Assert.Equal(new Vector3(800, 450, 0), icon.transform.position);
            Host.Run("send InfectIcon AnimationComplete");
            // The skull starts Activate 5 to 15 frames later. By then the icon sits on the skull,
            // scaled to 0.6 and fully transparent, and the counter reads 0/2.
            Assert.InRange(Until(() => Track(skull.AnimationState) == "Activate"), 5, 15);
            Assert.Equal(skull.transform.position, icon.transform.position);
            Assert.Equal(0.6f, icon.transform.localScale.x, 3);
            Assert.Equal(0f, icon.color.a);
            Assert.Equal("0/2", Host.Find<Text>("Counter").text);
            // About 90 frames later the skull is back to looping Idle and the icon's holder has
            // been removed.
            Assert.InRange(Until(() => Track(skull.AnimationState) == "Idle_"), 88, 91);
            Assert.Null(Engine.Find("InfectIconHolder"));
        }

        [Fact]
        public void FastForwardShowsJitteringLinesAndSoundUntilHidden()
        {
            Host.Load("Game");
            // The command returns the sound state, and turning the effect on activates all eight
            // line children of FFEffect.
            Assert.Equal("sound on", Host.Run("ff on"));
            var ff = Engine.Find("FFEffect").transform;
            var lines = ff.Cast<Transform>().ToList();
            Assert.Equal(8, lines.Count(l => l.gameObject.activeSelf));
            var before = lines.Select(l => l.localPosition).ToList();
            Host.Run("frames 30");
            // After 30 frames every line has left its starting spot and stays within 20
            // horizontally and 5 vertically, while the parent's own y stays between -10 and 0.
            Assert.All(lines, l => Assert.True(!before.Contains(l.localPosition) && Math.Abs(l.localPosition.x) <= 20 && Math.Abs(l.localPosition.y) <= 5));
            Assert.InRange(ff.localPosition.y, -10f, 0f);

            Assert.Equal("sound off", Host.Run("ff off"));
            Assert.Equal(0, lines.Count(l => l.gameObject.activeSelf));
            // Turning it on again reactivates the lines, counted afresh from the children.
            Assert.Equal("sound on", Host.Run("ff on"));
            Assert.Equal(8, ff.Cast<Transform>().Count(l => l.gameObject.activeSelf));
        }

        [Fact]
        public void CloudsDriftAndBackKeyLeavesUnlessATutorialIsShown()
        {
            Host.Load("Game");
            var cloud = Engine.Find("Cloud1").transform;
            // Samples the cloud's x every 60 frames, 50 times. It stays between about -7 and -1
            // and spans more than 4, at a constant height of 4.
            var xs = Enumerable.Range(0, 50).Select(_ => { Host.Run("frames 60"); return cloud.position.x; }).ToList();
            Assert.All(xs, x => Assert.InRange(x, -7.001f, -0.999f));
            Assert.True(xs.Max() - xs.Min() > 4);
            Assert.Equal(4f, cloud.position.y);

            // While a tutorial is shown, Escape plus one frame leaves the scene as it was. Without
            // one, Escape loads LevelSelection at once, with no frame needed.
            Host.Run("tutorial on", "key Escape", "frames 1");
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Host.Run("tutorial off", "key Escape");
            Assert.Equal("LevelSelection", SceneManager.GetActiveScene().name);
        }
    }
}
