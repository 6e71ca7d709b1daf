/*
 * Host-side contract for a widget: the shared window actions plus saving and restoring its
 * settings string.
 */
namespace Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Business.Widget
{
    public interface IWidgetContainer : IWidgetActions 
    {
        void Save(string currentSetting);
        string Restore();
        int ControlID { get; }
        string WidgetPath { get; }
        bool FirstTime { get; }
    }
}
