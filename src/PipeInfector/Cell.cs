using UnityEngine;

namespace Mivalix.PipeInfector {
    /// <summary> One cell of the editor grid </summary>
    public class Cell : MonoBehaviour {
        public int x, y;
    }
}
