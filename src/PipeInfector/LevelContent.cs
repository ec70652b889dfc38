/*
 * XML-serialized level data: floors, speed and target are read as attributes, and each cell item
 * as a repeated element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mivalix.PipeInfector
{
	[System.Serializable()]
    public class LevelContent
    {
        [XmlAttribute]
        public int floors;

        [XmlAttribute]
        public int speed;

        [XmlAttribute]
        public int target;

        [XmlElement()]
        public List<CellData> items = new List<CellData>();
    }
}
