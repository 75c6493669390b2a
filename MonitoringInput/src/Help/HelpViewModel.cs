/*
 * Loads an XPS file as a bindable paginated document for the help window and exposes the window
 * title. The constructor keeps the file name and opens the document at once if the owner window is
 * already loaded. Otherwise it waits for the window's Loaded event. openDoc does nothing when the
 * name is empty or the resolved file does not exist.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using System.IO;
using Shared.Base;
using System.Reflection;

namespace MonitoringInput.Help
{
    public class HelpViewModel: BasePropertyChanged
    {
        IDocumentPaginatorSource _document;
        public IDocumentPaginatorSource Document
        {
            get { return _document; }
            set { _document = value; RaisePropertyChanged("Document"); }
        }

        string _title;
        public string Title
        {
            get { return _title; }
            set { _title = value; RaisePropertyChanged("Title"); }
        }
        string _fileName;
        HelpWindow _owner;
        public HelpViewModel(HelpWindow owner, string fileName, string title)
        {
            _owner = owner;
            _fileName = fileName;
            Title = title;
            // If the window is not loaded yet, opening is deferred to Loaded.
            if (_owner.IsLoaded)
            {
                openDoc();
            }
            else
                _owner.Loaded += new RoutedEventHandler(_owner_Loaded);
            
        }

        void _owner_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing means the document is opened only once, even if Loaded fires again;
            // removal works with a new delegate because delegates compare by target and method.
            _owner.Loaded -= new RoutedEventHandler(_owner_Loaded);
            openDoc();
        }

        void openDoc()
        {
            if (string.IsNullOrEmpty(_fileName))
                return;
            string fine;
            // A name without a colon is taken as relative to the executing assembly's folder:
            // "help.xps" becomes that folder plus "help.xps", while "C:\docs\help.xps" is used as
            // given.
            if (!_fileName.Contains(":"))
            {
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                
                fine = Path.Combine(path, _fileName);
            }
            else
            {
                fine = _fileName;
            }
            if (!File.Exists(fine))
                return;
            XpsDocument doc = new XpsDocument(fine, FileAccess.Read);
            // Setting Document raises PropertyChanged so the bound viewer shows the pages.
            Document = doc.GetFixedDocumentSequence(); 
        }
    }
}
