using System;
using System.Xml.Linq;
using System.Xml.Serialization;
using Contracts;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Часть правила из формирования имени файла
    /// </summary>
    public class Part : BaseArgument, IToXElement, IGetValue
    {
        /// <summary>
        /// Тип части правила
        /// </summary>
        private PartTypeEnum _partType;
        /// <summary>
        /// Тип значения
        /// </summary>
        private object _value;

        /// <summary>
        /// Тип части правила
        /// </summary>
        public PartTypeEnum PartType
        {
            get
            {
                return _partType;
            }
            set
            {
                _partType = value;
                RaisePropertyChanged("PartType");
            }
        }

        /// <summary>
        /// Тип значения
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
            XElement xPart = new XElement("Part");
            switch (PartType)
            {
                case PartTypeEnum.Value:
                    xPart.Value = (Value as string) ?? string.Empty;
                    break;
                case PartTypeEnum.Reference:
                    Reference xRef = Value as Reference;
                    if (xRef != null)
                        xPart.Add(xRef.ToXElement());
                    break;
                case PartTypeEnum.Operation:
                    Operation xOperation = Value as Operation;
                    if (xOperation != null)
                        xPart.Add(xOperation.ToXElement());
                    break;
                default:
                    break;
            }
            return xPart;
        }

        public object GetValue(XElement root)
        {
            switch (PartType)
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

        private static object __locker = new object(); // лок для хранения данных в статике

        /// <summary>
        /// Разбор XML
        /// </summary>
        /// <param name="e">Элемент XML</param>
        /// <returns>Разобранный объект</returns>
        public static Part Parse(XElement e)
        {
            lock (__locker)
            {
                Part part = new Part();
                // A part is read as an argument is: a Reference or an Operation child, or else
                // literal text.
                Argument content = Argument.Parse(e);
                part.PartType = content.ArgumentContentType;
                part.Value = content.Value;
                return part;
            }
        }
    }
}
