/*
 * Keeps per-application state for the add-in: a LimeData instance, an optional database reference,
 * a late-bound host application object and the list of OfficeDocument wrappers opened from
 * templates. Subclasses override the empty virtual hooks (AddCustomProp, PasteCustomProp,
 * GetCaption, OpenTemplate and the button handlers) to talk to a concrete host. This base class
 * keeps the document list and runs the shared click, rename and error-message flow. Error messages
 * are shown from a separate STA thread, so the calling code is not held up by the dialog.
 * OfficeApplications holds the live applications, normally one per concrete type, and disposes
 * them together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;

using System.Data;
using System.Windows.Forms;

using Nordalix.Addin;
using WORD = Microsoft.Office.Interop.Word;
using POWERPOINT = Microsoft.Office.Interop.PowerPoint;
using OFFICE = Microsoft.Office.Core;

namespace Nordalix.TemplateManager.Addin.RibbonControls
{
    /// <summary>
    /// Dispose releases the host and database COM objects, disposes every tracked document and
    /// leaves _lData null, so the RefDatabase setter has nothing to forward to afterwards.
    /// </summary>
    internal class OfficeApplication : IDisposable
    {
        /// <summary>
        /// Created in the constructor; the RefDatabase setter forwards each newly assigned database
        /// to it.
        /// </summary>
        protected LimeData _lData;
        protected LDE.Database _refDatabase;
        protected object _oApplication;

        // documents
        List<OfficeDocument> listOfOfficeDocuments;

        public bool _bIsClosing;

        private string _addinName;
        private string _logLocalizationText;

        public OfficeApplication()
        {
            _lData = new LimeData();
            _refDatabase = null;
            _oApplication = null;

            // The log prefix joins the localized add-in name with the runtime type name, so log
            // lines from a subclass name the concrete type rather than this base class.
            _addinName = Language.Bundle.GetString("MainControl.AddinName");
            _logLocalizationText = _addinName + " - " + GetType().ToString();

            listOfOfficeDocuments = new List<OfficeDocument>();

            LimeLog.AddDebugLog(_logLocalizationText, "Initialised OfficeApplication.");
        }

        public virtual void Dispose()
        {
            // The host application wrapper and the database are released before the documents are
            // disposed.
            ObjectRelease.ReleaseComObject(ref _oApplication);
            ObjectRelease.ReleaseComObject(_refDatabase);
            _refDatabase = null;
            _lData = null;

            // dispose all documents
            listOfOfficeDocuments.RemoveAll(oDoc =>
            {
                // The predicate returns true for every element, so this single pass disposes each
                // document and also empties the list.
                oDoc.Dispose();
                oDoc = null;
                return true;
            });

            LimeLog.AddDebugLog(_logLocalizationText, "Terminating OfficeApplication.");

            // A full collection followed by waiting for finalizers lets unreferenced COM runtime
            // wrappers be finalized and drop their references to the Office process; the second
            // collection then reclaims what those finalizers freed.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect(0);
        }

        public LDE.Database RefDatabase
        {
            get { return _refDatabase; }
            set
            {
                // The value is forwarded to LimeData unchanged, so after each assignment both hold
                // the same database.
                _refDatabase = value;
                _lData.SetDatabase(_refDatabase);
            }
        }

        public LimeData LimeData
        {
            get { return _lData; }
        }

        public object Application
        {
            get { return _oApplication; }
            set
            {
                // A subclass may keep its host object elsewhere; OutlookApplication sets this slot
                // to null.
                _oApplication = value;
            }
        }

        public void AddDocument(OfficeDocument oDoc)
        {
            // removes already closed documents, and old instances of the current document.
            int nDocsRemoved = listOfOfficeDocuments.RemoveAll(item =>
            {
                // An entry is dropped and disposed when it reports that it is closing, or when it
                // has the same ID as the incoming document. Example: the list holds ID 5 (open)
                // and ID 7 (closing); adding a new ID 5 removes both, logs "Removed 2 old
                // documents" and leaves only the new wrapper, so each ID appears at most once.
                bool bRemove = !item.IsOpen() || item.ID == oDoc.ID;
                if (bRemove)
                    item.Dispose();
                return bRemove;
            });

            if (nDocsRemoved > 0)
                LimeLog.AddDebugLog(_logLocalizationText, String.Format("Removed {0} old documents", nDocsRemoved));

            // The new wrapper is appended only after pruning, so it can never match its own ID
            // check.
            listOfOfficeDocuments.Add(oDoc);
            LimeLog.AddDebugLog(_logLocalizationText, "Added document " + oDoc.ID.ToString() + ": " + oDoc.FileName);
        }

        public void RemoveDocument(OfficeDocument oDoc)
        {
            // Null is ignored; otherwise the wrapper is removed by reference and then disposed,
            // even when it was not in the list.
            if (oDoc != null)
            {
                LimeLog.AddDebugLog(_logLocalizationText, "Removed document " + oDoc.ID.ToString() + ": " + oDoc.FileName);
                listOfOfficeDocuments.Remove(oDoc);
                oDoc.Dispose();
                oDoc = null;
            }
        }

        public virtual void popupItem_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // The tag holds semicolon-separated parts, and only the first part is used as the
            // field code. If that part matches the localized date caption, it becomes
            // "vbscript:Date()". That code is stored as a custom property with the value
            // "<vbscript:Date()>" and then pasted. Both calls do nothing in this class unless a
            // subclass overrides them.
            string sFieldCode = Ctrl.Tag.Split(';')[0];

            sFieldCode = CheckIfCustomProperty(sFieldCode);

            AddCustomProp(sFieldCode, "<" + sFieldCode + ">");
            PasteCustomProp(sFieldCode);
        }

        /// <summary>
        /// Maps a localized menu caption to the script expression it stands for. The comparison is
        /// exact and case-sensitive, and a caption with no match is returned unchanged, so ordinary
        /// field names pass straight through.
        /// </summary>
        public string CheckIfCustomProperty(string sFieldCode)
        {
            if (sFieldCode == Language.Bundle.GetString("OfficeCommandBar.ActiveUser_Name"))
                sFieldCode = "vbscript:ActiveUser.Record.Description";
            else if (sFieldCode == Language.Bundle.GetString("OfficeCommandBar.ActiveUser_Description"))
                sFieldCode = "vbscript:ActiveUser.Record.Description";
            else if (sFieldCode == Language.Bundle.GetString("OfficeCommandBar.ActiveUser_E-mail"))
                sFieldCode = "vbscript:ActiveUser.Record.Value(\"email\")";
            else if (sFieldCode == Language.Bundle.GetString("OfficeCommandBar.ActiveUser_Office_Address"))
                sFieldCode = "vbscript:ActiveUser.Record.Value(\"officeaddress\")";
            else if (sFieldCode == Language.Bundle.GetString("OfficeCommandBar.ActiveUser_Title"))
                sFieldCode = "vbscript:ActiveUser.Record.Value(\"title\")";
            else if (sFieldCode == Language.Bundle.GetString("OfficeCommandBar.ActiveUser_DirectNumber"))
                sFieldCode = "vbscript:ActiveUser.Record.Value(\"phone\")";
            else if (sFieldCode == Language.Bundle.GetString("OfficeCommandBar.ActiveUser_CellphoneNumber"))
                sFieldCode = "vbscript:ActiveUser.Record.Value(\"cellphone\")";
            else if (sFieldCode == Language.Bundle.GetString("OfficeCommandBar.Date_Now"))
                sFieldCode = "vbscript:Date()";

            return sFieldCode;
        }

        protected virtual void AddCustomProp(string sName, string sControlCode)
        {
        }

        protected virtual void PasteCustomProp(string sName)
        {
        }

        /// <summary>
        /// The base returns null. The caption is used to find the owner window for dialogs and is
        /// also carried as the message caption.
        /// </summary>
        public virtual string GetCaption()
        {
            return null;
        }

        protected void ShowThreadedMsg(object oThreadMsg)
        {
            // Takes object so it fits the thread-start signature; an argument that is not a
            // ThreadMsg is ignored.
            if (oThreadMsg is ThreadMsg)
            {
                ThreadMsg threadMsg = oThreadMsg as ThreadMsg;

                // A message without a caption is neither logged nor shown.
                if (threadMsg.sCaption != null)
                {
                    string message = threadMsg.sErrMessage;
                    LimeLog.AddErrorLog(_logLocalizationText, message);

                    FindWin32Window win = new FindWin32Window(threadMsg.sCaption);

                    Oops.LogAndBox(
                        message,
                        threadMsg.sErrMessage,
                        threadMsg.Exception);
                }
            }
        }

        /// <summary>
        /// Packs the text, caption and optional exception into a ThreadMsg and shows them on a new
        /// STA thread, so the caller returns immediately.
        /// </summary>
        protected virtual void InitiateTreadedMessage(string sMessage, string sCaption, Exception exception = null)
        {
            ThreadMsg threadMsg = new ThreadMsg();
            threadMsg.sErrMessage = sMessage;
            threadMsg.sCaption = sCaption;
            threadMsg.Exception = exception;

            Thread t = InitThread(new func(ShowThreadedMsg));
            t.Start(threadMsg);
        }

        /// <summary>
        /// Single-threaded apartment because Windows Forms dialogs require STA. The thread is not
        /// marked background, so it keeps the process alive until ShowThreadedMsg returns.
        /// </summary>
        private Thread InitThread(func func)
        {
            Thread thread = new Thread(func.Invoke);
            thread.SetApartmentState(ApartmentState.STA);
            LimeLog.AddDebugLog(_logLocalizationText, "Initialized thread for " + func.ToString() + ".");
            return thread;
        }

        /// <summary>
        /// Updates the stored template properties for the item first, and renames only when newName
        /// is non-null. Example: newName "Offer" with extension "docx" gives "Offer.docx". The
        /// explorer label is then updated through its dispatcher, so the UI element is changed on
        /// its own thread. Any failure is logged and reported through a threaded message that uses
        /// the host caption.
        /// </summary>
        public virtual void FindAndSaveDocument(ExplorerItem item, string newName)
        {
            try
            {
                TemplateProperties.SetTemplateFile(item._sFileName, item._sFileExtension, item._nID, item._sCategory);

                if (newName != null)
                {
                    LimeLog.AddDebugLog(_logLocalizationText, "Trying to save document name: " + newName);
                    string fileName = newName + "." + item._sFileExtension;
                    TemplateProperties.ChangeName(item, fileName);
                    item.LabelFileName.Dispatcher.Invoke(new ExplorerItem.SetFileNameDelagate(item.SetFileName), newName, item._sFileExtension);
                }
            }
            catch (Exception ex)
            {
                // newName can be null here, and string concatenation then logs it as an empty
                // name.
                LimeLog.AddDebugLog(_logLocalizationText, "Failed saving document name: " + newName + ". " + ex.ToString());
                InitiateTreadedMessage(ex.Message, GetCaption(), ex);
            }
        }

        public virtual void OpenTemplate(string sPathToTemporaryFile, ExplorerItem tIcon, bool isOpen = false)
        {
        }

        public virtual void previewButton_Click(OFFICE.CommandBarButton Ctrl, ref bool CancelDefault)
        {

        }

        public virtual void SaveInLimeButton_Click(OFFICE.CommandBarButton Ctrl, ref bool CancelDefault)
        {

        }

        public virtual void SetIsEmptyFile(bool bIsEmpty)
        {
        }

        /// <summary>
        /// Compares against the file-name part of each document's temporary path, for example
        /// "abc.docx" from "C:\temp\abc.docx". Find returns the first match, or null when there is
        /// none.
        /// </summary>
        protected OfficeDocument FindOfficeDocumentByTempFileName(string tempFileName)
        {
            return listOfOfficeDocuments.Find(doc => doc.TemporaryFileName == tempFileName);
        }

        /// <summary>
        /// Matches the display name built from file name and extension, not the temporary file
        /// name.
        /// </summary>
        protected OfficeDocument FindOfficeDocument(string sFileName)
        {
            return listOfOfficeDocuments.Find(doc => doc.FileName == sFileName);
        }

        public OfficeDocument FindOfficeDocument(int nID)
        {
            return listOfOfficeDocuments.Find(doc => doc.ID == nID);
        }

        /// <summary>
        /// Only WordDocument entries can match. The Word document's Name is read through a
        /// late-bound, logged reflection call and compared with the wrapper's Name.
        /// </summary>
        protected OfficeDocument FindOfficeDocument(WORD.Document wDoc)
        {
            return listOfOfficeDocuments.Find(doc =>
            {
                if (doc is WordDocument)
                {
                    WordDocument wordDoc = doc as WordDocument;
                    string sRhsName = (string)InvokeExtension.InvokeMember_AuditLog(wDoc.GetType(), "Name", System.Reflection.BindingFlags.GetProperty, null, wDoc, null);
                    return wordDoc.Name == sRhsName;
                }

                return false;
            });
        }

        protected OfficeDocument FindOfficeDocument(POWERPOINT.Presentation pDoc)
        {
            // Matches by presentation name; entries that are not PowerPoint presentations are
            // skipped by the type test before the cast.
            return listOfOfficeDocuments.Find(doc => doc is PowerPointPresentation && (doc as PowerPointPresentation).Document.Name == pDoc.Name);
        }

        /// <summary>
        /// The name is compared with each document's display name ("name.ext"), and either outcome
        /// is logged.
        /// </summary>
        public bool IsOpen(string sFileName)
        {
            if (FindOfficeDocument(sFileName) != null)
            {
                LimeLog.AddDebugLog(_logLocalizationText, "Document is open: " + sFileName);
                return true;
            }

            LimeLog.AddDebugLog(_logLocalizationText, "Document is not open: " + sFileName);
            return false;
        }

        public bool IsNewFile(string sFileName)
        {
            // The test is a case-sensitive substring check, so the placeholder prefix may appear
            // anywhere in the name.
            return sFileName.Contains("New_untitled_template_");
        }

        /// <summary>
        /// Opens a save-as dialog owned by the window whose caption GetCaption returns, prefilled
        /// with the current name and extension. On OK the chosen name goes through
        /// FindAndSaveDocument; a cancelled dialog changes nothing.
        /// </summary>
        public void SaveAs(ExplorerItem explorerItem)
        {
            string fileExtension = explorerItem._sFileExtension;
            string fileName = explorerItem._sFileName;

            SaveAsDlg saveAsDlg = new SaveAsDlg();
            saveAsDlg.SetFileExtension(fileExtension);
            saveAsDlg.SetOldFileName(fileName);

            FindWin32Window win = new FindWin32Window(GetCaption());

            if (saveAsDlg.ShowDialog(win) == DialogResult.OK)
            {
                string newName = saveAsDlg.GetNewFileName();
                FindAndSaveDocument(explorerItem, newName);
                LimeLog.AddDebugLog(_logLocalizationText, "Save as: " + explorerItem._sFileName + " saved as " + newName);
            }
        }

        /// <summary>
        /// Payload carried to the message thread; sCaption both decides whether the message is
        /// shown and identifies the owner window.
        /// </summary>
        protected class ThreadMsg
        {
            public string sErrMessage { get; set; }
            public string sCaption { get; set; }
            public string sFileName { get; set; }
            public Exception Exception { get; set; }
        }

        /// <summary>
        /// Has the same shape as ParameterizedThreadStart, so its Invoke method can start a thread
        /// with one object argument.
        /// </summary>
        private delegate void func(Object o);
    }

    internal class OfficeApplications : IDisposable
    {
        /// <summary>
        /// Live applications. Add keeps one per concrete type, while AddMulti appends without that
        /// check.
        /// </summary>
        List<OfficeApplication> listOfOfficeApplications;

        private string _addinName;
        private string _logLocalizationText;

        public OfficeApplications()
        {
            listOfOfficeApplications = new List<OfficeApplication>();

            _addinName = Language.Bundle.GetString("MainControl.AddinName");
            _logLocalizationText = _addinName + " - " + GetType().ToString();
        }

        ~OfficeApplications()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The explicit path and the finalizer path both dispose every held application. Only the
        /// explicit path suppresses finalization, so the GC does not run this cleanup a second
        /// time.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (listOfOfficeApplications != null)
            {
                // Every element is disposed and removed, which leaves the list empty, so a later
                // call disposes nothing.
                listOfOfficeApplications.RemoveAll(oApp =>
                {
                    oApp.Dispose();
                    oApp = null;
                    return true;
                });
            }

            if (disposing)
            {
                // Dispose managed resources here...
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// An existing instance of the same concrete type is removed and disposed before the new
        /// one is appended.
        /// </summary>
        public void Add(OfficeApplication oApp)
        {
            // Identity is the full type name string, so a subclass counts as a different type from
            // its base. Adding a second OutlookApplication disposes and replaces the first one.
            OfficeApplication oAppSingleton = GetOfficeApplicationByType(oApp.GetType().ToString());

            if (oAppSingleton != null)
            {
                listOfOfficeApplications.Remove(oAppSingleton);
                oAppSingleton.Dispose();
            }
            listOfOfficeApplications.Add(oApp);
            LimeLog.AddDebugLog(_logLocalizationText, "Added: " + oApp.GetType().ToString());
        }

        /// <summary>
        /// Nothing is replaced here, so several instances of one type can coexist;
        /// GetOfficeApplicationByType then returns the first one added.
        /// </summary>
        public void AddMulti(OfficeApplication oApp)
        {
            listOfOfficeApplications.Add(oApp);
        }

        private bool TypeExists(Type oAppType)
        {
            return GetOfficeApplicationByType(oAppType.ToString()) != null;
        }

        /// <summary>
        /// sType must be the full name that Type.ToString produces, for example
        /// "Nordalix.TemplateManager.Addin.RibbonControls.OutlookApplication"; null is returned
        /// when nothing matches.
        /// </summary>
        public OfficeApplication GetOfficeApplicationByType(string sType)
        {
            return listOfOfficeApplications.Find(oApp => oApp.GetType().ToString() == sType);
        }

        public bool IsOpen(string sFileName)
        {
            bool bIsOpen = false;
            // ForEach asks every application instead of stopping at the first hit, so each
            // application logs its own open or not-open line.
            listOfOfficeApplications.ForEach(eachOfficeApplication =>
            {
                if (eachOfficeApplication.IsOpen(sFileName))
                {
                    bIsOpen = true;
                }
            });
            return bIsOpen;
        }
    }
}
