/*
 * Reads a dimension group from XML and writes it back: the XML constructor takes the Number
 * attribute and each child's SourceId into Dimensions, and AddToXml emits an element named by Type
 * holding Number and one Dimension child per id.
 */
namespace ReportData
{
    using System.Xml;
    using Utils;

    public class Dimension
    {
        public string Type { get; set; }

        public int Number { get; set; }

        /// <summary>
        /// Set to an empty list by both constructors, so AddToXml can loop over it without a null
        /// check.
        /// </summary>
        public System.Collections.Generic.List<int> Dimensions { get; set; }

        public Dimension()
        {
            this.Dimensions = new System.Collections.Generic.List<int>();
        }

        public Dimension(XmlNode _node, string _type)
        {
            this.Type = _type;
            // If the Number attribute is absent, Number stays 0, and AddToXml still writes it out
            // as "0".
            if (_node.Attributes["Number"] != null)
            {
                this.Number = _node.Attributes["Number"].Value.ToInt();
            }

            this.Dimensions = new System.Collections.Generic.List<int>();

            foreach (XmlNode node in _node.ChildNodes)
            {
                // Children without a SourceId are skipped, so Dimensions can hold fewer entries
                // than there are child nodes.
                if (node.Attributes["SourceId"] != null)
                {
                    this.Dimensions.Add(node.Attributes["SourceId"].Value.ToInt());
                }
            }
        }

        public void AddToXml(XmlDocument _doc, XmlNode _node)
        {
            XmlNode element = BaseReportObj.AddElement(_doc, _node, this.Type);
            BaseReportObj.AddAttributes(_doc, element, "Number", this.Number.ToString());

            foreach (int dm in this.Dimensions)
            {
                XmlNode dimension = BaseReportObj.AddElement(_doc, element, "Dimension");
                BaseReportObj.AddAttributes(_doc, dimension, "SourceId", dm.ToString());
            }
        }
    }
}
