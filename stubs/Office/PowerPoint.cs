// Stand-in for Microsoft PowerPoint's interop types (Microsoft.Office.Interop.PowerPoint): only
// what the add-in names early bound. Office itself cannot run here.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpSaveAsFileType
    {
        ppSaveAsDefault = 11
    }

    public delegate void EApplication_PresentationBeforeSaveEventHandler(Presentation Pres, ref bool Cancel);

    public delegate void EApplication_PresentationCloseEventHandler(Presentation Pres);

    public interface Application
    {
        Presentations Presentations { get; }

        CommandBars CommandBars { get; }

        string Caption { get; }

        void Activate();

        event EApplication_PresentationBeforeSaveEventHandler PresentationBeforeSave;

        event EApplication_PresentationCloseEventHandler PresentationClose;
    }

    public interface Presentations
    {
        /// <summary>
        /// Every argument is required here, while the Office interop declares ReadOnly, Untitled
        /// and WithWindow optional.
        /// </summary>
        Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow);
    }

    public interface Presentation
    {
        string Name { get; }

        Application Application { get; }

        void SaveAs(string FileName, PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts);
    }
}
