/*
 * Pairs a barcode image's bytes with the digit string it encodes, one per code.
 */
namespace EAN13Lib.Data
{
    public class BarCodeData
    {
        public byte[] BarCode { get; set; }

        public string Digits { get; set; }

        public BarCodeData(byte[] barCode, string digits)
        {
            BarCode = barCode;
            Digits = digits;
        }
    }
}
