/*
 * Outlook implementation of OfficeApplication that reaches Outlook only through late binding. A
 * lazy property attaches to a running Outlook or creates one, retrying creation with up to about
 * five seconds of pauses, and every Outlook call goes through it. Templates open as new mail
 * items, either blank or built from the temporary template file. Each item is wrapped in an
 * OutlookMailItem and registered with AddDocument. Field codes chosen from the menu are inserted
 * by putting "<code>" on the clipboard and sending Ctrl+V from a separate STA thread.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using System.Windows.Forms;

using Nordalix.Addin;
using WORD = Microsoft.Office.Interop.Word;
using POWERPOINT = Microsoft.Office.Interop.PowerPoint;
using OFFICE = Microsoft.Office.Core;
using System.Threading;
using System.Linq.Expressions;
using System.Reflection;

namespace Nordalix.TemplateManager.Addin.RibbonControls
{
    internal class OutlookApplication : OfficeApplication
    {
        /// <summary>
        /// Set after the first successful attach, so a later null instance is logged as a lost
        /// connection before reconnecting.
        /// </summary>
        private bool outlookApplicationHasBeenCreated;
        private const int SLEEPING_TIME = 200;
        private const int MAX_NUMBER_OF_CREATION_RETRIALS = 25;

        private LDE.Database ldeDatabase;

        private object outlookApplication_Late;
        /// <summary>
        /// Whenever the cached instance is null, the database is reassigned through RefDatabase,
        /// and a running OUTLOOK process is tried first with GetActiveObject. A new instance is
        /// created only when no such process exists or attaching to it fails.
        /// </summary>
        private object OutlookApplication_Late
        {
            get
            {
                if (outlookApplication_Late == null)
                {
                    if (outlookApplicationHasBeenCreated)
                        Oops.Log("Lost Outlook. Retrying.", null);

                    bool shouldCreateNewOutlookApplicationInstance_IfNoActiveFound = true;

                    RefDatabase = ldeDatabase;

                    if (Process.GetProcessesByName("OUTLOOK").Length > 0)
                    {
                        try
                        {
                            outlookApplication_Late = Marshal.GetActiveObject("Outlook.Application");
                            shouldCreateNewOutlookApplicationInstance_IfNoActiveFound = false;
                        }
                        catch (Exception) // Get active object failed. We have to create the Outlook Application object on our own.
                        {
                            shouldCreateNewOutlookApplicationInstance_IfNoActiveFound = true;
                        }
                    }
                    if (shouldCreateNewOutlookApplicationInstance_IfNoActiveFound)
                    {
                        Type outlookAppType = Type.GetTypeFromProgID("Outlook.Application");

                        int numberOfCreationRetrials = 0;
                        LimeInterop.SetWaitCursor();
                        // Makes at most 25 attempts, pausing 200 ms after each failure, and logs
                        // only the first failure. The post-increment leaves the counter equal to
                        // the number of attempts on success. For example, two failures and then a
                        // success leave 3, which triggers the summary log; success on the first
                        // try leaves 1 and adds no log entry.
                        while (outlookApplication_Late == null && numberOfCreationRetrials++ < MAX_NUMBER_OF_CREATION_RETRIALS)
                        {
                            try
                            {
                                outlookApplication_Late = Activator.CreateInstance(outlookAppType);
                            }
                            catch (Exception ex1)
                            {
                                if (numberOfCreationRetrials == 1)
                                    Oops.Log("Failed to create instance of Outlook Application object. Will try again.", ex1);
                                try
                                {
                                    System.Threading.Thread.Sleep(SLEEPING_TIME);
                                }
                                catch (Exception ex2)
                                {
                                    Oops.Log("Thread sleep error retrial creation of Outlook application object.", ex2);
                                }
                            }
                        }
                        LimeInterop.SetDefaultCursor();
                        if (numberOfCreationRetrials > 1)
                        {
                            string messageEnd = outlookApplication_Late == null ? "Failed creating " : "Successfully created ";
                            messageEnd += " Outlook Application object after trying " + numberOfCreationRetrials.ToString()
                                + " times, in intervals of " + (SLEEPING_TIME).ToString() + " ms.";
                            Oops.Log(messageEnd, null);
                        }
                    }
                    // If nothing was obtained, the user is told; the property returns null, and
                    // the next access tries again.
                    if (outlookApplication_Late == null)
                        Oops.LogAndBox("Could not reach Outlook. Please make sure that Outlook has not crashed. Please consider restarting Lime CRM.", null);
                    else
                        outlookApplicationHasBeenCreated = true;
                }
                return outlookApplication_Late;
            }
        }

        public OutlookApplication(LDE.Database ldeDatabase)
            : base()
        {
            this.ldeDatabase = ldeDatabase;
            // Reading the property forces Outlook to be attached or created during construction.
            object none = OutlookApplication_Late;
            // The base Application slot stays null; the Outlook object lives only in this class's
            // field.
            Application = null;
            _bIsEmpty = false;
        }

        public override void Dispose()
        {
            // Released before base disposal, which then handles the base slot and the tracked
            // documents.
            ObjectRelease.ReleaseComObject(outlookApplication_Late);
            base.Dispose();
        }

        /// <summary>
        /// Unlike the base handler, no custom property is added; the code is only pasted. The paste
        /// runs on a new STA thread because the clipboard needs a single-threaded apartment.
        /// Exceptions on that thread are not caught here, since PasteCustomProp handles its own.
        /// </summary>
        public override void popupItem_Click(OFFICE.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                string sFieldCode = Ctrl.Tag.Split(';')[0];

                sFieldCode = CheckIfCustomProperty(sFieldCode);

                Thread myThread = new Thread(PasteMSGCustomProp);
                myThread.SetApartmentState(ApartmentState.STA);
                myThread.Start(sFieldCode);
            }
            catch (Exception ex)
            {
                InitiateTreadedMessage(ex.Message, GetCaption(), ex);
            }
        }

        protected void PasteMSGCustomProp(object sName)
        {
            PasteCustomProp((string)sName);
        }

        protected override void PasteCustomProp(string sName)
        {
            // Initial wait between setting the clipboard and sending the paste keystroke.
            int sleepTimeMillis = 100;

            try
            {
                System.Windows.Forms.Clipboard.SetText("<" + sName + ">");
                System.Threading.Thread.Sleep(sleepTimeMillis);
                // SendWait sends Ctrl+V to the active window, so the field code lands wherever the
                // focus is.
                System.Windows.Forms.SendKeys.SendWait("^v");
            }
            catch (Exception ex1)
            {
                
                LimeInterop.SetWaitCursor();
                bool keepRetrying = true;
                // Each retry adds SLEEPING_TIME to the wait, giving sleeps of 300, 500, 700, 900
                // and 1100 ms. Reaching 1100 ends the loop, so there are at most five retries.
                // Errors inside a retry are swallowed.
                while (keepRetrying && sleepTimeMillis < 1000)
                {
                    try
                    {
                        System.Windows.Forms.Clipboard.SetText("<" + sName + ">");
                        System.Threading.Thread.Sleep(sleepTimeMillis += SLEEPING_TIME);
                        System.Windows.Forms.SendKeys.SendWait("^v");
                        keepRetrying = false;
                    }
                    catch { }
                }
                LimeInterop.SetDefaultCursor();
                // After all retries fail, the final wait is logged, the original error is shown
                // and the clipboard is cleared so the field code is not left on it.
                if (keepRetrying)
                {
                    Oops.Log("Failed pasting Field Code after waiting " + sleepTimeMillis.ToString() + " millis after cut.", null);
                    InitiateTreadedMessage(ex1.Message, GetCaption(), ex1);
                    System.Windows.Forms.Clipboard.Clear();
                }
                else
                    Oops.Log("Successfully pasted Field Code after waiting " + sleepTimeMillis.ToString() + " millis after cut.", null);
            }
        }

        public override string GetCaption()
        {
            // ActiveInspector is the window of the Outlook item currently open; its caption
            // identifies the owner window for dialogs.
            object oActiveInspector = OutlookApplication_Late.GetType().InvokeMember("ActiveInspector", BindingFlags.InvokeMethod, null, outlookApplication_Late, null);
            return (string)oActiveInspector.GetType().InvokeMember("Caption", BindingFlags.GetProperty, null, oActiveInspector, null);
        }

        /// <summary>
        /// Set through SetIsEmptyFile before OpenTemplate; true opens a blank item instead of
        /// reading the template file.
        /// </summary>
        private bool _bIsEmpty;
        public override void OpenTemplate(string sPathToTemporaryFile, ExplorerItem tIcon, bool isOpen)
        {
            string localName = tIcon._sFileName + "." + tIcon._sFileExtension;
            string tableName = tIcon._sMadeFor;

            object oNewMailitem = null;

            // If a document with the item's ID is already tracked and open, it is displayed again
            // instead of creating another mail item.
            OutlookMailItem oDoc;
            // If the open is called as a response of the document being open, then return it
            if ((oDoc = (FindOfficeDocument(tIcon._nID) as OutlookMailItem)) != null && oDoc.IsOpen())
            {
                oDoc.Display(null);
                return;
            }

            try
            {
                if (_bIsEmpty)
                {
                    oNewMailitem = InvokeExtension.InvokeMember_AuditLog(OutlookApplication_Late.GetType(), "CreateItem", BindingFlags.InvokeMethod, null, OutlookApplication_Late, new object[] { 0 });
                }
                else
                {
                    // CreateItemFromTemplate receives Type.Missing for its optional folder
                    // argument and builds the new item from the temporary file.
                    oNewMailitem = InvokeExtension.InvokeMember_AuditLog(OutlookApplication_Late.GetType(), "CreateItemFromTemplate", BindingFlags.InvokeMethod, null, OutlookApplication_Late, new object[] { sPathToTemporaryFile, Type.Missing });
                }
            }
            catch (Exception ex)
            {
                // A failure leaves oNewMailitem null, so no document is registered below.
                Oops.LogAndBox("Could not reach Outlook. Please make sure that Outlook has not crashed. Please consider restarting Lime CRM.", ex);
            }
            
            if (oNewMailitem != null)
            {
                // The inspector's CommandBars give the new OutlookMailItem a place for its
                // field-code bar; AddDocument then replaces any earlier entry with the same ID.
                object oInspector = InvokeExtension.InvokeMember_AuditLog(oNewMailitem.GetType(), "GetInspector", BindingFlags.GetProperty, null, oNewMailitem, null);
                object oInspectorCommandBars = InvokeExtension.InvokeMember_AuditLog(oInspector.GetType(), "CommandBars", BindingFlags.GetProperty, null, oInspector, null);

                OutlookMailItem outlookDoc = new OutlookMailItem(oNewMailitem, oInspectorCommandBars, sPathToTemporaryFile, tIcon, this);
                AddDocument(outlookDoc);
            }
        }

        public override void SetIsEmptyFile(bool bIsEmpty)
        {
            _bIsEmpty = bIsEmpty;
        }
    }
}
