using System;
using System.Xml.Linq;
using Contracts;
using Shared.Base;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Абстрактный класс данных
    /// </summary>
    public abstract class BaseData : IToXElement
    {
        /// <summary>
        /// Значение данных
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Формирование Xml документа
        /// </summary>
        /// <returns></returns>
        public abstract System.Xml.Linq.XElement ToXElement();
    }
}
