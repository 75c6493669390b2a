namespace Converter.Support
{
    /// <summary>
    /// Описание листа Excel-файла
    /// </summary>
	public class SheetName
	{
		public string Value { get; set; }
		// ID and Description are set when the sheet is a source of a template (ExcelConvert.Source)
		public System.Guid ID { get; set; }
		public string Description { get; set; }
	}
}
