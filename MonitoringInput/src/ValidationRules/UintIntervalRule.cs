/*
 * Two WPF validation rules that accept a value only when its ToString() text parses as an integer
 * within MinValue..MaxValue inclusive; UintIntervalRule parses a uint and IntervalRule an int, and
 * both ignore cultureInfo.
 */
using System.Globalization;
using System.Windows.Controls;

namespace MonitoringInput.ValidationRules
{
    public class UintIntervalRule : ValidationRule
    {
        public UintIntervalRule()
        {
            MinValue = 0;
            // The uint upper bound defaults to int.MaxValue, so "3000000000" parses but fails the
            // range check unless MaxValue is raised.
            MaxValue = int.MaxValue;
        }

        public uint MinValue { get; set; }
        public uint MaxValue { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
                return new ValidationResult(false, "Значение не может быть NULL");

            uint index = MinValue;

            // Negative text such as "-5" fails here with the conversion message, not the range
            // message.
            if (!uint.TryParse(value.ToString(), out index))
                return new ValidationResult(false, "Значение не может быть преобразовано в INT");

            if (index < MinValue || index > MaxValue)
                return new ValidationResult(false, "Значение должно быть в установленном диапазоне");

            return new ValidationResult(true, null);
        }
    }

    public class IntervalRule : ValidationRule
    {
        public IntervalRule()
        {
            MinValue = 0;
            // With MinValue 0 by default, negative numbers are rejected unless MinValue is
            // lowered.
            MaxValue = int.MaxValue;
        }

        public int MinValue { get; set; }
        public int MaxValue { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
                return new ValidationResult(false, "Значение не может быть NULL");

            int index = MinValue;

            if (!int.TryParse(value.ToString(), out index))
                return new ValidationResult(false, "Значение не может быть преобразовано в INT");

            if (index < MinValue || index > MaxValue)
                return new ValidationResult(false, "Значение должно быть в установленном диапазоне");

            return new ValidationResult(true, null);
        }
    }
}
