namespace Mivalix.PipeInfector {
    public enum PipeSpecialType {
        None,
        /// <summary> A pipe that is never turned </summary>
        Fixed
    }
}
