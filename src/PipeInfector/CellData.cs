using System.Xml.Serialization;

namespace Mivalix.PipeInfector {
    /// <summary> Saved data of one placed item. Rotations are in quarter turns. </summary>
    [System.Serializable]
    public class CellData {
        [XmlAttribute]
        public int x;

        [XmlAttribute]
        public int y;

        [XmlAttribute]
        public ItemType type;

        [XmlAttribute]
        public string prefab;

        [XmlAttribute]
        public PipeSpecialType specialType;

        [XmlAttribute]
        public int rotation;

        [XmlAttribute]
        public int solution;

        [XmlAttribute]
        public int shuffle;
    }
}
