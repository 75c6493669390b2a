/*
 * Holds the rules read from XML for composing an output file name, and the list of sheet names
 * with their identifiers. Source reads the children of FileNameCreationRule/Parts into Part
 * objects and each SheetName element into a name paired with a Guid and a description. A Part read
 * from XML carries at most one of literal text, a Reference to an element and attribute, or an
 * Operation. An Operation in turn holds a name and an ordered list of arguments that are either
 * strings or such element-attribute pairs.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Wintellect.PowerCollections;

namespace ReportData
{
    /// <summary>
    /// источник
    /// </summary>
    public class Source
    {
        #region Properties

        //части имени файла
        public List<Part> Parts { get; set; }
        //листы в виде пар наименование листа - (Guid, описание)
        public List<Pair<string, Pair<Guid, string>>> SheetNames { get; set; }

        #endregion Properties

        /// <summary>
        /// The parameterless constructor starts with empty lists, while the XML constructor leaves
        /// either list null when its elements are absent, so code using a Source read from XML must
        /// check for null.
        /// </summary>
        public Source()
        {
            Parts = new List<Part>();
            SheetNames = new List<Pair<string, Pair<Guid, string>>>();
        }

        public Source(XmlNode _node)
        {
            //имя
            XmlNode tempName=_node.SelectSingleNode("FileNameCreationRule");
            if (tempName != null)
            {
                // Only children of the Parts element count; a FileNameCreationRule without Parts,
                // or with an empty Parts, leaves Parts null.
                XmlNode tempParts = tempName.SelectSingleNode("Parts");
                if (tempParts != null && tempParts.ChildNodes.Count > 0)
                {
                    Parts = new List<Part>();
                    foreach (XmlNode xmlNode in tempParts.ChildNodes)
                        if (xmlNode != null)
                        {
                            Part tempPart = new Part(xmlNode);
                            // A child that yields no text, reference or operation is dropped, so
                            // only parts that can contribute to the name remain, in document
                            // order.
                            if (tempPart.Value != null ||
                                    tempPart.Operation != null ||
                                    tempPart.Reference.First != null)
                                Parts.Add(new Part(xmlNode));
                        }
                }
            }
            //лист
            XmlNodeList tempNodeList = _node.SelectNodes("SheetName");
            if (tempNodeList != null && tempNodeList.Count > 0)
            {
                SheetNames = new List<Pair<string, Pair<Guid, string>>>();
                foreach (XmlNode xmlNode in tempNodeList)
                    if (xmlNode != null)
                    {
                        // The sheet name is the element's text, or an empty string when the
                        // element does not start with a text node.
                        string tempSheetName = xmlNode.FirstChild != null && xmlNode.FirstChild.NodeType == XmlNodeType.Text ? xmlNode.FirstChild.Value : "";
                        Guid tempPairFrist = new Guid();
                        string tempPairSecond = "";
                        if (xmlNode.Attributes != null)
                        {
                            if( xmlNode.Attributes["ID"]!=null)
                            tempPairFrist = new Guid(xmlNode.Attributes["ID"].Value);
                            if (xmlNode.Attributes["Description"] != null)
                                tempPairSecond = xmlNode.Attributes["Description"].Value;
                        }
                        SheetNames.Add(new Pair<string, Pair<Guid, string>>(tempSheetName, new Pair<Guid, string>(tempPairFrist,tempPairSecond)));
                    }
            }
        }
    }
    /// <summary>
    /// Часть составного имени файла
    /// </summary>
    public class Part
    {
        #region Properties
        /// <summary>
        /// Значение
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Ссылка
        /// </summary>
        public Pair<string, string> Reference { get; set; }
        /// <summary>
        /// Операция
        /// </summary>
        public Operation Operation { get; set; }
        #endregion

        /// <summary>
        /// Stores the three components as given, with no check, unlike the XML constructor, which
        /// sets at most one of them.
        /// </summary>
        public Part(string _value, Pair<string, string> _reference, Operation _operation)
        {
            Value = _value;
            Reference = _reference;
            Operation = _operation;
        }

        /// <summary>
        /// конструктор-конвертер из XmlNode
        /// </summary>
        /// <param name="_node">Part Xml-элемент</param>
        public Part(XmlNode _node)
        {
            // An element with no children sets nothing, leaving all three properties unset.
            if (_node.ChildNodes.Count > 0)
            {
                // Leading text wins: when the first child is text, Reference and Operation
                // children are not looked at.
                if (_node.FirstChild.NodeType == XmlNodeType.Text)
                {
                        Value = _node.FirstChild.Value;
                }
                else
                {
                   XmlNode tempNode = _node.SelectSingleNode("Reference");
                    if(tempNode!=null)
                    {
                        // A Reference without an Element attribute sets nothing; a missing
                        // Attribute becomes an empty string in the second half of the pair.
                        if (tempNode.Attributes != null && tempNode.Attributes["Element"] != null)
                        {
                            string temp = tempNode.Attributes["Attribute"] != null
                                              ? tempNode.Attributes["Attribute"].Value
                                              : "";
                            Reference = new Pair<string, string>(tempNode.Attributes["Element"].Value, temp);
                        }
                    }
                    else
                    {
                        // Operation is only read when there is no Reference child, so Reference
                        // takes precedence over it.
                        tempNode = _node.SelectSingleNode("Operation");
                        if(tempNode!=null)
                        {
                            Operation = new Operation(tempNode);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Операция
    /// </summary>
    public class Operation
    {
        /// <summary>
        /// Наименование операции 
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Аргументы операции
        /// </summary>
        public List<object> Arguments { get; set; }

        /// <summary>
        /// Name stays null when the Name attribute is absent; Arguments is created before the loop,
        /// so an operation without children has an empty list rather than null.
        /// </summary>
        public Operation(XmlNode _node)
        {
            if(_node.Attributes!=null && _node.Attributes["Name"]!=null)
                Name=_node.Attributes["Name"].Value;
            Arguments =new List<object>();
            foreach (XmlNode xmlNode in _node.ChildNodes)
                if (xmlNode != null)
                {
                    // Each argument is either its text or an Element/Attribute Pair from
                    // Reference. An empty argument element is empty text; a comment adds none.
                    if (xmlNode.NodeType == XmlNodeType.Element && xmlNode.FirstChild == null)
                        Arguments.Add("");
                    else if (xmlNode.FirstChild != null && xmlNode.FirstChild.NodeType == XmlNodeType.Text)
                        Arguments.Add(xmlNode.FirstChild.Value);
                    else
                    {
                        // A child whose Reference is missing or lacks an Element attribute adds
                        // nothing, which moves each later argument up one position in the list.
                        XmlNode tempNode = xmlNode.SelectSingleNode("Reference");
                        if (tempNode != null)
                        {
                            if (tempNode.Attributes != null && tempNode.Attributes["Element"] != null)
                            {
                                string temp = tempNode.Attributes["Attribute"] != null
                                                  ? tempNode.Attributes["Attribute"].Value
                                                  : "";
                                // Reference arguments are stored as a Pair of element and
                                // attribute names, so consumers must test each argument's type to
                                // tell it from a plain string.
                                Arguments.Add(new Pair<string, string>(tempNode.Attributes["Element"].Value, temp));
                            }
                        }
                    }
                }
        }
    }
}
