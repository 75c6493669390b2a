using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Contracts;
using Converter.Support;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// An outside data source of a template: the workbook given by a file-name rule and those of
    /// its sheets that formulas refer to
    /// </summary>
    public class Source : IToXElement
    {
        /// <summary>
        /// Rule for the source's file name (no parts: the template's own workbook)
        /// </summary>
        public FileNameCreationRule FileNameCreationRule { get; set; }

        /// <summary>
        /// Sheets of the source; a formula refers to a sheet by its ID
        /// </summary>
        public ObservableCollection<SheetName> SheetNames { get; set; }

        public XElement ToXElement()
        {
            var e = new XElement("Source");
            if (FileNameCreationRule != null)
                e.Add(FileNameCreationRule.ToXElement());
            if (SheetNames != null)
            {
                foreach (var sheet in SheetNames)
                {
                    var xSheet = new XElement("SheetName", new XAttribute("ID", sheet.ID));
                    if (sheet.Description != null) xSheet.Add(new XAttribute("Description", sheet.Description));
                    if (sheet.Value != null) xSheet.Add(sheet.Value);
                    e.Add(xSheet);
                }
            }
            return e;
        }

        public static Source Parse(XElement e)
        {
            var res = new Source { SheetNames = new ObservableCollection<SheetName>() };
            if (e.Element("FileNameCreationRule") != null)
                res.FileNameCreationRule = FileNameCreationRule.Parse(e.Element("FileNameCreationRule"));
            foreach (var xSheet in e.Elements("SheetName"))
                res.SheetNames.Add(new SheetName
                {
                    Value = xSheet.Value,
                    ID = xSheet.Attribute("ID") != null ? new Guid(xSheet.Attribute("ID").Value) : Guid.Empty,
                    Description = xSheet.Attribute("Description") != null ? xSheet.Attribute("Description").Value : null
                });
            return res;
        }

        /// <summary>
        /// A source for a formula reference without quotes: "C:\dir\[Book.xls]Sheet1" (another
        /// workbook) or "Sheet1" (a sheet of the same workbook); id is the new sheet's ID
        /// </summary>
        public static Source FromExcelSource(string excelExtSource, out Guid id)
        {
            string fileName, sheetName;
            splitExcelSource(excelExtSource, out fileName, out sheetName);
            var rule = new FileNameCreationRule { Parts = new ObservableCollection<Part>() };
            if (fileName != null)
                rule.Parts.Add(new Part { PartType = PartTypeEnum.Value, Value = fileName });
            id = Guid.NewGuid();
            return new Source
            {
                FileNameCreationRule = rule,
                SheetNames = new ObservableCollection<SheetName> { new SheetName { Value = sheetName, ID = id, Description = excelExtSource } }
            };
        }

        /// <summary>
        /// The sheet of this source that a formula reference points to, or null
        /// </summary>
        public SheetName Find(string excelExtSource, XElement root)
        {
            string fileName, sheetName;
            splitExcelSource(excelExtSource, out fileName, out sheetName);
            var parts = FileNameCreationRule == null || FileNameCreationRule.Parts == null || !FileNameCreationRule.Parts.Any()
                ? null : string.Concat(FileNameCreationRule.Parts.Select(a => a.Value));
            if (parts != fileName || SheetNames == null)
                return null;
            return SheetNames.FirstOrDefault(a => a.Value == sheetName);
        }

        private static void splitExcelSource(string excelExtSource, out string fileName, out string sheetName)
        {
            int open = excelExtSource.IndexOf('['), close = excelExtSource.IndexOf(']');
            fileName = null;
            sheetName = excelExtSource;
            if (open >= 0 && close > open)
            {
                fileName = excelExtSource.Substring(open + 1, close - open - 1);
                sheetName = excelExtSource.Substring(close + 1);
            }
        }
    }
}
