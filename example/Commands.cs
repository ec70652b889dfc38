/*
 * Turns one typed line into simulated play and reports on the result. Run splits the line on
 * spaces and handles the built-in verbs first. It then falls back to the scene dictionary, which
 * each scene's Build fills with its own verbs. Every input step sets the pointer, key or field and
 * then runs one Engine frame, so components see each change in its own frame. Show reads the scene
 * back as text. A missing argument, an unparsable number or an unknown key name comes back as "bad
 * command" with the help text, not as an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary> The commands a player gives, one a line; each runs the frames it needs and answers what it did. </summary>
    public static class Commands
    {
        /// <summary>
        /// Returned after "unknown command" or "bad command", so it lists every verb, both built-in
        /// and registered by scenes.
        /// </summary>
        public const string Help = "touch X Y | drag X1 Y1 X2 Y2 | key NAME | type OBJECT TEXT | send OBJECT METHOD [ARG] | frames N | show | quit"
            + " | the scene's own: " + "resident, water, ff, tutorial, status (Game); hold, release (LevelEditor); ad (Menu)";

        /// <summary> Commands that belong to one scene's host part, by name. </summary>
        public static Dictionary<string, Func<string[], string>> scene = new Dictionary<string, Func<string[], string>>();

        /// <summary> Runs one command; null means quit. </summary>
        public static string Run(string line)
        {
            // RemoveEmptyEntries keeps repeated spaces from making empty arguments. A blank line
            // gives an empty array and is answered with an empty string, without running a frame.
            var a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return "";
            try
            {
                // Built-in verbs are matched before the scene dictionary, so a scene command with
                // the same name would never run.
                switch (a[0])
                {
                    case "quit": return null;
                    // "frames" with no count fails on a[1] with IndexOutOfRangeException, which is
                    // caught below as a bad command.
                    case "frames": Engine.Frames(int.Parse(a[1])); return "";
                    case "show": return Show();
                    // A touch is a press and then a release at the same point, each followed by
                    // its own frame, so it takes two frames.
                    case "touch":
                        Pointer(F(a[1]), F(a[2]), true);
                        Pointer(F(a[1]), F(a[2]), false);
                        return "";
                    case "drag":
                        Drag(F(a[1]), F(a[2]), F(a[3]), F(a[4]));
                        return "";
                    case "key":
                        Input.PressKey(Enum.Parse<KeyCode>(a[1], true));
                        Engine.Frame();
                        return "";
                    // The remaining words are joined back with single spaces, so the typed text
                    // may contain spaces. With no words after the object name, the text is empty.
                    case "type": return Type(a[1], string.Join(" ", a.Skip(2)));
                    case "send":
                        var go = Engine.Find(a[1]);
                        if (go == null) return "no object " + a[1];
                        // All words after the method name are passed as one string, or null when
                        // there are none. For example, "send Menu Open a b" calls Open with "a b".
                        go.SendMessage(a[2], a.Length > 3 ? (object)string.Join(" ", a.Skip(3)) : null);
                        Engine.Frame();
                        return "";
                }
                // Scene commands receive the whole split array, with the verb itself at index 0.
                return scene.TryGetValue(a[0], out var command) ? command(a) : "unknown command; " + Help;
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                // Enum.Parse on an unknown key name and int or float parsing of bad text both land
                // here. Other exception types are not caught.
                return "bad command: " + Help;
            }
        }

        /// <summary>
        /// The invariant culture makes "1.5" parse the same way on any machine.
        /// </summary>
        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// Used by touch, drag and the editor's hold and release, so every pointer position gets
        /// exactly one frame.
        /// </summary>
        public static void Pointer(float x, float y, bool down)
        {
            Input.SetPointer(new Vector2(x, y), down);
            Engine.Frame();
        }

        /// <summary> Presses at one point, moves just past the drag threshold, then in ten steps to the other and lets go there. </summary>
        public static void Drag(float x1, float y1, float x2, float y2)
        {
            Pointer(x1, y1, true);
            var d = new Vector2(x2 - x1, y2 - y1);
            // The 11-pixel step is skipped when both points are the same, because dividing by a
            // zero magnitude would give NaN. For example, "drag 0 0 100 0" presses at (0,0), moves
            // to (11,0), then to (10,0), (20,0) and on to (100,0), and releases there: 13 frames
            // in all.
            if (d.magnitude > 0) Pointer(x1 + d.x * 11 / d.magnitude, y1 + d.y * 11 / d.magnitude, true);
            for (int i = 1; i <= 10; i++)
                Pointer(x1 + (x2 - x1) * i / 10, y1 + (y2 - y1) * i / 10, true);
            Pointer(x2, y2, false);
        }

        /// <summary> Types into an input field, or picks a dropdown's option by index. </summary>
        static string Type(string name, string text)
        {
            var go = Engine.Find(name);
            // If the object has an InputField, that is used even when a Dropdown is also present.
            // For a dropdown, the text must be an integer index.
            if (go?.GetComponent<InputField>() is InputField field) field.text = text;
            else if (go?.GetComponent<Dropdown>() is Dropdown dropdown) dropdown.value = int.Parse(text);
            else return "no field " + name;
            // A frame runs only after a field or dropdown has actually changed.
            Engine.Frame();
            return "";
        }

        /// <summary> What the screen shows: each active object with its text, sprite, animation and rect. </summary>
        public static string Show()
        {
            var sb = new StringBuilder();
            // activeInHierarchy hides the children of inactive parents as well.
            foreach (var go in Engine.SceneObjects().Where(g => g.activeInHierarchy))
            {
                var parts = new List<string>();
                if (go.GetComponent<Text>() is Text text && text.enabled) parts.Add("text \"" + text.text.Replace("\n", "\\n") + "\"");
                if (go.GetComponent<Image>() is Image image && image.enabled) parts.Add("image " + (image.sprite?.name ?? "-") + " " + image.color);
                if (go.GetComponent<SpriteRenderer>() is SpriteRenderer sprite && sprite.enabled) parts.Add("sprite " + (sprite.sprite?.name ?? "-") + " " + sprite.color);
                if (go.GetComponent<Spine.Unity.SkeletonAnimation>() is Spine.Unity.SkeletonAnimation skeleton) parts.Add("skeleton " + Tracks(skeleton.state));
                if (go.GetComponent<Spine.Unity.SkeletonGraphic>() is Spine.Unity.SkeletonGraphic graphic) parts.Add("skeleton " + Tracks(graphic.AnimationState));
                if (go.GetComponent<Animation>() is Animation animation && animation.isPlaying) parts.Add("animation " + animation.playing);
                if (go.GetComponent<InputField>() is InputField field) parts.Add("field \"" + field.text + "\"");
                if (go.GetComponent<Dropdown>() is Dropdown dropdown && dropdown.options.Count > 0) parts.Add("dropdown " + dropdown.options[dropdown.value].text);
                // Objects with none of the listed parts, such as empty holders, are left out.
                if (parts.Count == 0) continue;
                var rt = (RectTransform)go.transform;
                // Objects with a zero sizeDelta print only their position; sized ones print their
                // world rect.
                var at = rt.sizeDelta == Vector2.zero ? "at " + rt.position : rt.worldRect.ToString();
                sb.AppendLine(go.name + ": " + string.Join(", ", parts) + " " + at);
            }
            // After the objects come the records kept by GUI, Application and AndroidJavaObject:
            // drawn GUI, opened URLs and started activities, each on its own line.
            foreach (var drawn in GUI.drawn) sb.AppendLine("gui: " + drawn);
            foreach (var url in Application.openedUrls) sb.AppendLine("opened url: " + url);
            foreach (var intent in AndroidJavaObject.startedActivities)
                sb.AppendLine("activity: " + intent.action + " " + intent.type + " " + string.Join(", ", intent.extras.Select(e => e.Key + "=" + e.Value)));
            // TrimEnd drops the last newline, so an empty screen answers "".
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Only tracks 0 and 1 are read, and empty ones are skipped. Each track prints as its
        /// index, a colon and its animation, with "(loop)" added when it loops.
        /// </summary>
        static string Tracks(Spine.AnimationState state) =>
            string.Join(" ", Enumerable.Range(0, 2).Select(state.GetCurrent).Where(t => t != null).Select(t => t.TrackIndex + ":" + t.Animation + (t.Loop ? "(loop)" : "")));
    }
}
