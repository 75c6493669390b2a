/*
 * Checks report sender codes against the tree of reporting objects, which the constructor loads
 * into TreeItems. CheckTreeCommand reads each .rptm file in the report folder as XML. It writes
 * into Text every sender code that has no non-removed member in the tree. CheckTree2Command then
 * splits whatever Text holds into codes and looks each one up in a freshly loaded collection. It
 * appends the outcome to Text, so it works on the first command's output or on the user's edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Command;
using System.Windows;
using MonitoringInput.Distribute;
using System.IO;
using MonitoringInput.UpdatePack;
using System.Collections.ObjectModel;

namespace MonitoringInput.Service
{
    /// <summary>
    /// Представление данных для CheckTreeWindow:
    /// проверка дерева объектов отчетности
    /// </summary>
    public class CheckTreeViewModel : Shared.Base.BasePropertyChanged
    {
        #region public ObservableCollection<Member> TreeItems ...
        private ObservableCollection<Member> _treeItems;
        /// <summary>
        /// Дерево объектов отчетности
        /// </summary>
        public ObservableCollection<Member> TreeItems
        {
            get { return _treeItems; }
            set
            {
                _treeItems = value;
                RaisePropertyChanged("TreeItems");
            }
        }
        #endregion

        #region public string Text ...
        private string _text;
        /// <summary>
        /// Результаты проверки
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }
        #endregion

        #region public DelegateCommand CheckTreeCommand {get; set;}
        public DelegateCommand CheckTreeCommand { get; set; }

        private void onCheckTreeCommand(object data)
        {
            string text = "Не найдены узлы дерева:\r\n";
            // Only the top level of the folder is searched. The extension match is an exact,
            // case-sensitive compare with ".rptm", so a file ending in ".RPTM" is skipped.
            List<string> rptmFiles = Directory.GetFiles(ConfigHelper.ReportFolder, "*", SearchOption.TopDirectoryOnly).Where(a => Path.GetExtension(a) == ".rptm").ToList();
            foreach (string fileName in rptmFiles)
            {
                System.Xml.Linq.XElement xrm = System.Xml.Linq.XElement.Parse(Converter.Utils.ReadFile(fileName));
                // The sender code comes from the Code attribute of SendingData/Sender in the
                // file's root element.
                string senderCode = xrm.Element("SendingData").Element("Sender").Attribute("Code").Value;
                // A removed member counts as missing, the same as an absent one.
                IEnumerable<Member> members = Member.Find(TreeItems, a => (a.Code == senderCode) && !a.IsRemoved);
                if (!members.Any())
                {
                    // Each missing code goes on its own line. A code missing in several files is
                    // listed once per file.
                    text = string.Format("{0}\r\n{1}", text, senderCode);
                }
            }
            // Text is overwritten, so results of any earlier check are dropped.
            Text = text;
        }
        #endregion

        #region public DelegateCommand CheckTree2Command {get; set;}
        public DelegateCommand CheckTree2Command { get; set; }

        private void onCheckTree2Command(object data)
        {
            // Nothing to check on empty Text; Text is left unchanged.
            if (string.IsNullOrEmpty(Text))
                return;
            // Loads a fresh collection rather than using TreeItems, so this check sees the tree as
            // currently stored.
            ObservableCollection<Member> members = Member.LoadCollection();
            // Every token left after splitting on space, CRLF, comma or semicolon is looked up as
            // a code, including words of heading text already in Text.
            string[] codes = Text.Split(new string[] { " ", "\r\n", ",", ";" }, StringSplitOptions.RemoveEmptyEntries);
            string s = "";
            foreach (string code in codes)
            {
                bool any = Member.Find(members, a => (a.Code == code) && !a.IsRemoved).Any();
                if (!any)
                    s = string.Format("{0};{1}", s, code);
            }
            // The result is appended, not replaced, so the checked codes stay visible above it.
            if (string.IsNullOrEmpty(s))
                Text = string.Format("{0}\r\nВсе узлы дерева из перечисленных присутствуют.", Text);
            else
                Text = string.Format("{0}\r\nНе найденные узлы дерева (шифры):{1}", Text, s);
        }

        private bool canCheckTree2Command(object data)
        {
            // Always true, so the button stays enabled even when Text is empty.
            return true;
        }
        #endregion

        public CheckTreeViewModel()
        {
            TreeItems = Member.LoadCollection();
            CheckTreeCommand = new DelegateCommand(new Action<object>(onCheckTreeCommand), null);
            CheckTree2Command = new DelegateCommand(new Action<object>(onCheckTree2Command), new Func<object, bool>(canCheckTree2Command));
        }
    }
}
