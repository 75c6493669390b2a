/*
 * Reads an external-book reference from Excel XML: the Path child and every SheetName child, both
 * looked up in the Excel namespace, so elements without that namespace are ignored. Each sheet
 * name becomes a SheetName with only Value set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Converter.Support
{
	public class SupBook
	{
		private static object __locker = new object();

		public const string SPREADSHEET_NS = "urn:schemas-microsoft-com:office:spreadsheet";
		public const string HTML40_NS = "http://www.w3.org/TR/REC-html40";
		public const string EXCEL_NS = "urn:schemas-microsoft-com:office:excel";

        /// <summary>
        /// Путь с именем файла Excel (Book1.xlsx)
        /// </summary>
		public string Path { get; set; }
		public List<SheetName> SheetNameList { get; set; }

		public static SupBook Parse(XElement e)
		{
			lock (__locker)
			{
				SupBook support = new SupBook();
				// A missing Path element leaves Path null.
				var eItem = e.Element(GetXName("Path", EXCEL_NS));
				if (eItem != null)
					support.Path = eItem.Value;

				// Without SheetName children, SheetNameList stays null rather than empty.
				if (e.Elements(GetXName("SheetName", EXCEL_NS)).Any())
				{
                    // Обработка имен листов
					support.SheetNameList = new List<SheetName>();
					foreach (var item in e.Elements(GetXName("SheetName", EXCEL_NS)))
						support.SheetNameList.Add(new SheetName() { Value = item.Value });
				}

				return support;
			}
		}

		private static XName GetXName(string localName, string nameSpace)
		{
			return XName.Get(localName, nameSpace);
		}

	}
}
