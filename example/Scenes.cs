using UnityEngine;

namespace Example
{
    /// <summary> Registers every scene with the engine and loads the first one. </summary>
    public static class Scenes
    {
        static bool registered;

        public static void Start(string scene)
        {
            if (!registered)
            {
                registered = true;
                Engine.RegisterScene("Menu", MenuScene.Build);
                Engine.RegisterScene("LevelSelection", LevelSelectionScene.Build);
                Engine.RegisterScene("Game", GameScene.Build);
                Engine.RegisterScene("LevelEditor", LevelEditorScene.Build);
            }
            Engine.LoadScene(scene);
            Engine.Frame();
        }
    }
}
