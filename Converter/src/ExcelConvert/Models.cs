using System;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using Shared.Base;
using Contracts;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Описание модели данных
    /// </summary>
    public class Models : BasePropertyChanged, IToXElement
    {
        /// <summary>
        /// Наименование модели
        /// </summary>
        protected string _name;
        /// <summary>
        /// Ревизия методики
        /// </summary>
        protected string _revision;

        /// <summary>
        /// GUID модели
        /// </summary>
        protected Guid _guid;
        /// <summary>
        /// Полное наименование модели
        /// </summary>
        protected string _fullName;
        /// <summary>
        /// Дата сохранения отчета в файл
        /// </summary>
        protected DateTime? _storeDate;
        /// <summary>
        /// Дата загрузки файла с данными в Хранилище
        /// </summary>
        protected DateTime? _uploadDate;
        /// <summary>
        /// Время начала заполнения отчета ДИ
        /// </summary>
        protected DateTime _startedAt;
        /// <summary>
        /// Код модели
        /// </summary>
        protected string _code;
        /// <summary>
        /// Признак, что отчет подается субъектом РФ (для ИЦ – в субъекты РФ СЭД, для ИЦ СЭД – в ИЦ)
        /// </summary>
        protected bool _isFGO;
        /// <summary>
        /// Признак, что отчет подается в ИЦ
        /// </summary>
        protected bool _isSubjectRF;
        /// <summary>
        /// Описание полей модели данных из файла Документ_ОбработкаОтчета.ТабличнаяЧастьШаблона
        /// </summary>
        protected ObservableCollection<Model> _modelList;

        /// <summary>
        /// Наименование модели
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// Ревизия методики
        /// </summary>
        public string Revision
        {
            get
            {
                return _revision;
            }
            set
            {
                _revision = value;
                RaisePropertyChanged("Revision");
            }
        }

        /// <summary>
        /// GUID модели
        /// </summary>
        public Guid GUID
        {
            get
            {
                return _guid;
            }
            set
            {
                _guid = value;
                RaisePropertyChanged("GUID");
            }
        }

        /// <summary>
        /// Полное наименование модели
        /// </summary>
        public string FullName
        {
            get
            {
                return _fullName;
            }
            set
            {
                _fullName = value;
                RaisePropertyChanged("FullName");
            }
        }

        /// <summary>
        /// Дата сохранения отчета в файл
        /// </summary>
        public DateTime? StoreDate
        {
            get
            {
                return _storeDate;
            }
            set
            {
                _storeDate = value;
                RaisePropertyChanged("StoreDate");
            }
        }

        /// <summary>
        /// Дата загрузки файла с данными в Хранилище
        /// </summary>
        public DateTime? UploadDate
        {
            get
            {
                return _uploadDate;
            }
            set
            {
                _uploadDate = value;
                RaisePropertyChanged("UploadDate");
            }
        }

        /// <summary>
        /// Время начала заполнения отчета ДИ
        /// </summary>
        public DateTime StartedAt
        {
            get
            {
                return _startedAt;
            }
            set
            {
                _startedAt = value;
                RaisePropertyChanged("StartedAt");
            }
        }

        /// <summary>
        /// Код модели
        /// </summary>
        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
                RaisePropertyChanged("Code");
            }
        }

        /// <summary>
        /// Признак, что отчет подается субъектом РФ (для ИЦ – в субъекты РФ СЭД, для ИЦ СЭД – в ИЦ)
        /// </summary>
        public bool IsFGO
        {
            get
            {
                return _isFGO;
            }
            set
            {
                // The equality check stops endless recursion between IsFGO and IsSubjectRF. Each
                // one sets the other to its opposite, so the two always stay opposite.
                if (_isFGO == value)
                    return;
                _isFGO = value;
                RaisePropertyChanged("IsFGO");
                IsSubjectRF = !IsFGO;
            }
        }

        /// <summary>
        /// Признак, что отчет подается в ИЦ
        /// </summary>
        public bool IsSubjectRF
        {
            get
            {
                return _isSubjectRF;
            }
            set
            {
                if (_isSubjectRF == value)
                    return;
                _isSubjectRF = value;
                RaisePropertyChanged("IsSubjectRF");
                IsFGO = !IsSubjectRF;
            }
        }

        /// <summary>
        /// Описание полей модели данных из файла Документ_ОбработкаОтчета.ТабличнаяЧастьШаблона
        /// </summary>
        public ObservableCollection<Model> ModelList
        {
            get
            {
                return _modelList;
            }
            set
            {
                _modelList = value;
                RaisePropertyChanged("ModelList");
            }
        }

        /// <summary>
        /// Возвращает представление код-моделью в формате XElement
        /// </summary>
        /// <returns>Код-модель в формате XElement</returns>
        public virtual XElement ToXElement()
        {
            XElement xModels = new XElement("Models");

            // Null names are left out entirely, so the ?? fallback never takes effect.
            if (Name != null)
                xModels.Add(new XAttribute("Name", Name ?? ""));
            if (Revision != null)
                xModels.Add(new XAttribute("Revision", Revision ?? ""));
            if (FullName != null)
                xModels.Add(new XAttribute("FullName", FullName ?? ""));

            if (StoreDate.HasValue)
                xModels.Add(new XAttribute("StoreDate", dateToString(StoreDate.Value)));

            if (UploadDate.HasValue)
                xModels.Add(new XAttribute("UploadDate", dateToString(UploadDate.Value)));

            // Guid.Empty is left out, and Parse then leaves GUID at Guid.Empty, so the round trip
            // still matches.
            if (GUID != Guid.Empty)
                xModels.Add(new XAttribute("GUID", GUID.ToString()));

            xModels.Add(new XAttribute("IsFGO", IsFGO));

            xModels.Add(new XAttribute("IsSubjectRF", IsSubjectRF));

            // StartedAt is always written, even when it is unset, in which case it is written as
            // 0001-01-01 00:00:00.
            xModels.Add(new XAttribute("StartedAt", dateToString(StartedAt)));

            xModels.Add(new XAttribute("Code", Code ?? ""));

            if (ModelList != null)
            {
                foreach (var m in ModelList)
                    xModels.Add(m.ToXElement());
            }
            return xModels;
        }

        /// <summary>
        /// Преобразует строку даты в представление в формате XML. 0001-01-01T00:00:00 -> 0001-01-01 00:00:00
        /// </summary>
        /// <param name="dt">Строка даты</param>
        /// <returns>Преобразованная строка</returns>
        protected string dateToString(DateTime dt)
        {
            // Milliseconds and the DateTime kind are dropped. For example, 2020-03-05 7:04:09.5 is
            // written as "2020-03-05 07:04:09".
            return String.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
        }
    }
}
