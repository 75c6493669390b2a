using System;
using System.Xml.Linq;
using Shared.Base;
using Contracts;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Свойства файла
    /// </summary>
    public class Properties : BasePropertyChanged, IToXElement
    {
        /// <summary>
        /// Характеризует тип передаваемого файла (>0 - ежемесячный, <0 - ежедневный)
        /// </summary>
        private int _year;
        /// <summary>
        /// Контрольная сумма файла
        /// </summary>
        private string _checkSum;
        /// <summary>
        /// Правило для задания имени файла
        /// </summary>
        private FileNameCreationRule _fileNameCreationRule;
        /// <summary>
        /// Не показывать ошибки и предупреждения
        /// </summary>
        private bool _notViewWarning;
        /// <summary>
        /// Версия ПО, которой создан данный файл
        /// </summary>
        private Version _monitoringSoftwareVersion;

        /// <summary>
        /// Характеризует тип передаваемого файла (>0 - ежемесячный, <0 - ежедневный)
        /// </summary>
        public int Year
        {
            get
            {
                return _year;
            }
            set
            {
                _year = value;
                RaisePropertyChanged("Year");
            }
        }

        /// <summary>
        /// Контрольная сумма файла
        /// </summary>
        public string CheckSum
        {
            get
            {
                return _checkSum;
            }
            set
            {
                _checkSum = value;
                RaisePropertyChanged("CheckSum");
            }
        }

        /// <summary>
        /// Правило для задания имени файла
        /// </summary>
        public FileNameCreationRule FileNameCreationRule
        {
            get
            {
                return _fileNameCreationRule;
            }
            set
            {
                _fileNameCreationRule = value;
                RaisePropertyChanged("FileNameCreationRule");
            }
        }

        /// <summary>
        /// Не показывать ошибки и предупреждения
        /// </summary>
        public bool NotViewWarning
        {
            get
            {
                return _notViewWarning;
            }
            set
            {
                _notViewWarning = value;
                RaisePropertyChanged("NotViewWarning");
            }
        }

        /// <summary>
        /// Версия ПО, которой создан данный файл
        /// </summary>
        public Version MonitoringSoftwareVersion
        {
            get
            {
                return _monitoringSoftwareVersion;
            }
            set
            {
                _monitoringSoftwareVersion = value;
                RaisePropertyChanged("MonitoringSoftwareVersion");
            }
        }

        /// <summary>
        /// Возвращает представление код-моделью в формате XML
        /// </summary>
        /// <returns>Код-модель в формате XML</returns>
        public XElement ToXElement()
        {
            XElement root = new XElement("Properties");
            // Year is always written, even when it is 0. CheckSum is written as an empty element
            // when it is null.
            root.Add(new XElement("Year", Year));
            root.Add(new XElement("CheckSum", CheckSum ?? ""));
            // NotViewWarning is not written here, although Parse reads it, so after a round trip
            // it comes back as false.
            if (MonitoringSoftwareVersion != null)
                root.Add(new XElement("MonitoringSoftwareVersion", MonitoringSoftwareVersion.ToString()));
            if (FileNameCreationRule != null)
                root.Add(FileNameCreationRule.ToXElement());
            return root;
        }

        private static object __locker = new object(); // лок для хранения данных в статике

        /// <summary>
        /// Разбирает код модель xml и возвращает представление в классах SourceCodeModelData
        /// </summary>
        /// <param name="e">XML код-модель</param>
        /// <returns>Представление в классах</returns>
        public static Properties Parse(XElement e)
        {
            lock (__locker)
            {
                Properties res = new Properties();

                // int.Parse throws when Year is not an integer. A negative value is kept as it is,
                // with its sign.
                var xYear = e.Element("Year");
                if (xYear != null)
                    res.Year = int.Parse(xYear.Value);

                var xNameR = e.Element("FileNameCreationRule");
                if (xNameR != null)
                    res.FileNameCreationRule = FileNameCreationRule.Parse(xNameR);

                var xNotViewW = e.Element("NotViewWarning");
                if (xNotViewW != null)
                    res.NotViewWarning = bool.Parse(xNotViewW.Value);

                var xChecSum = e.Element("CheckSum");
                if (xChecSum != null)
                    res.CheckSum = xChecSum.Value;

                var xSoftwareVersion = e.Element("MonitoringSoftwareVersion");
                if (xSoftwareVersion != null)
                    res.MonitoringSoftwareVersion = new Version(xSoftwareVersion.Value);

                return res;
            }
        }
    }
}
