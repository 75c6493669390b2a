/*
 * Represents a binary step, arithmetic or concatenation, over Argument operands, named by
 * OperationValueEnum. ToXElement and Parse map it to an Operation element with a Name attribute
 * and Argument children. GetValue evaluates the first two arguments and picks integer or string
 * arithmetic by their runtime types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Contracts;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Операция
    /// </summary>
    public class Operation : IToXElement, IGetValue
    {
        /// <summary>
        /// Тип операции
        /// </summary>
        public OperationValueEnum Name { get; set; }
        /// <summary>
        /// Аргументы операции
        /// </summary>
        public List<Argument> Arguments { get; set; }

        /// <summary>
        /// Возвращает представление код-моделью в формате XElement
        /// </summary>
        /// <returns>Код-модель в формате XElement</returns>
        public XElement ToXElement()
        {
            XElement xOperation = new XElement("Operation");
            xOperation.Add(new XAttribute("Name", Name.ToString()));
            if (Arguments != null)
            {
                foreach (var arg in Arguments)
                    xOperation.Add(arg.ToXElement());
            }
            return xOperation;
        }

        /// <summary>
        /// A missing Name attribute makes .Value throw NullReferenceException, and a name not found
        /// in OperationValueEnum makes Enum.Parse throw ArgumentException.
        /// </summary>
        public static Operation Parse(XElement e)
        {
            return new Operation
            {
                Name = (OperationValueEnum)Enum.Parse(typeof(OperationValueEnum), e.Attribute("Name").Value),
                Arguments = e.Elements("Argument").Select(Argument.Parse).ToList()
            };
        }

        /// <summary>
        /// Only Arguments[0] and Arguments[1] are used; fewer than two throws
        /// ArgumentOutOfRangeException, and a null operand value throws InvalidOperationException
        /// with that argument's XML in the message.
        /// </summary>
        public object GetValue(XElement root)
        {
            Argument x1 = Arguments[0];
            object v1 = x1.GetValue(root);
            if (v1 == null)
                throw new InvalidOperationException(string.Format("Value of {0} is null", x1.ToXElement()));
            Argument x2 = Arguments[1];
            object v2 = x2.GetValue(root);
            if (v2 == null)
                throw new InvalidOperationException(string.Format("Value of {0} is null", x2.ToXElement()));
            // Integer arithmetic applies only when both values are boxed int; otherwise both are
            // turned to text. For example, 7 and 2 with Division give 3, but the string 7 and the
            // int 2 with Addition give 72.
            if (v2.GetType() == v1.GetType() && v2.GetType() == 0.GetType())
                return calculateInt((int)v1, (int)v2);
            else
                return calculateString(v1.ToString(), v2.ToString());
        }

        private int calculateInt(int v1, int v2)
        {
            switch (Name)
            {
                case OperationValueEnum.Addition:
                    return v1 + v2;
                case OperationValueEnum.Division:
                    // Integer division truncates toward zero, so 7 / 2 is 3 and -7 / 2 is -3, and
                    // a zero divisor throws DivideByZeroException.
                    return v1 / v2;
                case OperationValueEnum.Multiplication:
                    return v1 * v2;
                case OperationValueEnum.Subtraction:
                    return v1 - v2;
                default:
                    return 0;
            }
        }

        private string calculateString(string v1, string v2)
        {
            switch (Name)
            {
                case OperationValueEnum.Addition:
                    return v1 + v2;
                case OperationValueEnum.Subtraction:
                case OperationValueEnum.Multiplication:
                case OperationValueEnum.Division:
                    // Only Addition has a string meaning, as concatenation; the other operators
                    // throw here.
                    throw new InvalidOperationException(string.Format("Operation {0} can't be apply to string arguments", Name));
                default:
                    return null;
            }
        }
    }
}
