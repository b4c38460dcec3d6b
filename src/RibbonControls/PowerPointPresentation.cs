using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace Nordalix.TemplateManager.Addin.RibbonControls
{
    /// <summary>
    /// Represents powerpoint presentation in LIME Pro.
    /// </summary>
    internal class PowerPointPresentation : OfficeDocument
    {
        /// <summary>
        /// Kept only as the typed interop Presentation. Unlike WordDocument, no late-bound copy is
        /// held.
        /// </summary>
        private Presentation _aDoc;

        /// <summary>
        /// Initializes a new instance of the <see cref="PowerPointPresentation"/> class.
        /// </summary>
        public PowerPointPresentation(Presentation aDoc, CommandBars oCommandBars, string sPathToTemplateFile, ExplorerItem tIcon, OfficeApplication oParent) : base(oCommandBars, sPathToTemplateFile, tIcon, oParent)
        {
            _aDoc = aDoc;
        }

        /// <summary>
        /// Gets the document.
        /// </summary>
        /// <value>The document.</value>
        public Presentation Document
        {
            get
            {
                return _aDoc;
            }
        }

        /// <summary>
        /// Each call replaces _oCommandBar with a new bar tied to this document's FileName.
        /// </summary>
        public override void AddCommandBar(object oCommandBars, string sSource, LimeData lData, OfficeApplication oParent)
        {
            _oCommandBar = new OfficeCommandBar(lData, oCommandBars, sSource, FileName, oParent);
        }
    }
}
