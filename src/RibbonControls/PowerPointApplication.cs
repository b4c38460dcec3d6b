using System;
using System.IO;
using System.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System.Windows.Forms;
using Nordalix.Addin;
using Nordalix.Logger.Extensions;

namespace Nordalix.TemplateManager.Addin.RibbonControls
{
    /// <summary>
    /// Represents PowerPoint as an application in Lime Pro.
    /// </summary>
    internal class PowerPointApplication : OfficeApplication
    {
        private Microsoft.Office.Interop.PowerPoint.Application _application;

        /// <summary>
        /// True while OpenTemplate opens and re-saves a presentation, so BeforeSave ignores saves
        /// the add-in makes itself.
        /// </summary>
        private bool _disableSaveHook;

        private FileSystemWatcher _watcher;

        /// <summary>
        /// Count of BeforeSave events still waiting for a file change. The watcher raises events
        /// only while this is above zero. Example: two saves before any change event give 2, the
        /// first change lowers it to 1, and watching continues.
        /// </summary>
        private int _watcherUsers;

        /// <summary>
        /// Starts (or attaches to the running) PowerPoint, hooks its save and close events and
        /// prepares the watcher on the temporary folder, which stays idle until a save arms it.
        /// </summary>
        public PowerPointApplication(LDE.Database ldeDatabase)
        {
            RefDatabase = ldeDatabase;

            // Created before the events are hooked, because the BeforeSave handler locks on it.
            _watcher = new FileSystemWatcher(TemplateProperties.GetTempDirectoryPath());
            _watcher.Changed += _OnPowerPointFileChanged;
            _watcher.EnableRaisingEvents = false;

            // Created by ProgID, so no fixed PowerPoint version is needed at build time.
            Type oPowerPoint = Type.GetTypeFromProgID("PowerPoint.Application");
            _application = Activator.CreateInstance(oPowerPoint) as Microsoft.Office.Interop.PowerPoint.Application;

            _application.PresentationBeforeSave += _application_PresentationBeforeSave;
            _application.PresentationClose += _application_PresentationClose;
        }

        private void _application_PresentationClose(Presentation Pres)
        {
        }

        private void _application_PresentationBeforeSave(Presentation Pres, ref bool Cancel)
        {
            if (_disableSaveHook)
            {
                return;
            }

            try
            {
                LimeInterop.Logger.Log("PowerPoint: BeforeSave event");

                // Returns null for presentations the add-in did not open.
                var document = (PowerPointPresentation)FindOfficeDocument(Pres);

                // If document is not opened by Lime we abort.
                if (document == null)
                {
                    return;
                }

                // There is a bug in how PowerPoint handles the SaveAs event
                // We detect that we are performing a save and launch a FileSystemWatcher
                // to check if the file was saved after this handler exits.
                // If the document is saved we abort this handler, which essentially
                // means that the document is saved by PowerPoint and left unchanged.
                // PresentationSave can probably be used when the bug is fixed.
                var file = Pres.Name;

                // If LiveLink is closing we cannot save changes thus we close the document.
                if (_bIsClosing)
                {
                    // When closing, the document is dropped from tracking and the watcher is not
                    // armed, since no change event could find the document.
                    RemoveDocument(document);
                    return;
                }

                // The counter and EnableRaisingEvents change together under this lock, because
                // change events arrive on a different thread.
                lock (_watcher)
                {
                    _watcherUsers++;
                    _watcher.EnableRaisingEvents = true;
                }
            }
            catch (Exception e)
            {
                LimeInterop.Logger.LogException(e, "PowerPoint BeforeSave error - ignored");
            }
        }

        private void _OnPowerPointFileChanged(object sender, FileSystemEventArgs args)
        {
            // A change to a file that no tracked presentation owns returns early and leaves the
            // counter untouched.
            PowerPointPresentation document = FindOfficeDocumentByTempFileName(args.Name) as PowerPointPresentation;
            if (document == null)
            {
                return;
            }

            lock (_watcher)
            {
                _watcherUsers--;
                // Raising stops once the last pending save has been seen.
                if (_watcherUsers == 0)
                {
                    _watcher.EnableRaisingEvents = false;
                }
            }

            //Save object back to LIME PRO 3.
            FindAndSaveDocument(document.explorerItem, null);
        }

