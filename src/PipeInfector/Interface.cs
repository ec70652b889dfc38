namespace Mivalix.PipeInfector {
    using UnityEngine;
    
    [System.Serializable()]
    /// <summary>Class for interfaces</summary>
    public class Interface {
        /// <summary> Appliance that holds the interface</summary>
        public Appliance appliance;

        /// <summary>
        /// Both points default to (-1, -1, -1).
        /// </summary>
        public Vector3 input = -Vector3.one, output = -Vector3.one;
    }
}
