/*
 * Base wrapper for one document opened from a template. It stores the template path, the explorer
 * item and the parent application, and it exposes the item's ID and names that OfficeApplication's
 * lookups use. The constructor starts a background STA thread that builds the document's
 * OfficeCommandBar a moment later, so opening a document does not wait for the command bar.
 * Dispose aborts that thread and disposes the command bar.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Nordalix.Addin;

using POWERPOINT = Microsoft.Office.Interop.PowerPoint;
using WORD = Microsoft.Office.Interop.Word;
using OFFICE = Microsoft.Office.Core;

namespace Nordalix.TemplateManager.Addin.RibbonControls
{
    internal class OfficeDocument : IDisposable
    {
        // document variables
        protected string _sPathToTemplateFile;
        /// <summary>
        /// The explorer item supplies the ID, file name, extension and table for this document.
        /// </summary>
        protected ExplorerItem _tIcon;

        protected OfficeCommandBar _oCommandBar;

        protected OfficeApplication _oParent;

        /// <summary>
        /// IsOpen returns the negation of this flag; OfficeApplication.AddDocument prunes entries
        /// whose flag is set.
        /// </summary>
        protected bool _bIsClosing;
        protected Thread _commandBarHelper;

        private string _addinName;
        private string _logLocalizationText;

        public OfficeDocument(object oCommandBars, string sPathToTemplateFile, ExplorerItem tIcon, OfficeApplication oParent)
        {
            _addinName = Language.Bundle.GetString("MainControl.AddinName");
            _logLocalizationText = _addinName + " - " + GetType().ToString();

            _sPathToTemplateFile = sPathToTemplateFile;
            _tIcon = tIcon;
            _oParent = oParent;

            string sMadeFor = tIcon._sMadeFor;

            // 2013-05-29: always have a value in madefor.
            if (String.IsNullOrEmpty(sMadeFor))
            {
                // When the item names no table, the first table from GetDocTables is used, so the
                // command bar always receives a source.
                sMadeFor = TemplateProperties.GetDocTables()[0].Name;
            }

            // Background, so this thread does not keep the process alive; STA because the command
            // bar's COM objects are created on it.
            _commandBarHelper = new Thread(AddCommandBarDele);
            _commandBarHelper.IsBackground = true;
            _commandBarHelper.SetApartmentState(ApartmentState.STA);

            // Everything the helper needs is packed into one object, because a parameterized
            // thread start accepts a single argument.
            CommandBarMsg commandBarMsg = new CommandBarMsg();
            commandBarMsg.oCommandBars = oCommandBars;
            commandBarMsg.sSource = sMadeFor;
            commandBarMsg.lData = oParent.LimeData;
            commandBarMsg.oApp = oParent;

            _commandBarHelper.Start(commandBarMsg);

            LimeLog.AddDebugLog(_logLocalizationText, "Initialized: " + _tIcon.Name);
        }

        protected class CommandBarMsg
        {
            public object oCommandBars { get; set; }
            public string sSource { get; set; }
            public LimeData lData { get; set; }
            public OfficeApplication oApp { get; set; }
        }

        public virtual void Dispose()
        {
            if (_commandBarHelper != null)
            {
                // Aborting ends the helper, which otherwise stays blocked after building the bar;
                // the command bar is then disposed on the calling thread.
                _commandBarHelper.Abort();
            }
            _commandBarHelper = null;

            if (_oCommandBar != null)
            {
                _oCommandBar.Dispose();
                _oCommandBar = null;
            }

            LimeLog.AddDebugLog(_logLocalizationText, "Terminated.");
        }

        public virtual bool IsOpen()
        {
            return !_bIsClosing;
        }

        public string Source { get { return _tIcon._sMadeFor; } }

        /// <summary>
        /// For example, "Offer" with "docx" gives "Offer.docx"; OfficeApplication matches open
        /// documents by this name.
        /// </summary>
        public string FileName { get { return _tIcon._sFileName + "." + _tIcon._sFileExtension; } }

        /// <summary>
        /// File-name part of the local path, for example "abc.docx" from "C:\temp\abc.docx".
        /// </summary>
        public string TemporaryFileName { get { return Path.GetFileName(_sPathToTemplateFile); } }

        public string LocalPath { get { return _sPathToTemplateFile; } }

        public int ID { get { return _tIcon._nID; } }

        public ExplorerItem explorerItem { get { return _tIcon; } }

        public OfficeApplication ParentApplication { get { return _oParent; } }

        private void AddCommandBarDele(object oThreadMsg)
        {
            try
            {
                CommandBarMsg commandBarMsg = oThreadMsg as CommandBarMsg;

                if (oThreadMsg != null)
                {
                    Thread.Sleep(50);

                    AddCommandBar(commandBarMsg.oCommandBars, commandBarMsg.sSource, commandBarMsg.lData, commandBarMsg.oApp);

                    // Joining the current thread blocks it indefinitely, so the thread that
                    // created the command bar stays alive until Dispose aborts it. The handler
                    // below swallows that abort.
                    Thread.CurrentThread.Join();
                }
            }
            catch (ThreadAbortException)
            {
                // nop
            }
            catch (Exception ex)
            {
                // Any other failure is only logged, and the document then has no command bar.
                Nordalix.Logger.Extensions.LoggerExtensions.LogException(Nordalix.Addin.LimeInterop.Logger, ex, "Failed to add command bars from background thread.");
                // Do nothing special
            }
        }

        /// <summary>
        /// Add a command bar with a specific name.
        /// </summary>
        /// <param name="oCommandBars"></param>
        /// <param name="sSource"></param>
        /// <param name="lData"></param>
        /// <param name="oParent"></param>
        public virtual void AddCommandBar(object oCommandBars, string sSource, LimeData lData, OfficeApplication oParent)
        {
            // Runs on the helper thread and passes this document's FileName to the new bar.
            _oCommandBar = new OfficeCommandBar(lData, oCommandBars, sSource, FileName, oParent);
        }
    }
}
