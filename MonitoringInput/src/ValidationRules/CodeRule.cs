/*
 * Validates text against a fixed set of allowed characters: the constructor decodes byte ranges
 * 192–255, 45–46 and 48–57 through code page 1251 into _symbols, and Validate rejects null and any
 * string containing a character outside that set.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Controls;

namespace MonitoringInput.ValidationRules
{
    public class CodeRule : ValidationRule
    {
        Encoding _encoding;
        /// <summary>
        /// Public, so callers can add characters after construction; Validate checks membership
        /// with a linear List search for each character.
        /// </summary>
        public List<char> _symbols;

        private byte getByte(char c)
        {
            return _encoding.GetBytes(new[] { c })[0];
        }
        private char getChar(byte b)
        {
            return _encoding.GetChars(new[] { b })[0];
        }

        public CodeRule()
            : base()
        {
            _encoding = Encoding.GetEncoding(1251);
            _symbols = new List<char>();
            addRange(192, 255);
            addRange(45, 46);
            addRange(48, 57);
        }
        private void addRange(int start, int stop)
        {
            for (int i = start; i <= stop; i++)
                _symbols.Add(getChar((byte)i));
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
                return new ValidationResult(false, "Значение не может быть NULL");

            string str = value.ToString();

            // An empty string has no characters to check and passes.
            for (int i = 0; i < str.Length; i++)
            {
                if (!_symbols.Contains(str[i]))
                    return new ValidationResult(false, "Содержится ошибочный символ");
            }

            return new ValidationResult(true, null);
        }
    }
}
