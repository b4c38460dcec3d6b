/*
 * Drives one Word instance for templates opened from the add-in. The constructor starts Word and
 * hooks its save and close events, OpenTemplate opens a temporary copy and registers it as a
 * WordDocument, and the event handlers write saves back through FindAndSaveDocument. Calls on the
 * application go through reflection on the late-bound object, while the events use the typed
 * interop reference. The inherited _bIsClosing flag links the handlers: DocumentBeforeClose sets
 * it, and DocumentBeforeSave then untracks and closes the document after saving it.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Nordalix.Addin;

namespace Nordalix.TemplateManager.Addin.RibbonControls
{
    /// <summary>
    /// Represents Word as an application inside LIME Pro.
    /// </summary>
    internal class WordApplication : OfficeApplication
    {
        /// <summary>
        /// Typed interop view of the same COM object as _objAppLate, needed to subscribe to the
        /// DocumentBeforeSave and DocumentBeforeClose events.
        /// </summary>
        private Microsoft.Office.Interop.Word.Application _application;

        /// <summary>
        /// Late-bound Word application object; property reads and method calls on the application
        /// go through reflection on it.
        /// </summary>
        private object _objAppLate;

        /// <summary>
        /// Log source prefix: the add-in's localized name, then " - ", then this type's full name.
        /// </summary>
        private readonly string _logLocalizationText;

        /// <summary>
        /// Missing.Value, passed for optional COM parameters so Word uses their defaults.
        /// </summary>
        private readonly object _missing;

        /// <summary>
        /// Starts a new Word instance, shows it and hooks its save and close events.
        /// </summary>
        public WordApplication(LDE.Database ldeDatabase)
        {
            RefDatabase = ldeDatabase;
            _missing = Missing.Value;
            _logLocalizationText = Language.Bundle.GetString("MainControl.AddinName") + " - " + GetType().ToString();

            // Late binding by ProgID, so no fixed Word version is needed at build time.
            Type oWord = Type.GetTypeFromProgID("Word.Application");
            _objAppLate = Activator.CreateInstance(oWord);
            _application = _objAppLate as Microsoft.Office.Interop.Word.Application;

            // A Word instance started through automation stays hidden until Visible is set to
            // true.
            _objAppLate.GetType().InvokeMember_AuditLog("Visible", BindingFlags.SetProperty, null, _objAppLate, new object[] { true });

            _application.DocumentBeforeSave += _application_DocumentBeforeSave;
            _application.DocumentBeforeClose += _application_DocumentBeforeClose;

            LimeLog.AddDebugLog(_logLocalizationText, "Started Word.");
        }

        /// <summary>
        /// Dispose object.
        /// </summary>
        public override void Dispose()
        {
            // Base cleanup runs first, then both references to the Word application are released
            // and cleared so no released reference is kept.
            base.Dispose();
            ObjectRelease.ReleaseComObject(_application);
            _application = null;

            ObjectRelease.ReleaseComObject(_objAppLate);
            _objAppLate = null;
        }

        private void _application_DocumentBeforeSave(Document Doc, ref bool SaveAsUI, ref bool Cancel)
        {
            // SaveAsUI is true when Word is about to show its Save As dialog; leaving Cancel false
            // lets that save go ahead without interception.
            if (SaveAsUI)
            {
                Cancel = false;
            }
            else
            {
                // Only documents registered in OpenTemplate are intercepted; for any other
                // document Cancel is left unchanged and Word saves it normally.
                WordDocument aDoc = (WordDocument)FindOfficeDocument(Doc);

                if (aDoc != null)
                {
                    // Word's own save is cancelled and replaced by a SaveAs to the path the
                    // tracked document recorded.
                    Cancel = true;
                    LimeLog.AddDebugLog(_logLocalizationText, "Saving: " + aDoc.LocalPath);

                    // Positional arguments are FileName, FileFormat left at its default through
                    // _missing, and LockComments false.
                    Doc.GetType().InvokeMember_AuditLog("SaveAs", BindingFlags.InvokeMethod, null, Doc, new object[] { aDoc.LocalPath, _missing, false });
                    // Marking the document saved keeps Word from treating it as modified after its
                    // own save was cancelled.
                    Doc.GetType().InvokeMember_AuditLog("Saved", BindingFlags.SetProperty, null, Doc, new object[] { true });
                    FindAndSaveDocument(aDoc.explorerItem, null); // Save object back to LIME PRO 3.

                    // During a close the save is the last step: the document is untracked and then
                    // closed without saving, so Word does not save it again.
                    if (_bIsClosing)
                    {
                        RemoveDocument(aDoc);
                        Doc.GetType().InvokeMember_AuditLog("Close", BindingFlags.InvokeMethod, null, Doc, new object[] { WdSaveOptions.wdDoNotSaveChanges });
                    }
                }
            }

        }

        private void _application_DocumentBeforeClose(Document Doc, ref bool Cancel)
        {
            // Once set, DocumentBeforeSave treats a later save of a tracked document as part of
            // closing and closes it afterwards.
            _bIsClosing = true; // If not manual this is already set to true.
            // Errors from setting the attached template's Saved flag are swallowed so the close
            // goes on.
            try
            {
                ((dynamic)Doc).AttachedTemplate.Saved = true; // To avoid savedialog.
            }
            catch (Exception)
            {
            }

            // A saved document is untracked at once; an unsaved one stays registered, leaving its
            // write-back and removal to DocumentBeforeSave if Word saves it.
            if ((bool)Doc.GetType().InvokeMember_AuditLog("Saved", BindingFlags.GetProperty, null, Doc, null))
            {
                WordDocument aDoc = (WordDocument)FindOfficeDocument(Doc);

                if (aDoc != null)
                {
                    RemoveDocument(aDoc);
                }
            }
        }

        public override void OpenTemplate(string sPathToTemporaryFile, ExplorerItem fileItem, bool isOpen = false)
        {
            // A reported version below 11 together with a file that looks like a .docx package
            // stops the open with an info box, before anything is tracked.
            if (TemplateProperties.GetOfficeVersion("Word.Application") < 11 && isDocX(sPathToTemporaryFile))
            {
                Oops.InfoBox(Language.Bundle.GetString("WordApplication.CannotOpenDOCX"));
                return;
            }

            string sName = fileItem._sFileName + "." + fileItem._sFileExtension;
            string sMadeFor = fileItem._sMadeFor;

            // Documents are tracked by the explorer item's id, so opening the same template again
            // brings Word forward instead of opening a second copy.
            WordDocument document = (WordDocument)this.FindOfficeDocument(fileItem._nID);

            if (document != null && document.IsOpen())
            {
                // Visible is set again before Activate so Word is shown as well as focused.
                _objAppLate.GetType().InvokeMember_AuditLog("Visible", BindingFlags.SetProperty, null, _objAppLate, new object[] { true });
                _objAppLate.GetType().InvokeMember_AuditLog("Activate", BindingFlags.InvokeMethod, null, _objAppLate, null);
            }
            else
            {
                try
                {
                    // Opens document.
                    object objDocuments = _objAppLate.GetType().InvokeMember_AuditLog("Documents", BindingFlags.GetProperty, null, _objAppLate, null);
                    object objDoc = null;

                    // Try open in Word 2010 stile and then as a mere object.
                    try
                    {
                        // Positional arguments are FileName, ConfirmConversions left at its
                        // default, and ReadOnly false so edits can be saved.
                        objDoc = objDocuments.GetType().InvokeMember_AuditLog("Open", BindingFlags.InvokeMethod, null, objDocuments, new object[] { sPathToTemporaryFile, _missing, false });
                    }
                    catch (Exception)
                    {
                        // If Open throws, Documents.Item is tried with the same path, which
                        // returns a document Word already has open under that name.
                        try
                        {
                            objDoc = objDocuments.GetType().InvokeMember_AuditLog("Item", BindingFlags.InvokeMethod, null, objDocuments, new object[] { sPathToTemporaryFile });
                        }
                        catch (Exception)
                        {
                            // To General exception throw below.
                        }

                        if (objDoc == null)
                        {
                            // Rethrows the exception from Open, not the one from Item, so the
                            // outer handler reports the original failure.
                            throw;
                        }
                    }

                    // Sends document to Word document class.
                    object objCommandBars = objDoc.GetType().InvokeMember_AuditLog("CommandBars", BindingFlags.GetProperty, null, objDoc, null); //Gets Menu.

                    // Document and Commandbar object to new Word Document object.
                    WordDocument aDoc = new WordDocument(objDoc, objCommandBars, sPathToTemporaryFile, fileItem, this);

                    //Add the documnet to the list
                    AddDocument(aDoc);
                    LimeLog.AddDebugLog(_logLocalizationText, "Added command bar addin menu: " + sName);
                }
                catch (Exception ex)
                {
                    // GetCaption returns null when Word has no active window or cannot be reached;
                    // the error is then reported through Oops instead of a message tied to Word's
                    // caption.
                    if (GetCaption() != null)
                    {
                        InitiateTreadedMessage(Language.Bundle.GetString("WordApplication.OpenTemplate"), GetCaption(), ex);
                        LimeLog.AddErrorLog(_logLocalizationText, "Failed invoking Open: " + sName, ex);
                    }
                    else
                    {
                        Oops.LogAndBox("TemplateProperties.Exception", ex);
                    }
                }
            }
        }
        private static bool isDocX(string sPathToTemporaryFile)
        {
            // Reads the whole file as text, though only its first two characters are checked.
            string fileContent = System.IO.File.ReadAllText(sPathToTemporaryFile);
            // ZIP packages, which .docx files are, begin with "PK"; a file holding exactly "PK"
            // (length 2) still returns false.
            if (fileContent.Length > 2 && fileContent.StartsWith("PK"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the caption.
        /// </summary>
        /// <returns>The caption.</returns>
        public override string GetCaption()
        {
            try
            {
                object objActiveWindow = _objAppLate.GetType().InvokeMember_AuditLog("ActiveWindow", BindingFlags.GetProperty, null, _objAppLate, null);//Get Caption
                string sDocumentName = (string)objActiveWindow.GetType().InvokeMember_AuditLog("Caption", BindingFlags.GetProperty, null, objActiveWindow, null);//Get Caption
                string sWordName = (string)_objAppLate.GetType().InvokeMember_AuditLog("Caption", BindingFlags.GetProperty, null, _objAppLate, null);//Get Caption
                // For a window captioned "Offer.docx" in an application captioned "Word" this
                // returns "Offer.docx - Word"; any failure along the way yields null.
                return sDocumentName + " - " + sWordName;
            }
            catch (Exception)
            {
                //Don´t do anything because it is better to return Null instead of some kind of exception.
            }

            return null; //If document is closed the ActiveWindow is null open.
        }

        protected override void AddCustomProp(string sName, string sControlCode)
        {
            // Works on the active document rather than a tracked one; failures reading
            // ActiveDocument or its properties are not caught and reach the caller.
            object objActiveDocument = _objAppLate.GetType().InvokeMember_AuditLog("ActiveDocument", BindingFlags.GetProperty, null, _objAppLate, null);
            object objProperties = objActiveDocument.GetType().InvokeMember_AuditLog("CustomDocumentProperties", BindingFlags.GetProperty, null, objActiveDocument, null);
            Type propertiesType = objProperties.GetType();

            // Arguments for CustomDocumentProperties.Add: the name, LinkToContent false, the
            // string type, and sControlCode as the value.
            object[] args = { sName, false, MsoDocProperties.msoPropertyTypeString, sControlCode };

            try
            {
                // Any failure from Add is swallowed, so the property is simply not created.
                propertiesType.InvokeMember_AuditLog("Add", BindingFlags.InvokeMethod, null, objProperties, args);
            }
            catch (Exception)
            {
                // Something went wrong when adding the custom control => unusable
            }
        }

        protected override void PasteCustomProp(string sName)
        {
            object fieldType = WdFieldType.wdFieldEmpty;
            // For sName "Customer" the field code is "DOCPROPERTY Customer ", which displays that
            // document property where the selection is.
            object fieldCode = "DOCPROPERTY " + sName + " ";
            object preserveFormatting = true;

            object objSelection = _objAppLate.GetType().InvokeMember_AuditLog("Selection", BindingFlags.GetProperty, null, _objAppLate, null);
            object objFields = objSelection.GetType().InvokeMember_AuditLog("Fields", BindingFlags.GetProperty, null, objSelection, null);
            object objRange = objSelection.GetType().InvokeMember_AuditLog("Range", BindingFlags.GetProperty, null, objSelection, null);

            // Fields.Add takes Range, Type, Text and PreserveFormatting; with the empty field type
            // Word builds the field from the code text.
            objFields.GetType().InvokeMember_AuditLog("Add",
                                                      BindingFlags.InvokeMethod,
                                                      null,
                                                      objFields,
                                                      new object[] { objRange, fieldType, fieldCode, preserveFormatting });
        }
    }
}
