/*
 * Extends the data-model description from Models with a template GUID and a territory-data flag,
 * and reads the whole description from a Models XML element. Parse fills each property only when
 * its attribute is present, then collects any Model child elements into ModelList. Setters raise
 * change notifications through the inherited RaisePropertyChanged.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Описание модели данных источника, данные из которого необходимо передать
    /// </summary>
    public class ReportModels : Models
    {
        /// <summary>
        /// GUID шаблона
        /// </summary>
        private Guid _guid_Template;
        /// <summary>
        /// Содержит данные о территории
        /// </summary>
        private bool _hasTerritoryItems;

        /// <summary>
        /// GUID шаблона
        /// </summary>
        public Guid GUID_Template
        {
            get
            {
                return _guid_Template;
            }
            set
            {
                _guid_Template = value;
                RaisePropertyChanged("GUID_Template");
            }
        }
        /// <summary>
        /// Содержит данные о территории
        /// </summary>
        public bool HasTerritoryItems
        {
            get
            {
                return _hasTerritoryItems;
            }
            set
            {
                _hasTerritoryItems = value;
                RaisePropertyChanged("HasTerritoryItems");
            }
        }

        /// <summary>
        /// Serialises ReportModels.Parse calls across threads; this lock is separate from the one
        /// MReport.Parse holds while calling in here.
        /// </summary>
        private static object __locker = new object(); // лок для хранения данных в статике
        /// <summary>
        /// Разбор XML
        /// </summary>
        /// <param name="e">Элемент XML</param>
        /// <returns>Разобранный объект</returns>
        public static ReportModels Parse(System.Xml.Linq.XElement e)
        {
            lock (__locker)
            {
                ReportModels res = new ReportModels();
                // Dates that dateToString in Models writes as yyyy-MM-dd HH:mm:ss are read back
                // with DateTime.Parse, and malformed text throws FormatException.
                if (e.Attribute("StoreDate") != null)
                    res.StoreDate = DateTime.Parse(e.Attribute("StoreDate").Value);

                if (e.Attribute("UploadDate") != null)
                    res.UploadDate = DateTime.Parse(e.Attribute("UploadDate").Value);

                if (e.Attribute("StartedAt") != null)
                    res.StartedAt = DateTime.Parse(e.Attribute("StartedAt").Value);

                if (e.Attribute("Name") != null)
                    res.Name = e.Attribute("Name").Value;

                if (e.Attribute("FullName") != null)
                    res.FullName = e.Attribute("FullName").Value;

                if (e.Attribute("Code") != null)
                    res.Code = e.Attribute("Code").Value;

                // new Guid throws FormatException if the text is not a GUID, while an absent
                // attribute leaves the value at Guid.Empty.
                if (e.Attribute("GUID") != null)
                    res.GUID = new Guid(e.Attribute("GUID").Value);

                if (e.Attribute("GUID_Template") != null)
                    res.GUID_Template = new Guid(e.Attribute("GUID_Template").Value);

                if (e.Attribute("HasTerritoryItems") != null)
                    res.HasTerritoryItems = bool.Parse(e.Attribute("HasTerritoryItems").Value);

                if (e.Attribute("Revision") != null)
                    res.Revision = e.Attribute("Revision").Value;

                // The IsFGO and IsSubjectRF setters in Models keep the two flags opposite, so
                // reading order matters: IsFGO=true also sets IsSubjectRF to false, and a later
                // IsSubjectRF=true would flip IsFGO back, so the last attribute read wins.
                if (e.Attribute("IsFGO") != null)
                    res.IsFGO = bool.Parse(e.Attribute("IsFGO").Value);

                if (e.Attribute("IsSubjectRF") != null)
                    res.IsSubjectRF = bool.Parse(e.Attribute("IsSubjectRF").Value);

                // ModelList stays null when there are no Model children, rather than becoming an
                // empty collection.
                if (e.Elements("Model").Any())
                {
                    res.ModelList = new ObservableCollection<Model>();
                    foreach (var xe in e.Elements("Model"))
                        res.ModelList.Add(Model.Parse(xe));
                }
                return res;
            }
        }
    }
}
