/*
 * Builds a level in code and registers this scene's commands. A GameManager owns a six-by-four
 * room that holds two doors, a sink and a toilet. The scene also gets a resident prefab, the
 * infector, the canvas counter, collect icon and back button, and the fast-forward effect and
 * clouds. No resident exists after Build. The "resident" command copies the stored prefab, and the
 * static fields carry that prefab and a running count from Build to the command, so Build must run
 * first. The "status" command lists every Actor's state and material colour, followed by three
 * PlayerPrefs entries.
 */
using System.Linq;
using Mivalix.PipeInfector;
using Spine.Unity;
using UnityEngine;
using B = Example.Build;
using static Mivalix.PipeInfector.Actor;
using static Mivalix.PipeInfector.Appliance;

namespace Example
{
    /// <summary> What the back button's OnClick calls. </summary>
    public class SceneLoader : MonoBehaviour
    {
        /// <summary>
        /// The back button's persistent listener calls this with the string "LevelSelection".
        /// </summary>
        public void Load(string scene) => UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
    }

    /// <summary> A level; the world is in units (residents walk half a unit a second), the canvas in pixels. </summary>
    public static class GameScene
    {
        /// <summary>
        /// The resident template that Build registers as a prefab. The "resident" command copies it
        /// with Object.Instantiate.
        /// </summary>
        static GameObject resident;
        /// <summary>
        /// Build resets the count, so residents in a rebuilt scene are numbered from Resident1
        /// again.
        /// </summary>
        static int residents;

        public static void Build()
        {
            var gm = B.Object("GameManager", null, 0, 0, typeof(AudioSource), typeof(GameManager)).GetComponent<GameManager>();
            gm.target = 2;
            var room = B.Add<Room>("Room", gm.transform);
            room.width = 6;
            room.height = 4;
            Sprite("Room", room.transform, 0, 0);
            // Each Put gives the position in the room, the kind, the facing, the animation the
            // resident plays there and the offset where the resident stands. The front door plays
            // ExitRoom; the side door plays Walk.
            Put(room, "FrontDoor", 1.5f, 0, Type.Door, Facing.Front, ActorAnimation.ExitRoom, 0, -0.1f);
            Put(room, "SideDoor", -2.8f, 0, Type.Door, Facing.Side, ActorAnimation.Walk, 0.6f, 0);
            var sink = Put(room, "Sink", -0.5f, 0.4f, Type.Appliance, Facing.Front, ActorAnimation.WashHandsBack, 0, -0.4f);
            // The sink's two markers are child sprites 0.3 units to either side of it and 0.3
            // units above.
            sink.markers = new[] { Sprite("SinkIn", sink.transform, -0.3f, 0.3f), Sprite("SinkOut", sink.transform, 0.3f, 0.3f) };
            var toilet = Put(room, "Toilet", 2.8f, 0.2f, Type.Appliance, Facing.Side, ActorAnimation.DumpSide, 0.3f, -0.2f);
            toilet.reverseFacing = true;
            // The negative x scale mirrors the toilet's sprite; reverseFacing is set together with
            // it.
            toilet.transform.localScale = new Vector3(-1, 1, 1);

            var toolbox = B.Object("ToolboxHolder", null);
            // The toolbox holder becomes a prefab for the actor, with its sprite child carrying an
            // Animation.
            Sprite("Toolbox", toolbox.transform, 0, 0).gameObject.AddComponent<Animation>();
            var actor = B.Object("Resident", null, 0, 0, typeof(SkeletonAnimation), typeof(MeshRenderer), typeof(AudioSource), typeof(Actor)).GetComponent<Actor>();
            actor.walkSounds = new[] { B.Clip("Step1", 0.3f), B.Clip("Step2", 0.3f) };
            actor.manActorInfectedSound = B.Clip("InfectedMan");
            actor.womenActorInfectedSound = B.Clip("InfectedWoman");
            actor.toolboxPrefab = B.Prefab(toolbox);
            // The Resident object is registered as a prefab and is not used directly; residents
            // are copies of it.
            resident = B.Prefab(actor.gameObject);
            residents = 0;

            var infector = B.Add<AnimationHandler>("Infector", null, -5, 1);
            infector.skeleton = infector.gameObject.AddComponent<SkeletonAnimation>();
            // The infector starts on a looping Idle on track 0, which "show" reports as
            // "0:Idle(loop)".
            infector.skeleton.state.SetAnimation(0, "Idle", true);
            infector.gameManager = gm;
            // The manager and the infector each hold a reference to the other.
            gm.infector = infector;

            var canvas = B.Canvas();
            B.EventSystem();
            var skull = B.Add<SkeletonGraphic>("CounterSkull", canvas, 100, 820);
            skull.AnimationState.SetAnimation(0, "Idle", true);
            gm.counterText = B.Text("Counter", canvas, 230, 820, 150, 60, "0/0");
            // The collect icon sits at 800,450 inside its own holder. Its target is an empty child
            // of the counter skull, so a collected icon heads for the counter.
            var icon = B.Image("InfectIcon", B.Object("InfectIconHolder", canvas, 800, 450).transform, 0, 0, 80, 80);
            var collect = icon.gameObject.AddComponent<InfectCollect>();
            collect.target = (RectTransform)B.Object("CounterTarget", skull.transform).transform;
            collect.gameManager = gm;
            var loader = B.Add<SceneLoader>("SceneLoader", null);
            // A click calls loader.Load("LevelSelection").
            B.Button("BackButton", canvas, 1520, 820, 100, 100, loader, "Load", "LevelSelection").gameObject.AddComponent<BackButton>();

            var ff = B.Add<AudioSource>("FFEffect", null);
            ff.clip = B.Clip("FastForward", 2);
            var effect = ff.gameObject.AddComponent<FFEffect>();
            effect.ffSprite = B.Sprite("FFLine", 4, 100);
            effect.numberOfLines = 8;
            // The effect is built inactive, and "ff on" activates it. The "ff" reply reports the
            // AudioSource's enabled flag.
            ff.gameObject.SetActive(false);
            var clouds = B.Add<CloudsMove>("Clouds", null);
            clouds.clouds = new[] { Sprite("Cloud1", clouds.transform, -4, 4).transform, Sprite("Cloud2", clouds.transform, 3, 4.5f).transform };

            Commands.scene["resident"] = Resident;
            // For example, "water Sink 1" sets waterIn to true and answers "water in". Any other
            // value answers "no water", and an unknown name answers "no appliance".
            Commands.scene["water"] = a => Find<Appliance>(a[1]) is Appliance ap ? ((ap.waterIn = a[2] == "1") ? "water in" : "no water") : "no appliance";
            Commands.scene["ff"] = a =>
            {
                var fx = Find<AudioSource>("FFEffect");
                fx?.gameObject.SetActive(a[1] == "on");
                return "sound " + (fx?.enabled == true ? "on" : "off");
            };
            Commands.scene["tutorial"] = a =>
            {
                // Each "tutorial on" adds another Tutorial object. "off" destroys the one that
                // Engine.Find returns.
                if (a[1] == "on") new GameObject("Tutorial", typeof(TutorialManager));
                else Object.DestroyImmediate(Engine.Find("Tutorial"));
                return "";
            };
            // Residents' states and fades, and the counts.
            Commands.scene["status"] = a => string.Concat(Engine.SceneObjects().Select(g => g.GetComponent<Actor>()).Where(r => r != null)
                .Select(r => r.name + " " + r.state + " " + r.GetComponent<MeshRenderer>().material.color + "\n")) + string.Join(" ",
                new[] { "Infect" + PlayerPrefs.GetInt("Area", 1) + "-" + PlayerPrefs.GetInt("Stage", 1), "Infection", "ToolBox" }.Select(k => k + "=" + PlayerPrefs.GetString(k, "-")));
        }

