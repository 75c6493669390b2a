/*
 * Plain holder for a footer's optional numeric area and its margin text.
 */
namespace Converter.ExcelConvert
{
    public class Footer
    {
        public double? Area;
        public string Margin;
    }
}
