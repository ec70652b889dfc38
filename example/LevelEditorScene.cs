namespace Example
{
    public static class LevelEditorScene
    {
        public static void Build()
        {
        }
    }
}
