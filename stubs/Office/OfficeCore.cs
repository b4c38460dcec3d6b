// Stand-in for Office's shared interop types (Microsoft.Office.Core, office.dll): only what the
// add-in names early bound. Office itself cannot run here.
namespace Microsoft.Office.Core
{
    public enum MsoControlType
    {
        msoControlButton = 1,
        msoControlPopup = 10
    }

    public enum MsoDocProperties
    {
        msoPropertyTypeString = 4
    }

    public enum MsoAutomationSecurity
    {
        msoAutomationSecurityForceDisable = 3
    }

    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoTriStateMixed = -2
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public interface CommandBarButton
    {
        string Tag { get; }

        event _CommandBarButtonEvents_ClickEventHandler Click;
    }

    public interface CommandBars
    {
    }
}
