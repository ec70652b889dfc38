/*
 * Lets a level-editor palette entry be dragged onto the grid as a copy. OnDrag clones the entry's
 * image onto its canvas as a ghost, with the EventTrigger and DragDrop stripped so the copy does
 * not act as a palette entry. OnScroll moves the ghost, snapping and brightening it when
 * GetSnapCell finds a free, in-bounds cell. OnDrop turns the ghost into a CellItem registered with
 * the editor, or destroys it. The ghost, image, offset and pointer data live in fields shared
 * across these calls, and OnScroll and OnDrop do nothing until OnDrag has run.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Mivalix.PipeInfector
{
    public class DragDrop : MonoBehaviour
    {
        [HideInInspector]
        public LevelEditor editor;
        [HideInInspector]
        public SceneItem item;
        [HideInInspector]
        public string prefab;

        Vector2 position;
        Vector3 offset;
        RectTransform ghost;
        Image image;
        PointerEventData pe;
        List<RaycastResult> hits = new List<RaycastResult>();

        public void OnDrag()
        {
            // A ghost left from an earlier drag is removed so only one exists at a time.
            if (ghost != null)
            {
                Destroy(ghost.gameObject);
            }

            Image i = GetComponent<Image>();
            GameObject g = Instantiate(i.gameObject, i.canvas.transform);
            ghost = g.GetComponent<RectTransform>();
            Destroy(ghost.GetComponent<EventTrigger>());
            Destroy(ghost.GetComponent<DragDrop>());

            // Keeps the grab point inside the image, so later positions subtract it and the ghost
            // does not jump to the cursor.
            offset = Input.mousePosition - ghost.position;
            image = ghost.GetComponent<Image>();
            // Stops the ghost from catching the raycasts GetSnapCell uses to find the cell beneath
            // it.
            image.raycastTarget = false;

            pe = new PointerEventData(EventSystem.current);
        }

        public void OnScroll()
        {
            // Without a snap cell, the ghost follows the pointer freely.
            Vector3 position = Input.mousePosition - offset;
            if (image != null)
            {
                // An alpha of 0.3 marks an invalid spot and 0.7 a valid snap.
                Color color = new Color(1, 1, 1, 0.3f);

                Cell cell = GetSnapCell();
                if (cell != null)
                {
                    color = new Color(1, 1, 1, 0.7f);

                    switch (item.type)
                    {
                        case ItemType.Room:
                            // Offsets are in a 1600-wide reference and scale with screen width:
                            // width 3 on an 800-pixel screen gives 1*50*0.75*0.5 = 18.75 pixels
                            // right, and even widths get no shift.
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
                }

                image.color = color;
                ghost.position = position;
            }
        }

        Cell GetSnapCell()
        {
            // Uses the ghost's anchor, not the raw cursor, so the cell matches where the ghost is
            // drawn.
            pe.position = Input.mousePosition - offset;
            EventSystem.current.RaycastAll(pe, hits);

            // Only the first hit tagged SceneArea is considered.
            int sceneAreaIndex = -1;
            for (int i = 0; i < hits.Count; i++)
            {
                if (hits[i].gameObject.CompareTag("SceneArea"))
                {
                    sceneAreaIndex = i;
                    break;
                }
            }

            if (sceneAreaIndex >= 0)
            {
                Cell cell = hits[sceneAreaIndex].gameObject.GetComponent<Cell>();
                // The footprint centres on the cell, reaching width/2 left and (width-1)/2 right.
                // For width 4, x needs x-2 >= 0 and x+1 < floorCellWidth. Height is limited by all
                // floors together, then the editor checks occupancy.
                if (cell.x - item.width / 2 >= 0 && cell.x + (item.width - 1) / 2 < Constants.floorCellWidth
                    && cell.y - item.height / 2 >= 0 && cell.y + (item.height - 1) / 2 < Constants.floorCellHeight * editor.floorNumber
                    && editor.CheckGridAvailability(cell, null, item))
                {
                    return cell;
                }
            }
            return null;
        }

        public void OnDrop()
        {
            if (ghost != null)
            {
                Cell cell = GetSnapCell();
                if (cell != null)
                {
                    image.color = item.isEnabled ? Color.white : Color.white;
                    // The placed piece must be hittable by raycasts again.
                    image.raycastTarget = true;
                    image = null;

                    // The ghost itself becomes the placed object, carrying cell position, type and
                    // prefab.
                    CellItem c = ghost.gameObject.AddComponent<CellItem>();
                    c.cell = cell;
                    c.item = item;
                    c.editor = editor;
                    c.cellData.x = cell.x;
                    c.cellData.y = cell.y;
                    c.cellData.type = item.type;
                    c.cellData.prefab = prefab;
                    editor.PlaceSceneItem(cell, c);

                    if (item.type == ItemType.Pipe)
                    {
                        // The cast relies on items of type Pipe being Pipe instances.
                        c.cellData.specialType = ((Pipe)item).specialType;
                    }

                    // Buildings and tanks go under the building root, and other items go under the
                    // normal or overlay root depending on isEnabled.
                    switch (item.type)
                    {
                        case ItemType.Building:
                            ghost.SetParent(editor.buildingGridRoot);
                            break;

                        case ItemType.Tank:
                            ghost.SetParent(editor.buildingGridRoot);
                            break;

                        default:
                            if (item.isEnabled)
                            {
                                ghost.SetParent(editor.gridRoot);
                            }
                            else
                            {
                                ghost.SetParent(editor.overlayGridRoot);
                            }
                            break;
                    }
                    // Clearing the field keeps the placed object from being destroyed by the next
                    // OnDrag.
                    ghost = null;
                }
                else
                {
                    Destroy(ghost.gameObject);
                }
            }
            // Resetting these makes OnScroll inert until the next drag starts.
            image = null;
            ghost = null;
        }
    }
}
