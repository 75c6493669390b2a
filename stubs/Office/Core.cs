// Stand-in for Microsoft Office Core (office.dll): the enums the project passes, and the custom
// document properties that WordWork reaches late-bound ("Item", "Value", "Add"). Numbers as in Office.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }

    public enum MsoDocProperties
    {
        msoPropertyTypeString = 4
    }

    /// <summary>Custom properties of a document; like Office's, it has Item and Add (no Remove).</summary>
    public class DocumentProperties
    {
        private readonly List<DocumentProperty> items = new List<DocumentProperty>();

        /// <summary>Throws when no property has the name, as Office does.</summary>
        public DocumentProperty this[object Index]
        {
            get { return items.Find(p => p.Name == (string)Index) ?? throw new ArgumentException("No such property", "Index"); }
        }

        public DocumentProperty Add(string Name, bool LinkToContent, MsoDocProperties Type, object Value)
        {
            var property = new DocumentProperty { Name = Name, Value = Value };
            items.Add(property);
            return property;
        }
    }

    public class DocumentProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
