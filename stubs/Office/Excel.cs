// Stand-in for Microsoft Excel's interop types (Microsoft.Office.Interop.Excel): only what the
// add-in names early bound. Office itself cannot run here.
namespace Microsoft.Office.Interop.Excel
{
    public delegate void WorkbookEvents_BeforeSaveEventHandler(bool SaveAsUI, ref bool Cancel);

    public delegate void WorkbookEvents_BeforeCloseEventHandler(ref bool Cancel);

    public interface Workbook
    {
        event WorkbookEvents_BeforeSaveEventHandler BeforeSave;

        event WorkbookEvents_BeforeCloseEventHandler BeforeClose;
    }
}
