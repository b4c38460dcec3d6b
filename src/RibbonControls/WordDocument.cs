/*
 * Wraps one Word document opened by WordApplication, holding it both as a typed Document and as a
 * late-bound object. Name is read through reflection, and Dispose releases both COM references
 * before the base cleanup.
 */
using System.Reflection;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Nordalix.Addin;

namespace Nordalix.TemplateManager.Addin.RibbonControls
{
	/// <summary>
	/// Represents a Word document in LIME Pro.
	/// </summary>
	internal class WordDocument : OfficeDocument
	{
		private Document _aDoc;
        private object objDoc_Late;
        private string _addinName;
        private string _logLocalizationText;

        /// <summary>
        /// Initializes a new instance of the <see cref="WordDocument"/> class.
		/// </summary>    
        public WordDocument(object oDoc, object oCommandBars, string sPathToTemplateFile, ExplorerItem tIcon, OfficeApplication oParent) : base(oCommandBars, sPathToTemplateFile, tIcon, oParent)
        {
            _addinName = Language.Bundle.GetString("MainControl.AddinName");
            _logLocalizationText = _addinName + " - " + GetType().ToString();

            objDoc_Late = oDoc;
            // The "as" cast yields null when the object is not the interop Document type; Document
            // then returns null while the late-bound reference still works.
            _aDoc = oDoc as Document;
            LimeLog.AddDebugLog(_logLocalizationText, "Initialized: " + _sPathToTemplateFile);
		}
        
        /// <summary>
        /// Disposal.
        /// </summary>
        public override void Dispose()
        {
            // Both references are released and cleared before base.Dispose runs, so Document
            // returns null afterwards; the termination log line comes last.
            ObjectRelease.ReleaseComObject(_aDoc);
            _aDoc = null;

            ObjectRelease.ReleaseComObject(objDoc_Late);
            objDoc_Late = null;

            base.Dispose();
            LimeLog.AddDebugLog(_logLocalizationText, "Terminated: " + _sPathToTemplateFile);
        }
		
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                // Read from Word through reflection on each access rather than cached.
                return (string)objDoc_Late.GetType().InvokeMember_AuditLog("Name", BindingFlags.GetProperty, null, objDoc_Late, null);
            }
        }
        
        /// <summary>
        /// Gets the document.
        /// </summary>
        /// <value>The document.</value>
        public Document Document
        {
            get
            {
                return _aDoc;
            }
		}
	}
}
