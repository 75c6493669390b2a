/*
 * Holds one operand of an operation: literal text, a Reference or a nested Operation, chosen by
 * ArgumentContentType, with Value holding the matching object. ToXElement writes it as an Argument
 * element and Parse reads that same shape back. GetValue resolves it against an XML root and
 * recurses through nested operations. Each property setter raises a change notification through
 * the inherited RaisePropertyChanged.
 */
using System;
using System.Xml.Linq;
using System.Xml.Serialization;
using Contracts;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Аргумент операции
    /// </summary>
    public class Argument : BaseArgument, IToXElement, IGetValue
    {
        /// <summary>
        /// Тип аргумента
        /// </summary>
        private PartTypeEnum _argumentContentType;
        /// <summary>
        /// Аргумент операции
        /// </summary>
        private object _value;

        /// <summary>
        /// Тип аргумента
        /// </summary>
        public PartTypeEnum ArgumentContentType
        {
            get
            {
                return _argumentContentType;
            }
            set
            {
                _argumentContentType = value;
                RaisePropertyChanged("ArgumentContentType");
            }
        }

        /// <summary>
        /// Аргумент операции
        /// </summary>
        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        /// <summary>
        /// Возвращает представление код-моделью в формате XElement
        /// </summary>
        /// <returns>Код-модель в формате XElement</returns>
        public XElement ToXElement()
        {
            XElement xArgument = new XElement("Argument");

            // If Value does not match the chosen kind, the cast yields null and the element is
            // left empty; for example, a Reference kind holding a string writes an empty Argument
            // element.
            switch (ArgumentContentType)
            {
                case PartTypeEnum.Value:
                    xArgument.Value = (Value as string) ?? string.Empty;
                    break;
                case PartTypeEnum.Reference:
                    Reference xRef = Value as Reference;
                    if (xRef != null)
                        xArgument.Add(xRef.ToXElement());
                    break;
                case PartTypeEnum.Operation:
                    Operation xOperation = Value as Operation;
                    if (xOperation != null)
                        xArgument.Add(xOperation.ToXElement());
                    break;
                default:
                    break;
            }
            return xArgument;
        }

        /// <summary>
        /// Literal text goes through getConvertedValue, inherited from BaseArgument, while a
        /// Reference or Operation is evaluated against root. A Value of the wrong type gives null,
        /// which Operation.GetValue turns into an exception.
        /// </summary>
        public object GetValue(XElement root)
        {
            switch (ArgumentContentType)
            {
                case PartTypeEnum.Value:
                    return getConvertedValue(Value as string);
                case PartTypeEnum.Reference:
                    Reference xRef = Value as Reference;
                    return xRef != null ? xRef.GetValue(root) : null;
                case PartTypeEnum.Operation:
                    Operation xOperation = Value as Operation;
                    return xOperation != null ? xOperation.GetValue(root) : null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads what ToXElement writes: a Reference or an Operation child, or else literal text
        /// </summary>
        public static Argument Parse(XElement e)
        {
            // Starts as literal text from e.Value, which joins all descendant text, and is
            // overwritten when a Reference or Operation child exists. Reference is tested first,
            // so it wins if both are present.
            Argument argument = new Argument { ArgumentContentType = PartTypeEnum.Value, Value = e.Value };
            if (e.Element("Reference") != null)
            {
                argument.ArgumentContentType = PartTypeEnum.Reference;
                argument.Value = Reference.Parse(e.Element("Reference"));
            }
            else if (e.Element("Operation") != null)
            {
                argument.ArgumentContentType = PartTypeEnum.Operation;
                argument.Value = Operation.Parse(e.Element("Operation"));
            }
            return argument;
        }
    }
}
