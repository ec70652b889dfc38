namespace Mivalix.PipeInfector {
    using UnityEngine;

    /// <summary> Base class for items placed in the scene grid </summary>
    [System.Serializable]
    public class SceneItem : MonoBehaviour {
        [HideInInspector]
        public GameManager gameManager;

        /// <summary> Scene Item Type Yes canals and rooms are different</summary>
        [SerializeField]
        public ItemType type = ItemType.Room;

        /// <summary> Width in grid </summary>
        [SerializeField, HideInInspector]
        public int width = 0;
        /// <summary> Height in grid </summary>
        [SerializeField, HideInInspector]
        public int height = 0;
        /// <summary> Is this item enables</summary>
        [SerializeField]
        public bool isEnabled = true;

        /// <summary> The sprite that is displayed on the background </summary>
        [HideInInspector]
        public SpriteRenderer backgroundSpriteRenderer;

        /// <summary> Position in grid</summary>
        [SerializeField, HideInInspector]
        public Vector3 gridPosition;

        /// <summary>
        /// Set when contaminated water reaches this item.
        /// </summary>
        [HideInInspector]
        public bool waterIn;

        /// <summary>
        /// Subclasses build themselves by overriding Build, which runs after the background
        /// renderer is cached.
        /// </summary>
        void Start() {
            backgroundSpriteRenderer = GetComponent<SpriteRenderer>();
            Build();
        }


        /// <summary> Invokes object construction</summary>
        public virtual void Build() {

        }
    }
}
