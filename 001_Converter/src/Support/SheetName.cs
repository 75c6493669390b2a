namespace Converter.Support
{
    /// <summary>
    /// Описание листа Excel-файла
    /// </summary>
	public class SheetName
	{
		public string Value { get; set; }
	}
}