        /// <summary>
        /// Gives default, which is null for components, when no object has that name.
        /// </summary>
        static T Find<T>(string name) => Engine.Find(name) is GameObject go ? go.GetComponent<T>() : default;

        /// <summary>
        /// Build.Sprite caches sprites by name, so objects with the same name share one placeholder
        /// sprite.
        /// </summary>
        static SpriteRenderer Sprite(string name, Transform parent, float x, float y)
        {
            var sprite = B.Add<SpriteRenderer>(name, parent, x, y);
            sprite.sprite = B.Sprite(name);
            return sprite;
        }

        /// <summary>
        /// Every appliance is a sprite child of the room. A door gets an "Open" animation clip, and
        /// any other kind gets "On".
        /// </summary>
        static Appliance Put(Room room, string name, float x, float y, Type kind, Facing facing, ActorAnimation animation, float useX, float useY)
        {
            var a = Sprite(name, room.transform, x, y).gameObject.AddComponent<Appliance>();
            a.type = kind;
            a.facing = facing;
            a.activateAnimation = animation;
            a.useOffset = new Vector3(useX, useY, 0);
            a.gameObject.AddComponent<Animation>().clip = kind == Type.Door ? "Open" : "On";
            return a;
        }

        /// <summary> resident APPLIANCE SECONDS TOOLBOX [male|female], as the level does. </summary>
        static string Resident(string[] a)
        {
            var appliance = Find<Appliance>(a[1]);
            // The seconds are parsed before the appliance check, so a bad number answers "bad
            // command" even for an unknown appliance. a[3] must be present as well.
            float seconds = float.Parse(a[2], System.Globalization.CultureInfo.InvariantCulture);
            bool toolbox = a[3] == "1";
            if (appliance == null) return "no appliance " + a[1];
            var actor = Object.Instantiate(resident).GetComponent<Actor>();
            // The pre-increment makes the first resident Resident1.
            actor.name = "Resident" + ++residents;
            // Only a last word of exactly "female" gives a female resident. With just four words
            // the last word is the toolbox flag, so the resident is male.
            actor.sex = a.Last() == "female" ? Actor.Sex.Female : Actor.Sex.Male;
            // AssignTask gets the appliance's enclosing room and returns the door the resident
            // uses, for example "Resident1 enters by SideDoor".
            var door = actor.AssignTask(appliance.GetComponentInParent<Room>(), appliance, seconds, toolbox);
            return actor.name + " enters by " + door.name;
        }
    }
}
