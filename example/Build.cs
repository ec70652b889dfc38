using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary> What the scene and prefab files would hold, made in code: objects, UI, blank placeholder art and sounds. </summary>
    public static class Build
    {
        static Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        /// <summary> A blank placeholder sprite of the given pixel size, one per name. </summary>
        public static Sprite Sprite(string name, int width = 100, int height = 100)
        {
            if (!sprites.TryGetValue(name, out var sprite))
                sprites[name] = sprite = UnityEngine.Sprite.Create(new Texture2D(width, height) { name = name }, new Rect(0, 0, width, height), Vector2.one * 0.5f);
            return sprite;
        }

        public static AudioClip Clip(string name, float seconds = 1f) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

        public static GameObject Object(string name, Transform parent, float x = 0, float y = 0, params Type[] components)
        {
            var go = new GameObject(name, components);
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(x, y, 0);
            return go;
        }

        public static T Add<T>(string name, Transform parent, float x = 0, float y = 0) where T : Component =>
            Object(name, parent, x, y).AddComponent<T>();

        public static RectTransform Size(Component c, float width, float height)
        {
            var rt = (RectTransform)c.transform;
            rt.sizeDelta = new Vector2(width, height);
            return rt;
        }

        public static Image Image(string name, Transform parent, float x, float y, float width, float height, Sprite sprite = null)
        {
            var image = Add<Image>(name, parent, x, y);
            image.sprite = sprite ?? Sprite(name);
            Size(image, width, height);
            return image;
        }

        public static Text Text(string name, Transform parent, float x, float y, float width = 300, float height = 60, string text = "")
        {
            var t = Add<Text>(name, parent, x, y);
            t.text = text;
            t.raycastTarget = false;
            Size(t, width, height);
            return t;
        }

        /// <summary> A button whose click calls target.method, as its OnClick list in the scene would. </summary>
        public static Button Button(string name, Transform parent, float x, float y, float width, float height, UnityEngine.Object target, string method, string argument = null)
        {
            Image(name, parent, x, y, width, height);
            var button = parent.Find(name).gameObject.AddComponent<Button>();
            if (target != null) button.onClick.AddPersistentListener(target, method, argument);
            return button;
        }

        /// <summary> A screen-space canvas at the origin, so world positions are screen pixels. </summary>
        public static Transform Canvas(string name = "Canvas")
        {
            var canvas = new GameObject(name, typeof(Canvas)).transform;
            ((RectTransform)canvas).sizeDelta = new Vector2(Screen.width, Screen.height);
            return canvas;
        }

        /// <summary> The scene's one EventSystem, which sends the pointer's events. </summary>
        public static void EventSystem() => new GameObject("EventSystem", typeof(EventSystem));

        /// <summary> Makes the object a prefab; a path lets Resources.Load find it. </summary>
        public static GameObject Prefab(GameObject go, string path = null) => Engine.RegisterPrefab(path, go);

        /// <summary> An entry of an EventTrigger that calls target.method. </summary>
        public static void Trigger(EventTrigger trigger, EventTriggerType type, UnityEngine.Object target, string method)
        {
            var entry = new EventTrigger.Entry { eventID = type };
            entry.callback.AddPersistentListener(target, method);
            trigger.triggers.Add(entry);
        }
    }
}
