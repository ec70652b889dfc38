namespace Mivalix.PipeInfector {
    /// <summary> Kind of scene item. LevelEditor.toolButtons is indexed by this order. </summary>
    public enum ItemType {
        Room,
        Pipe,
        Prop,
        Building,
        Tank
    }
}
