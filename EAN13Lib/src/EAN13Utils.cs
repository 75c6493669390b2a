using System;
using System.IO;
using System.Linq;
using System.Drawing;
using ZXing;
using ZXing.Common;
using ZXing.OneD;
using System.Collections.Generic;
using System.Drawing.Imaging;
using EAN13Lib.Data;

namespace EAN13Lib
{
    /// <summary>
    /// Утилиты для работы со штрихкодом EAM13
    /// </summary>
    public class EAN13Utils
    {
        /// <summary>
        /// Получить картинку со штрихкодом EAN13
        /// </summary>
        /// <param name="digits">Цифры штрихкода. Длина строки должна быть 12 или 13 символов</param>
        /// <param name="imgWidth">Ширина картинки</param>
        /// <param name="imgHeight">Высота картинки</param>
        /// <param name="showDigits">Признак показа цифры</param>
        /// <returns>Картинка со штрихкодом</returns>
        public byte[] GetData(string digits, int imgWidth, int imgHeight, bool showDigits = false)
        {
            // A 12-digit string gets its EAN-13 check digit appended in getCodeByteArray; a
            // 13-digit string is passed to ZXing as it stands.
            return getCodeByteArray(BarcodeFormat.EAN_13, digits, imgWidth, imgHeight, ImageFormat.Bmp, showDigits);
        }

        /// <summary>
        /// Получить 4 картинки штрикодов всей "шапки" Справки
        /// </summary>
        /// <param name="data">Данные Справки</param>
        /// <param name="imgWidth">Ширина картинки</param>
        /// <param name="imgHeight">Высота картинки</param>
        /// <param name="showDigits">Признак показа цифры</param>
        /// <returns>Штрихкод и его цифровой код</returns>
        public IEnumerable<BarCodeData> Get4Codes(Spravka4Ean13 data, int imgWidth, int imgHeight, bool showDigits = false)
        {
            // Yields one entry per string from Spravka4Ean13.GetData, in order: barcode 0, 1, 2,
            // 3.
            List<BarCodeData> ret = new List<BarCodeData>();
            var dataArray = data.GetData().ToArray();
            foreach (var item in dataArray)
            {
                string itm = item;
                // Each block string is 12 digits, so the check digit is appended here. This way
                // Digits holds the same 13 digits that are drawn in the image.
                if (itm.Length == 12)
                    itm = OneDimensionalCodeWriter.CalculateChecksumDigitModulo10(itm);
                // GetData appends a check digit again only for 12-digit input, so the 13-digit itm
                // passes through unchanged.
                ret.Add(new BarCodeData(GetData(itm, imgWidth, imgHeight, showDigits), itm));
            }
            return ret;
        }

        /// <summary>
        /// Получить штрихкод в виде byte array
        /// </summary>
        /// <param name="format">Формат штрихкода</param>
        /// <param name="data">Данные для штрихкода</param>
        /// <param name="imgWidth">Ширина картинки</param>
        /// <param name="imgHeight">Высота картинки</param>
        /// <param name="outImageFormat">Формат выходной картинки</param>
        /// <param name="showDigits">Признак показа цифры</param>
        /// <returns>Картинка со штрихкодом в массиве байтов</returns>
        private byte[] getCodeByteArray(ZXing.BarcodeFormat format, string data, int imgWidth, int imgHeight, ImageFormat outImageFormat, bool showDigits = false)
        {
            // The digit check runs before the length check, so a string with letters reports the
            // wrong characters rather than its length.
            if (data.ToCharArray().Where(a => !char.IsDigit(a)).Any())
                throw new InvalidOperationException("Строка содержит символы, отличные от цифр");
            if (data.Length < 12 || data.Length > 13)
                throw new InvalidOperationException("Длина строки должна быть 12 или 13 символов");
            // PureBarcode = true tells ZXing to draw bars only. Setting showDigits adds the
            // human-readable digits under the bars.
            bool PureBarcode = true;
            if (showDigits)
                PureBarcode = false;
            ZXing.Common.EncodingOptions options = new ZXing.Common.EncodingOptions
            {
                Width = imgWidth,
                Height = imgHeight,
                Margin = 0,
                PureBarcode = PureBarcode
            };
            ZXing.BarcodeWriter writer = new ZXing.BarcodeWriter
            {
                Format = format,
                Options = options
            };
            if (data.Length == 12)
                data = OneDimensionalCodeWriter.CalculateChecksumDigitModulo10(data);
            Bitmap bmpImage = writer.Write(data);
            using (MemoryStream ms = new MemoryStream())
            {
                // The bitmap is encoded into the given format, which is BMP for every call here,
                // so ToArray returns complete image-file bytes.
                bmpImage.Save(ms, outImageFormat);
                ms.Position = 0;
                return ms.ToArray();
            }
        }
    }
}
