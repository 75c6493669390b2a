using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using Shared.Base;
using Contracts;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Правило для задания имени файла
    /// </summary>
    public class FileNameCreationRule : BasePropertyChanged, IToXElement, IGetValue
    {
        /// <summary>
        /// Части правила
        /// </summary>
        private ObservableCollection<Part> _parts;

        /// <summary>
        /// Части правила
        /// </summary>
        public ObservableCollection<Part> Parts
        {
            get
            {
                return _parts;
            }
            set
            {
                _parts = value;
                RaisePropertyChanged("Parts");
            }
        }

        /// <summary>
        /// Возвращает представление код-моделью в формате XElement
        /// </summary>
        /// <returns>Код-модель в формате XElement</returns>
        public XElement ToXElement()
        {
            XElement xRoot = new XElement("FileNameCreationRule");
            if (Parts != null)
            {
                XElement xParts = new XElement("Parts");
                foreach (var part in Parts)
                    xParts.Add(part.ToXElement());
                xRoot.Add(xParts);
            }
            return xRoot;
        }

        public object GetValue(XElement root)
        {
            // When there are no parts the name is empty.
            if (Parts == null)
                return "";
            else
            {
                StringBuilder b = new StringBuilder();
                foreach (var part in Parts)
                    // Appended as object: "as string" dropped numeric parts, such as a year.
                    b.Append(part.GetValue(root));
                return b.ToString();
            }
        }

        private static object __locker = new object(); // лок для хранения данных в статике

        /// <summary>
        /// Разбор XML
        /// </summary>
        /// <param name="e">Элемент XML</param>
        /// <returns>Разобранный объект</returns>
        public static FileNameCreationRule Parse(XElement e)
        {
            lock (__locker)
            {
                FileNameCreationRule res = new FileNameCreationRule();
                // Parts is always created, even when the Parts element is missing, so a parsed
                // rule never has null Parts.
                res.Parts = new ObservableCollection<Part>();
                var xParts = e.Element("Parts");
                if (xParts != null)
                {
                    foreach (var xePart in xParts.Elements("Part"))
                        res.Parts.Add(Part.Parse(xePart));
                }
                return res;
            }
        }
    }
}
