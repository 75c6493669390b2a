/*
 * Tests the EAN-13 library. It covers the single barcode printed on reports, the four codes of a
 * personal certificate, and input checks. Decode reads a generated bitmap back with ZXing, so the
 * tests check what a scanner would see, not only the digits.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using EAN13Lib;
using EAN13Lib.Data;
using Xunit;

namespace Tests
{
    public class EAN13Tests
    {
        static string Decode(byte[] bmp)
        {
            // The image is drawn onto a white canvas 20 pixels wider on each side and 10 taller.
            // The added quiet zone gives the reader the margin it needs to find the barcode.
            using (var img = new Bitmap(new MemoryStream(bmp)))
            using (var framed = new Bitmap(img.Width + 40, img.Height + 20))
            {
                using (var g = Graphics.FromImage(framed)) { g.Clear(Color.White); g.DrawImage(img, 20, 10, img.Width, img.Height); }
                return new ZXing.BarcodeReader { Options = { PossibleFormats = new[] { ZXing.BarcodeFormat.EAN_13 }, TryHarder = true } }.Decode(framed).Text;
            }
        }

        [Fact] // report print: checksum padded to 12 digits, 200x50 bitmap
        public void ReportChecksumBecomesEan13BitmapWithCheckDigit()
        {
            // Twelve digits in, the thirteenth is the check digit. For 000000012345, the even
            // positions weigh 3 and give 3+9+15=27, and the odd ones give 2+4=6. The sum is 33, so
            // the check digit is (10-3)%10=7, read back as 0000000123457.
            var bmp = new EAN13Utils().GetData("12345".PadLeft(12, '0'), 200, 50, false);

            using (var img = Image.FromStream(new MemoryStream(bmp)))
                Assert.Equal(new Size(200, 50), img.Size);
            // The returned bytes are a BMP file, which starts with "BM".
            Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(bmp, 0, 2));
            Assert.Equal("0000000123457", Decode(bmp));
        }

        [Fact]
        public void NonDigitsAreReportedBeforeLength()
        {
            var eu = new EAN13Utils();
            // "12a" is both too short and non-numeric. The message about digits is expected, so
            // the digit check runs before the length check.
            Assert.Contains("цифр", Assert.Throws<InvalidOperationException>(() => eu.GetData("12a", 200, 50)).Message);
            Assert.Contains("Длина", Assert.Throws<InvalidOperationException>(() => eu.GetData("12345678901", 200, 50)).Message);
        }

        /// <summary>
        /// Builds a certificate from fixed values. Each named argument changes one field so that a
        /// single check can be made to fail.
        /// </summary>
        static Spravka4Ean13 Spravka(string passport = "1234567890", int birthYear = 1990, string lastName = "ИВАНОВ") =>
            new Spravka4Ean13(lastName, "ИВАН", "ИВАНОВИЧ", new DateTime(birthYear, 5, 15), 7,
                new SpravkaTypeComplex(DocDestination.Child, DocType.Usually, DocScope.InCompany | DocScope.Candidate), true,
                new DateTime(2015, 2, 1), passport, 2, 3, new DateTime(2015, 2, 1, 13, 30, 0), true);

        [Fact] // personal certificate: passport number + time, surname hash + birthday, series + name hash, document block
        public void CertificateGivesFourCodesWithCheckDigits()
        {
            // Four 13-digit codes, each with its own check digit. The last one is decoded from its
            // bitmap to confirm the image matches its Digits.
            var codes = new EAN13Utils().Get4Codes(Spravka(), 200, 50).ToList();

            Assert.Equal(new[] { "0432109486001", "5906087330069", "8765267758690", "0763103112055" }, codes.Select(c => c.Digits));
            Assert.Equal("0763103112055", Decode(codes[3].BarCode));
        }

        [Fact]
        public void CertificateRejectsBadPassportBirthdayAndName()
        {
            // The checks run in the constructor: the passport needs exactly ten digits, the birth
            // year 1899 is refused, and so is an empty surname.
            Assert.Throws<InvalidOperationException>(() => Spravka(passport: "12345A7890"));
            Assert.Throws<InvalidOperationException>(() => Spravka(passport: "123456789"));
            Assert.Throws<ArgumentException>(() => Spravka(birthYear: 1899));
            Assert.Throws<ArgumentException>(() => Spravka(lastName: ""));
        }
    }
}
