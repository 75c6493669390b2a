/*
 * Models a report and its nested child reports as a tree, each carrying sources, sending data,
 * styles, file properties, a period and data models. ToXElement writes the top report as a Root
 * element and each child, recursively, as a Child element under Children, and Parse rebuilds the
 * same tree from that XML. Every property setter except those of Styles and IsChild raises a
 * change notification through the inherited RaisePropertyChanged. Dispose does nothing here and is
 * virtual so derived types can release their own resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Shared.Base;
using Contracts;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Модель отчёта на форме
    /// </summary>
    public class MReport : BasePropertyChanged, IToXElement, IDisposable
    {
        /// <summary>
        /// Выбран 
        /// </summary>
        protected bool _isLoad;
        /// <summary>
        /// Наименование
        /// </summary>
        protected string _name;
        /// <summary>
        /// Код
        /// </summary>
        protected string _code;
        /// <summary>
        /// Дочерние
        /// </summary>
        protected List<MReport> _children;
        /// <summary>
        /// Источники
        /// </summary>
        protected System.Collections.ObjectModel.ObservableCollection<Source> _sources;
        /// <summary>
        /// Данные для отправки
        /// </summary>
        protected SendingData _sendingData;
        /// <summary>
        /// Свойства файла
        /// </summary>
        protected Properties _properties;
        /// <summary>
        /// Отчетный период
        /// </summary>
        protected Period _period;
        /// <summary>
        /// Описание модели данных источника, данные из которого необходимо передать
        /// </summary>
        protected ReportModels _models;
        #region Свойства

        /// <summary>
        /// Выбран 
        /// </summary>
        public bool IsLoad
        {
            get
            {
                return _isLoad;
            }
            set
            {
                _isLoad = value;
                RaisePropertyChanged("IsLoad");
            }
        }

        /// <summary>
        /// Наименование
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
        /// Код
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
        /// Дочерние
        /// </summary>
        public List<MReport> Children
        {
            get
            {
                return _children;
            }
            set
            {
                _children = value;
                RaisePropertyChanged("Children");
            }
        }

        /// <summary>
        /// Источники
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Source> Sources
        {
            get
            {
                return _sources;
            }
            set
            {
                _sources = value;
                RaisePropertyChanged("Sources");
            }
        }

        /// <summary>
        /// Данные для отправки
        /// </summary>
        public SendingData SendingData
        {
            get
            {
                return _sendingData;
            }
            set
            {
                _sendingData = value;
                RaisePropertyChanged("SendingData");
            }
        }

        /// <summary>
        /// Список стилей
        /// </summary>
        public List<ExStyle> Styles { get; set; }

        /// <summary>
        /// Свойства файла
        /// </summary>
        public Properties Properties
        {
            get
            {
                return _properties;
            }
            set
            {
                _properties = value;
                RaisePropertyChanged("Properties");
            }
        }

        /// <summary>
        /// Отчетный период
        /// </summary>
        public Period Period
        {
            get
            {
                return _period;
            }
            set
            {
                _period = value;
                RaisePropertyChanged("Period");
            }
        }

        /// <summary>
        /// Описание модели данных источника, данные из которого необходимо передать
        /// </summary>
        public ReportModels Models
        {
            get
            {
                return _models;
            }
            set
            {
                _models = value;
                RaisePropertyChanged("Models");
            }
        }

        /// <summary>
        /// Дочерний отчет
        /// </summary>
        public bool IsChild { get; set; }
        #endregion

        /// <summary>
        /// Представление в формате XElement
        /// </summary>
        /// <returns></returns>
        public virtual XElement ToXElement()
        {
            XElement xroot = null;
            // A child is written with its IsLoad attribute and its Name and Code when set, and the top-level
            // report is written as a bare Root element. Parse reads those same attributes back.
            if (IsChild)
                xroot = new XElement("Child", Name != null ? new XAttribute("Name", Name) : null, Code != null ? new XAttribute("Code", Code) : null, new XAttribute("IsLoad", IsLoad));
            else
                xroot = new XElement("Root");

            // Sources is written even when the collection is empty, as an empty Sources element,
            // so Parse gives back an empty collection rather than null.
            if (Sources != null)
            {
                XElement xSources = new XElement("Sources");
                foreach (var source in Sources)
                    xSources.Add(source.ToXElement());
                xroot.Add(xSources);
            }

            // Parse finds these parts by element name, so their ToXElement output must use the
            // names it looks for: SendingData, Properties, Period and Models.
            if (SendingData != null)
                xroot.Add(SendingData.ToXElement());

            // Styles are wrapped in a Styles element, but Parse reads back only the Style
            // children, so each ExStyle must write an element named Style to survive a round trip.
            if (Styles != null)
            {
                XElement xStyles = new XElement("Styles");
                foreach (var style in Styles)
                    xStyles.Add(style.ToXElement());
                xroot.Add(xStyles);
            }

            if (Properties != null)
                xroot.Add(Properties.ToXElement());

            if (Period != null)
                xroot.Add(Period.ToXElement());

            if (Models != null)
                xroot.Add(Models.ToXElement());

            // An empty Children list writes nothing at all, so Parse leaves Children null for such
            // a report.
            if (Children != null && Children.Any())
            {
                XElement children = new XElement("Children");
                foreach (var child in Children)
                {
                    // Marks each child before writing it so that it comes out as a Child element
                    // with its attributes instead of a Root; the flag stays set on the child
                    // object afterwards.
                    child.IsChild = true;
                    children.Add(child.ToXElement());
                }
                xroot.Add(children);
            }

            return xroot;
        }

        /// <summary>
        /// Высвобождает неуправляемые ресурсы.
        /// </summary>
        public virtual void Dispose()
        {
        }
        /// <summary>
        /// Shared by every MReport.Parse call, so only one thread parses reports at a time.
        /// </summary>
        private static object __locker = new object(); // лок для хранения данных в статике

        /// <summary>
        /// Разбор XML
        /// </summary>
        /// <param name="e">Элемент XML</param>
        /// <returns>Разобранный объект</returns>
        public static MReport Parse(XElement e)
        {
            // Parse calls itself for each child while holding this lock; Monitor locks are
            // re-entrant on the same thread, so the nested calls do not block.
            lock (__locker)
            {
                // A null element throws ArgumentNullException at once, whereas a missing child
                // element just leaves the matching property null.
                if (e == null)
                    throw new ArgumentNullException();
                MReport res = new MReport();

                // A Root element carries no Name, Code or IsLoad attributes, so for the top report
                // these stay null and false.
                if (e.Attribute("Name") != null)
                    res.Name = e.Attribute("Name").Value;

                if (e.Attribute("Code") != null)
                    res.Code = e.Attribute("Code").Value;

                // XAttribute writes a bool as true or false, and bool.Parse accepts that in any
                // letter case; any other text throws FormatException.
                if (e.Attribute("IsLoad") != null)
                    res.IsLoad = bool.Parse(e.Attribute("IsLoad").Value);

                var xSources = e.Element("Sources");
                if (xSources != null)
                {
                    res.Sources = new System.Collections.ObjectModel.ObservableCollection<Source>();
                    foreach (var xsrc in xSources.Elements("Source"))
                        res.Sources.Add(Source.Parse(xsrc));
                }

                // SendingData is assembled here from its Sender and Receiver children; either may
                // be absent, and the missing one stays null.
                var xSendingData = e.Element("SendingData");
                if (xSendingData != null)
                {
                    res.SendingData = new SendingData();
                    if (xSendingData.Element("Sender") != null)
                        res.SendingData.Sender = Sender.Parse(xSendingData.Element("Sender"));
                    if (xSendingData.Element("Receiver") != null)
                        res.SendingData.Receiver = Receiver.Parse(xSendingData.Element("Receiver"));
                }

                // Each Style child is handed to ExStyle.Parse in document order, so the list keeps
                // the order the styles were written in.
                var xStyles = e.Element("Styles");
                if (xStyles != null)
                {
                    res.Styles = new List<ExStyle>();
                    foreach (var xstyle in xStyles.Elements("Style"))
                    {
                        res.Styles.Add(ExStyle.Parse(xstyle));
                    }
                }

                var xProps = e.Element("Properties");
                if (xProps != null)
                    res.Properties = Properties.Parse(xProps);

                var xPer = e.Element("Period");
                if (xPer != null)
                    res.Period = Converter.ExcelConvert.Period.Parse(xPer);

                var xModel = e.Element("Models");
                if (xModel != null)
                    res.Models = ReportModels.Parse(xModel);

                if (e.Element("Children") != null)
                {
                    res.Children = new List<MReport>();
                    // Only Child elements under Children are read, and each is parsed by this same
                    // method, so a child's own Children nest to any depth.
                    foreach (var cxe in e.Element("Children").Elements("Child"))
                        res.Children.Add(MReport.Parse(cxe));
                }
                return res;
            }
        }
    }
}
