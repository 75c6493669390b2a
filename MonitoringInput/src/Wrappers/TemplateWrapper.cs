/*
 * Wraps a Template loaded from disk along with its file name and a flag telling whether the file
 * was a template or a report. ParseFromFile chooses the parser by file extension under a static
 * lock, so parses started from several threads run one at a time.
 */
using Converter.Data;
using Shared.Base;

namespace MonitoringInput.Wrappers
{
    public class TemplateWrapper: BaseWrapper<Template>
    {
        public TemplateWrapper(Template data)
            : base(data) { }

        private bool _isTemplate;
        public bool IsTemplate
        {
            get
            {
                return _isTemplate;
            }
            set
            {
                _isTemplate = value;
                // DocType is derived from IsTemplate, so both names are raised together.
                RaisePropertyChanged("IsTemplate", "DocType");
            }
        }

        private string _fileName;
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
                this.RaisePropertyChanged("FileName");
            }
        }

        public string DocType
        {
            get
            {
                return IsTemplate ? "Шаблон" : "Отчет";
            }
        }

        private static object __locker = new object();
        public static TemplateWrapper ParseFromFile(string fileName)
        {
            lock (__locker)
            {
                var isTemplate = false;
                Template t = null;
                // The extension match is case-sensitive: .mrpt parses as Template and .rptm as
                // Report; any other extension, including .MRPT, leaves the wrapped data null with
                // IsTemplate false.
                if (System.IO.Path.GetExtension(fileName) == ".mrpt")
                {
                    isTemplate = true;
                    t = Template.ParseFromFile(fileName);
                }
                else if (System.IO.Path.GetExtension(fileName) == ".rptm")
                {
                    isTemplate = false;
                    t = Report.ParseFromFile(fileName);
                }

                var wrapper = new TemplateWrapper(t)
                {
                    IsTemplate = isTemplate,
                    FileName = fileName
                };
                return wrapper;
            }
        }
    }
}
