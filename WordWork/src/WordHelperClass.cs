/*
 * Drives Microsoft Word through COM interop to fill document templates. Load copies the given file
 * into a temporary folder, starts a fresh minimized Word instance, records its process, and
 * creates a new document based on that copy. The bookmark methods move Word's selection to named
 * bookmarks and type, replace, delete, clone or insert content there, treating names that differ
 * only by trailing underscores or letter case as one group. Save, Print and the custom-property
 * methods act on the loaded document. Release, called by Dispose and at the start of each Load,
 * closes Word without saving, kills a lingering process, and removes the temporary copy and Word's
 * lock files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Word = Microsoft.Office.Interop.Word;
using Microsoft.Office.Core;
using System.IO;
using System.Diagnostics;
using Monitoring.Utils;
using System.Reflection;
using System.Threading;

namespace WordWork
{
    /// <summary>
    /// Owns one Word instance at a time; most public members use the Word application and document
    /// fields directly, so they need a successful Load first.
    /// </summary>
    public class WordHelperClass:IDisposable
    {
        /// <summary>
        /// Process name compared by StartWord to tell the newly started Word process apart from
        /// ones already running.
        /// </summary>
        private static string NameProcess = "WINWORD";
        /// <summary>
        /// обект синхронизации
        /// </summary>
        private Object _locker = new Object();
         
        #region --- Property ---

        /// <summary>
        /// Window handle as an int; set by Load through FindWindow or by ActivateHandle from the
        /// process, and reset to 0 by Release.
        /// </summary>
        private int m_Wnd = 0;
        public int Handle
        {
            get { return m_Wnd; }
        }

        /// <summary>
        /// Word process found by StartWord; Release waits on it and kills it if it does not exit in
        /// time.
        /// </summary>
        private Process m_process = null;
        public System.Diagnostics.Process Process
        {
            get { return m_process; }
        }


        private Microsoft.Office.Interop.Word.Application m_word = null;
        public Microsoft.Office.Interop.Word.Application WordApplication { get { return m_word; } }

        private Microsoft.Office.Interop.Word.Document m_document = null;
        public Microsoft.Office.Interop.Word.Document Document { get { return m_document; } }

        /// <summary>
        /// Full path of the file passed to Load; Reload reopens it and the parameterless Save
        /// writes back to it.
        /// </summary>
        private string m_FileName = null;
        public string FileName { get { return m_FileName; } }

        /// <summary>
        /// Every path given to Load or successfully saved; Release derives Word's lock-file names
        /// from these paths and deletes those files. The list is never cleared, so earlier paths
        /// are checked again on each later Release.
        /// </summary>
        private List<string> _workedFiles = new List<string>();
        /// <summary>
        /// Path of the temporary copy that Word actually works on; deleted by Release or by the
        /// next Load.
        /// </summary>
        private string tmp_FileName;

        #endregion


        #region --- public method ---

        /// <summary>
        /// Closing goes through Release, and a later Load starts a new Word instance, so the object
        /// can still be used after Dispose.
        /// </summary>
        public void Dispose()
        {
            Release();
        }

        /// <summary>
        /// Identifies the new Word process by comparing two snapshots of running WINWORD processes
        /// taken before and after creating the application object.
        /// </summary>
        private void StartWord()
        {
            try
            {
                Process[] processesBefore = System.Diagnostics.Process.GetProcessesByName(NameProcess);
                m_word = new Microsoft.Office.Interop.Word.ApplicationClass();
                // Keep the Word application out of the way;
                // otherwise, it will appear on top of the document.
                m_word.WindowState = Word.WdWindowState.wdWindowStateMinimize;
                // Find the process that hosts our new Word session.
                // and Select all i.e. remove from it processesBefore
                var processesAfter = System.Diagnostics.Process.GetProcessesByName(NameProcess);
                // Join keeps the after-snapshot processes whose Id also appears before; Except
                // removes those same instances, leaving only new processes. If none appeared,
                // m_process stays null.
                m_process = processesAfter.Except(processesAfter.Join(processesBefore, a => a.Id, b => b.Id, (a, b) => a)).FirstOrDefault();
            }
            catch (Exception exc)
            {
                // The error is logged and rethrown, so Load fails and m_word may already be set
                // even if the process was not found.
                ErrMsg.LogUnShownError(exc, "WordWork.WordHelper.StartWord()");
                throw;
            }
        }

        /// <summary>
        /// Uses the Word process found by StartWord, so it needs a prior Load; MainWindowHandle is
        /// zero when the process has no main window.
        /// </summary>
        public void ActivateHandle()
        {
            m_Wnd = m_process.MainWindowHandle.ToInt32();
        }

        /// <summary>
        /// Does nothing until Load has succeeded once; otherwise it repeats the whole Load,
        /// restarting Word on the same source path.
        /// </summary>
        public void Reload()
        {
            if( m_FileName != null )
            {
                Load(m_FileName);
            }
        }

        /// <summary>
        /// Release runs first and always leaves m_word null, so every Load quits any previous Word
        /// instance and starts a new one.
        /// </summary>
        public void Load(string _FullFileName)
        {
            Release();

            var fi = new FileInfo(_FullFileName);
            m_FileName = fi.FullName;
            // Added before the copy and Word start, so even a Load that fails later still has its
            // lock file looked for on Release.
            _workedFiles.Add(m_FileName);


            // Removes a temporary copy left from an earlier Load, for example when Release failed
            // before deleting it; a failed delete is ignored.
            if (File.Exists(tmp_FileName)) 
            {
                try
                {
                    File.Delete(tmp_FileName);
                }
                catch (Exception)
                {
                }
            }

            // Word only ever sees a copy, so the source file is not locked or changed until Save
            // writes to it.
            tmp_FileName = CopyFileToTmp(_FullFileName);

            if (m_word == null)
            {
                StartWord();
            }

            // install to folder
            var fi2 = new FileInfo(tmp_FileName);
            var dir = fi2.DirectoryName;
            // Sets Word's default open folder to the folder of the temporary copy.
            m_word.ChangeFileOpenDirectory(dir);

            // Takes the handle of a top-level window of class Opusapp, which need not belong to
            // the process found by StartWord.
            m_Wnd = Win32Wrapper.FindWindow("Opusapp", null);
                                    
            object fn = tmp_FileName;
            object rdonly = false;
            object missing = 0;
            object @new = false;
            object visible = true;
            
            // Creates a new document from the temporary copy used as the template instead of
            // opening that copy, so the result is an unsaved document until Save names it.
            m_document = m_word.Documents.Add(ref fn, ref rdonly, ref missing, ref visible);

        }


        /// <summary>
        /// Places the copy in TTempStore.s_RootPath, adding the hash of the current time to the
        /// file name; for Act.docx with hash 12345 the copy is Act12345.docx. File.Copy does not
        /// overwrite, so an existing file with that name makes it throw.
        /// </summary>
        private string CopyFileToTmp(string fullFileName)
        {
            var ext = Path.GetExtension(fullFileName);

            var tmp = Path.Combine(TTempStore.s_RootPath, Path.GetFileNameWithoutExtension(fullFileName) + DateTime.Now.GetHashCode() + ext);
            File.Copy(fullFileName, tmp);

            return tmp;
        }




        /// <summary>
        /// Does nothing when no Word instance is held; otherwise every cleanup step below swallows
        /// its own errors, and the fields are reset at the end in all cases.
        /// </summary>
        public void Release()
        {
            lock (_locker)
            {
                if (m_word == null)
                {
                    return;
                }

                // Closing runs on a separate thread so that a Word call that hangs cannot block
                // the caller for more than about one second.
                AutoResetEvent closeEvent = new AutoResetEvent(false);
                ThreadStart closeWordAction = delegate()
                {
                    try
                    {
                        object missing = System.Type.Missing;
                        object nospecify = false;

                        if (m_document != null)
                        {
                            try
                            {
                                // The document is closed without saving changes; a failure here
                                // does not stop the Quit below.
                                m_document.Close(ref nospecify, ref missing, ref missing);
                            }
                            catch
                            {
                            }
                        }

                        m_word.Quit(ref nospecify, ref missing, ref missing);
                    }
                    catch
                    {
                    }

                    closeEvent.Set();
                };

                Thread closeThread = new Thread(closeWordAction);
                closeThread.Start();
                // If Word has not confirmed within 1000 ms the closing thread is aborted and
                // cleanup continues anyway.
                if (!closeEvent.WaitOne(1000))
                    closeThread.Abort();


                try
                {
                    // Вылетает иногда
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_word);

                    // Gives the process 500 ms to exit after the COM object is released, then
                    // kills it and waits one more second so Word lets go of its files before the
                    // temporary copy is deleted. An exception here skips the temporary file
                    // deletion.
                    if (!m_process.WaitForExit(500))
                    {
                        m_process.Kill();
                        Thread.Sleep(1000);
                    }

                    if(File.Exists(tmp_FileName))
                        File.Delete(tmp_FileName);
                }
                catch
                {
                }



                try
                {
                    // удаляем лишние файлы
                    foreach (var fileName in _workedFiles.Distinct())
                    {
                        // Lock files are named after the document: a file name whose base is
                        // longer than six characters loses its first two characters. For
                        // Report2024.docx the lock is ~$port2024.docx; for Act.docx it is
                        // ~$Act.docx.
                        bool isLongName = Path.GetFileNameWithoutExtension(fileName).Length > 6;

                        var nameWithoutFirstDotSymbols = Path.GetFileName(fileName);
                        if (isLongName && !string.IsNullOrEmpty(nameWithoutFirstDotSymbols))
                            nameWithoutFirstDotSymbols = nameWithoutFirstDotSymbols.Substring(2);

                        var f1 = Path.Combine(Path.GetDirectoryName(fileName), "~$" + nameWithoutFirstDotSymbols);

                        if (File.Exists(f1))
                            File.Delete(f1);
                    }
                }
                catch
                {
                }


                // Cleared last, so a failed close still leaves the object ready for the next Load.
                m_document = null;
                m_word = null;
                m_process = null;
                m_Wnd = 0;

            }
        }


        /// <summary>
        /// Lists the names of all bookmarks in the loaded document in the order the Bookmarks
        /// collection enumerates them.
        /// </summary>
        public List<string> ExtracktBookMarks()
        {
            List<string> ls = new List<string>();

            System.Collections.IEnumerator wordBookmarks = m_document.Bookmarks.GetEnumerator();
            while (wordBookmarks.MoveNext())
            {
                Word.Bookmark wordBookmark = (Word.Bookmark)wordBookmarks.Current;
                ls.Add(wordBookmark.Name);
            }
            return ls;
        }



        /// <summary>
        /// Same listing for any document, used on the second Word instance opened by
        /// GoToAndInsetDoc.
        /// </summary>
        public static List<string> ExtracktBookMarks(Word.Document _doc)
        {
            List<string> ls = new List<string>();

            System.Collections.IEnumerator wordBookmarks = _doc.Bookmarks.GetEnumerator();
            while (wordBookmarks.MoveNext())
            {
                Word.Bookmark wordBookmark = (Word.Bookmark)wordBookmarks.Current;
                ls.Add(wordBookmark.Name);
            }
            return ls;
        }


        /// <summary>
        /// Linear, case-sensitive exact match; returns false for an empty list.
        /// </summary>
        public static bool existInList(List<string> _ls, string _bm)
        {
            for (int i = 0, cnt = _ls.Count; i < cnt; i++)
            {
                if (_ls[i] == _bm)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves Word's selection to the named bookmark and selects its range; the many callers
        /// that wrap this in a try block silently skip names Word cannot find.
        /// </summary>
        public void GoTo(string _BookMark)
        {
            object what;
            what = Word.WdGoToItem.wdGoToBookmark;

            object which;
            which = Type.Missing;

            object count;
            count = 0;

            object Name;
            Name = _BookMark;

            // Place the cursor (or "selection") at the bookmark.
            // And select/highlite the range of text associated with the bookmark.
            m_word.Selection.GoTo(ref what, ref which, ref count, ref Name);
        }

        public void TypeText(string _txt)
        {
            m_word.Selection.TypeText(_txt);
        }

        /// <summary>
        /// Saves the active document of this Word instance under the given path, which then becomes
        /// the document's file name in Word.
        /// </summary>
        public void Save(string _filename)
        {
            try
            {
                object missing = Type.Missing;
                object gg = _filename;
                // A failure reaches the caller; the path is recorded for lock-file cleanup only on
                // success.
                m_word.ActiveDocument.SaveAs(ref gg, ref missing, ref missing, ref missing, ref missing,
                ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                ref missing, ref missing, ref missing, ref missing);

                _workedFiles.Add(_filename);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Writes over the original source file given to Load, not over the temporary copy.
        /// </summary>
        public void Save()
        {
            Save(m_FileName);
        }

        /// <summary>
        /// True means only that PrintOut returned without an exception, using Word's defaults for
        /// every option.
        /// </summary>
        public bool Print()
        {
            // пользователь может в процессе печати удалить файл,
            // либо и вовсе закрыть запущенный ворд, после этого
            // получим Exception при этом пытаемся освободить его!
            try
            {
                object missing = Type.Missing;
                m_word.PrintOut(ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, 
                ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, 
                ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the file read-only and hidden in a second Word instance, gives its bookmarks names
        /// that do not clash with this document, copies its whole content through the clipboard and
        /// pastes it at the bookmark here. Any exception is swallowed, so a failed insert leaves no
        /// trace for the caller.
        /// </summary>
        public void GoToAndInsetDoc(string _name, string _FileName)
        {
            try
            {
                GoTo(_name);

                // A separate application keeps the inserted file from appearing in this Word
                // instance; it is quit at the end without saving.
                Word.ApplicationClass wdApp = new Word.ApplicationClass();

                object NilObject = Type.Missing;
                object falseValue = false;
                object trueValue = true;
                object wdFileN = (object)_FileName;
                object AddToRecentFilesValue = falseValue;
                object ReadOnlyValue = trueValue;
                object IsVisibleValue = falseValue;
                object EmptyStr = "";
                object wdFormat = Type.Missing;
                object wdWritePassword = Type.Missing;
                object wdRecentFiles = Type.Missing;
                object wdXmlTransformV = Type.Missing;
                object wdOpenFormat = Word.WdOpenFormat.wdOpenFormatAuto;

                var doc = wdApp.Documents.Open(
                                                    ref wdFileN,
                                                    ref AddToRecentFilesValue,
                                                    ref ReadOnlyValue,
                                                    ref IsVisibleValue,
                                                    ref EmptyStr,
                                                    ref EmptyStr,
                                                    ref falseValue,
                                                    ref EmptyStr,
                                                    ref EmptyStr,
                                                    ref wdOpenFormat,
                                                    ref wdFormat,
                                                    ref wdRecentFiles,
                                                    ref wdWritePassword, // must be object
                                                    ref wdXmlTransformV,
                                                    ref NilObject,
                                                    ref EmptyStr
                                                    );

                // Names in the file being inserted, compared below with the names already present
                // in this document.
                List<string> lsBookmorks = ExtracktBookMarks(doc);
                List<string> lsCurrentBookmorks = ExtracktBookMarks();
                

                int cnt = lsBookmorks.Count;
                for (int i = 0; i < cnt; i++)
                {
                    string bm = lsBookmorks[i];

                    // Appends underscores until the name is unused here; for Date with Date and
                    // Date_ present, the new name is Date__. Names added during this loop are not
                    // put into the list.
                    while (existInList(lsCurrentBookmorks, bm))
                    {
                        bm += "_";

                    }

                    // Only renamed bookmarks get a second bookmark, added at the original's range
                    // in the read-only copy; that copy is never saved, so the change only travels
                    // through the paste.
                    if (bm != lsBookmorks[i])
                    {
                        object what;
                        what = Word.WdGoToItem.wdGoToBookmark;

                        object which;
                        which = Type.Missing;

                        object count;
                        count = 0;

                        object Name;
                        Name = lsBookmorks[i];

                        wdApp.Selection.GoTo(ref what, ref which, ref count, ref Name);
                        wdApp.ActiveDocument.Bookmarks.Add(bm, ref which);
                    }
                }

                // Selects the entire inserted document and puts it on the system clipboard,
                // replacing whatever the clipboard held.
                wdApp.Selection.WholeStory();
                wdApp.Selection.Copy();

                // Paste goes to this document's selection, which the GoTo at the start placed on
                // the target bookmark.
                m_word.Selection.Paste();

                object saveChanges = false;

                wdApp.Quit(ref saveChanges, ref NilObject, ref NilObject);

            }
            catch (Exception)
            {
            }
        }

        public void GoToAndTypeTextF(string _name, string _format, params object[] _args)
        {
            string txt = string.Format(_format, _args);
            GoToAndTypeText(_name, txt);
        }

        /// <summary>
        /// Replaces a bookmark's text and recreates the bookmark over the new text, so it can be
        /// found and filled again later. Exceptions are swallowed.
        /// </summary>
        public void GoToAndTypeText(string _name, string _txt)
        {
            try
            {
                GoTo(_name);

                // The highlight is removed from the old bookmark text before it is replaced.
                m_word.Selection.Range.HighlightColorIndex = Word.WdColorIndex.wdNoHighlight;
                var range = m_word.Selection.Range;

                int currentStart = range.Start;
                // End offset of the new text; a bookmark starting at 100 with the text 12345 gives
                // the range 100 to 105.
                int currentNewEnd = range.Start + _txt.Length;

                m_word.Selection.TypeText(_txt);

                // важно!! по чему-то теряется закладка! Ворд - бяка!
                range.SetRange(currentStart, currentNewEnd);
                object range1 = range;
                // Adding a bookmark with an existing name redefines it, here over the range just
                // typed.
                m_word.Selection.Bookmarks.Add(_name, ref range1);

            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Types over the bookmark's selection like GoToAndTypeText but does not recreate the
        /// bookmark afterwards; errors are swallowed.
        /// </summary>
        public void FillBookMark(string _name, string _val)
        {
            try
            {
                GoTo(_name);
                TypeText(_val);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Trailing underscores mark repeated copies of one bookmark name.
        /// </summary>
        private static char[] splitCharsBookMark = new char[] { '_' };
        /// <summary>
        /// Trailing digits 0 to 5 and underscores are stripped to get a clone base name; digits 6
        /// to 9 stay.
        /// </summary>
        private static char[] splitNumBookMark = new char[] { '0','1','2','3','4','5','_' };

        /// <summary>
        /// Returns the real names of all bookmarks that match the given one after trimming trailing
        /// underscores and lower-casing both sides; Name, name_ and NAME__ all match each other.
        /// </summary>
        public List<string> GetEqualsBookMark(string _bm)
        {
            List<string> ls = ExtracktBookMarks();
            _bm = _bm.TrimEnd(splitCharsBookMark);
            _bm = _bm.ToLower();

            List<string> lsEq = new List<string>();

            for (int i = 0, cnt = ls.Count; i < cnt; i++)
            {
                string curBM = ls[i];
                curBM = curBM.TrimEnd(splitCharsBookMark);
                curBM = curBM.ToLower();
                if (curBM == _bm)
                {
                    lsEq.Add(ls[i]);
                }
            }

            return lsEq;
        }

        /// <summary>
        /// Applies GoToAndTypeText to every bookmark in the group, so each copy gets the same text
        /// and keeps its bookmark.
        /// </summary>
        public void GoToAndReplaceTextInAllBookMark(string _name, string _txt)
        {
            var lsBookMarks = GetEqualsBookMark(_name);
            for (int i = 0, cnt = lsBookMarks.Count; i < cnt; i++)
            {
                string cb = lsBookMarks[i];
                GoToAndTypeText(cb, _txt);
            }
        }


        /// <summary>
        /// Typing a space over the bookmark and then deleting it leaves the bookmark's text
        /// removed.
        /// </summary>
        public void DeleteBookMark(string _name)
        {
            FillBookMark(_name, " ");
            m_word.Selection.TypeBackspace();
        }

        public void AllDelBookMark(string _name)
        {
            var lsBookMarks = GetEqualsBookMark(_name);
            for (int i = 0, cnt = lsBookMarks.Count; i < cnt; i++)
            {
                string cb = lsBookMarks[i];
                DeleteBookMark(cb);
            }
        }

        public string GetTextBookMark(string _name)
        {
            GoTo(_name);
            return m_word.Selection.Text;
        }

        /// <summary>
        /// Row3__ becomes Row3.
        /// </summary>
        public string GetOriginBookMarkName(string _name)
        {
            return _name.TrimEnd(splitCharsBookMark);
        }

        /// <summary>
        /// Row3__ becomes Row; Row7 stays Row7.
        /// </summary>
        public string GetXBookMark(string _name)
        {
            return _name.TrimEnd(splitNumBookMark);
        }

        /// <summary>
        /// Tries base names ending in 0 to 4 and returns the first whose group has no bookmark; for
        /// Row1 with Row0 and Row1 taken it returns Row2. Returns null when all five are in use.
        /// </summary>
        public string GetCloneNameBookMark(string _name)
        {
            string bmName = _name.TrimEnd(splitNumBookMark);
            for (int i = 0, cnt = 5; i < cnt; i++)
            {
                string newName = string.Format("{0}{1}", bmName, i);
                var lsNewName = GetEqualsBookMark(newName);
                if (lsNewName.Count == 0)
                {
                    return newName;
                }
            }
            return null;
        }

        /// <summary>
        /// For each bookmark in the group of the given name, inserts the text " [BASE]" just after
        /// it and bookmarks the inserted text under a new clone name. The first copy gets the clone
        /// name, each later one an extra underscore, so for Row0 they are Row0, Row0_ and so on,
        /// which GetEqualsBookMark later treats as one group.
        /// </summary>
        public void AddBookMarkByExistBookMark(string _name)
        {
            // Despite its name this holds the base name, such as Row for Row3_, and becomes the
            // bracketed label.
            string indexX = GetXBookMark(_name);
            string bookmarkName = GetOriginBookMarkName(_name);
            string bmNewName = GetCloneNameBookMark(_name);
            // Nothing is inserted once five clone names are taken.
            if (bmNewName == null) return;

            List<string> lsEq = GetEqualsBookMark(bookmarkName);
            string bmCheck = bmNewName;

            int cnt = lsEq.Count;
            for (int i = 0; i < cnt; i++)
            {
                string bm = lsEq[i];
                GoTo(bm);
                object unit = Word.WdUnits.wdCharacter;
                object count = 1;
                object ext = Type.Missing;
                m_word.Selection.MoveRight(ref unit, ref count, ref ext);
                string indexInsert = string.Format(" [{0}]", indexX);
                m_word.Selection.TypeText(indexInsert.ToUpper());

                object countL = indexInsert.Length - 1;
                object wdMove = Word.WdMovementType.wdExtend;
                // Extends the selection back over all of the inserted text except the leading
                // space, so the bookmark covers only [ROW].
                m_word.Selection.MoveLeft(ref unit, ref countL, ref wdMove);
                object nm_2 = Type.Missing;
                // With Range omitted the new bookmark covers the current selection.
                m_word.ActiveDocument.Bookmarks.Add(bmCheck, ref nm_2);
                bmCheck = bmCheck + "_";
            }
        }

        /// <summary>
        /// A null file name is ignored; otherwise the picture is embedded at the bookmark's
        /// selection instead of linked to the file.
        /// </summary>
        public void addPictureToBookMark(string _bm, string _fn)
        {
            if (_fn == null) return;

            GoTo(_bm);
            object LinkToFile = false;
            object SaveWithDocument = true;
            object Missing = Type.Missing;
            m_word.Selection.InlineShapes.AddPicture(_fn, ref LinkToFile, ref SaveWithDocument, ref Missing);
        }


        /// <summary>
        /// Заполняет текущее открытое окно указанными в документе данным
        /// если документ не открыт, ничего не делает
        /// </summary>
        /// <param name="propertyName">устанавливаемое свойство</param>
        /// <param name="propertyValue">устанавливаемое значение</param>
        public void SetDocumentProperty(string propertyName, string propertyValue)
        {
            // Without a loaded document the call is a no-op.
            if (m_document == null) return;

            // The properties collection is reached through reflection, by late-bound calls on the
            // returned object.
            object docCustomProperties = m_document.CustomDocumentProperties;
            Type typeDocCustomProps = docCustomProperties.GetType();
            //Obtain the required parameters list for the "Add" method.
            object[] docCustomPropsAddMethodParams = {
            propertyName, false, MsoDocProperties.msoPropertyTypeString, propertyValue};

            //Check if the property already exists.
            try
            {
                // Looks the property up by name and sets its value; any exception in this lookup
                // or assignment falls through to adding a new string property.
                object docProp = typeDocCustomProps.InvokeMember("Item", BindingFlags.GetProperty,
                                        null, docCustomProperties, new object[] { propertyName });

                Type typeDocProp = docProp.GetType();

                typeDocProp.InvokeMember("Value", BindingFlags.SetProperty, null, docProp, new object[] { propertyValue });

            }
            catch
            {
                // Adds the name as a string property not linked to content; an exception from Add
                // reaches the caller.
                typeDocCustomProps.InvokeMember("Add", BindingFlags.InvokeMethod, null, docCustomProperties, docCustomPropsAddMethodParams);
            }

        }

        /// <summary>
        /// возвращает значение свойства, если оно существует
        /// если нет, - exception, если документ не открыт - null
        /// </summary>
        /// <param name="propertyName">имя свойства</param>
        /// <returns></returns>
        public string GetDocumentProperty(string propertyName)
        {
            // Null means either no document or that reading the property failed, including when it
            // does not exist; failures are not thrown.
            if (m_document == null) return null;

            string value = null;

            //Check if the property already exists.
            try
            {
                object docCustomProperties = m_document.CustomDocumentProperties;
                Type typeDocCustomProps = docCustomProperties.GetType();

                object docProp = typeDocCustomProps.InvokeMember("Item", BindingFlags.GetProperty,
                    null, docCustomProperties, new object[] { propertyName });

                Type typeDocProp = docProp.GetType();

                // The value is converted with ToString whatever its property type.
                value = typeDocProp.InvokeMember("Value", BindingFlags.GetProperty, null, docProp, new object[0]).ToString();

            }
            catch
            {
            }

            return value;

        }

        /// <summary>
        /// Удаляет установленное значение
        /// </summary>
        /// <param name="propertyName">имя свойства</param>
        /// <returns>true - если успешно, false- иначе или документ не открыт</returns>
        public bool RemoveDocumentProperty(string propertyName)
        {
            if (m_document == null) return false;
            // Read outside the try, so an exception from getting the collection reaches the caller
            // instead of becoming false.
            object docCustomProperties = m_document.CustomDocumentProperties;
            //Check if the property already exists.
            try
            {
                Type typeDocCustomProps = docCustomProperties.GetType();
                // The property is looked up by name and deleted; any exception from that call is
                // reported as false.
                object docProp = typeDocCustomProps.InvokeMember("Item", BindingFlags.GetProperty,
                    null, docCustomProperties, new object[] { propertyName });
                docProp.GetType().InvokeMember("Delete",
                    BindingFlags.InvokeMethod,
                    null, docProp, new object[0]);
            }
            catch
            {
                return false;
            }

            // Reached only when both the lookup and Delete succeeded.
            return true;
        }

        #endregion
    }
}