        public override void popupItem_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // Only the text before the first ';' of the tag is the field name. A tag without ';'
            // is used whole.
            string sName = Ctrl.Tag.Split(';')[0];
            sName = CheckIfCustomProperty(sName);
            // The clipboard needs an STA thread, so pasting runs on its own STA thread and the
            // click handler returns at once.
            Thread th = new Thread(PasteMSGCustomProp);
            th.SetApartmentState(ApartmentState.STA);
            th.Start(sName);
        }

        /// <summary>
        /// Used in thread.
        /// </summary>
        /// <param name="sName">Object, custom property</param>
        protected void PasteMSGCustomProp(object sName)
        {
            PasteCustomProp((string)sName);
        }

        /// <summary>
        /// Pastes a custom property at the cursor position.
        /// </summary>
        /// <param name="sName">Custom property which will be insterted.</param>
        protected override void PasteCustomProp(string sName)
        {
            try
            {
                // The placeholder is pasted as "<name>", for example "<Company>". This replaces
                // whatever the user had on the clipboard, and Ctrl+V goes to the active window.
                Clipboard.SetText("<" + sName + ">");
                Thread.Sleep(100); // In case the computer needs a little time.
                SendKeys.SendWait("^v");
            }
            catch (Exception ex)
            {
                LimeInterop.Logger.LogException(ex, "PasteCustomProp error, showing to user.");
                InitiateTreadedMessage(ex.Message, GetCaption(), ex);
            }
        }

        /// <summary>
        /// Gets the caption.
        /// </summary>
        /// <returns>The caption.</returns>
        public override string GetCaption()
        {
            return this._application.Caption;
        }

        public override void OpenTemplate(string sPathToTemporaryFile, ExplorerItem tIcon, bool isOpen = false)
        {
            string sName = tIcon._sFileName + "." + tIcon._sFileExtension;
            string sMadeFor = tIcon._sMadeFor;

            PowerPointPresentation presentation = (PowerPointPresentation)FindOfficeDocument(tIcon._nID);

            if (presentation != null && presentation.IsOpen())
            {
                try
                {
                    presentation.Document.Application.Activate();
                }
                catch (Exception e)
                {
                    LimeInterop.Logger.LogException(e, "Could not activate PowerPoint with existing template document, ignoring.");
                }
            }
            else
            {
                try
                {
                    Presentation pres = null;
                    // Reset in finally, so a failed Open or SaveAs cannot leave the save hook
                    // disabled.
                    _disableSaveHook = true;
                    try
                    {
                        // Setup a PresentationSave protection from the event which occurs on save
                        // without it we seem to get an infinite recursive loop, which PowerPoint 2013 has a limit
                        // to and then simply crashes even though .Net and LIME seems to be working.
                        pres = _application.Presentations.Open(sPathToTemporaryFile, MsoTriState.msoFalse, MsoTriState.msoTrue, MsoTriState.msoTrue);

                        // There seems to be a bug where PPT fails to properly recognize the
                        // Ppt32.dll which ensures the right conversion filter is used so
                        // make sure we tell it specifically and everything will work.
                        pres.SaveAs(sPathToTemporaryFile, PpSaveAsFileType.ppSaveAsDefault, MsoTriState.msoTriStateMixed);
                    }
                    finally
                    {
                        _disableSaveHook = false;
                    }

                    AddDocument(new PowerPointPresentation(pres, _application.CommandBars, sPathToTemporaryFile, tIcon, this));
                }
                catch (Exception ex)
                {
                    string sLog = "Error in PowerPoint";
                    Nordalix.Addin.LimeLog.AddErrorLog(Language.Bundle.GetString("MainControl.AddinName"), sLog, ex);
                    InitiateTreadedMessage(sLog, GetCaption(), ex);
                }
            }
        }

        public override void Dispose()
        {
            // Only the watcher is disposed here.
            _watcher?.Dispose();
        }
    }
}
