using UnityEngine;

namespace Mivalix.PipeInfector {
    /// <summary> An item placed on the editor grid </summary>
    public class CellItem : MonoBehaviour {
        public Cell cell;
        public SceneItem item;
        public LevelEditor editor;
        public CellData cellData = new CellData();

        /// <summary> Screen point where an item of this type sits on the cell, as DragDrop.OnScroll places it </summary>
        public Vector3 GetPlacePosition(Cell cell) {
            Vector3 position = cell.transform.position;

            switch (item.type) {
                case ItemType.Room:
                    position = cell.transform.position + item.width % 2 * 50 * 0.75f * Vector3.right * Screen.width / 1600f;
                    break;

                case ItemType.Pipe:
                    position = cell.transform.position + 37.5f * Vector3.right * Screen.width / 1600f + 37.5f * Vector3.up * Screen.width / 1600f;
                    break;

                case ItemType.Building:
                    position = cell.transform.position + 37.5f * Vector3.right * Screen.width / 1600f;
                    break;

                case ItemType.Tank:
                    position = cell.transform.position + 37.5f * Vector3.right * Screen.width / 1600f + 37.5f * Vector3.up * Screen.width / 1600f;
                    break;

                case ItemType.Prop:
                    position = cell.transform.position + item.width % 2 * 50 * 0.75f * Vector3.right * Screen.width / 1600f;
                    break;
            }

            return position;
        }

        /// <summary> Turns a plain pipe to a random quarter turn; other items stay </summary>
        public void RotateRandom() {
            if (cellData.type == ItemType.Pipe && cellData.specialType == PipeSpecialType.None) {
                cellData.rotation = Random.Range(0, 4);
                transform.localRotation = Quaternion.Euler(0, 0, 90 * cellData.rotation);
            }
        }
    }
}
