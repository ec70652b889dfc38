/*
 * A scene item that also holds the pipe's special type, None or Fixed.
 */
namespace Mivalix.PipeInfector {
    public class Pipe : SceneItem {
        public PipeSpecialType specialType;
    }
}
