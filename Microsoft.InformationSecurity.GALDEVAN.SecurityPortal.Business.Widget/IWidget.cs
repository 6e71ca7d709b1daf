using System.Web.UI;

namespace Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Business.Widget
{
    /// <summary>
    /// When a widget control is added to the database this interface has to be implemented
    /// by the widget.
    /// </summary>
    public interface IWidget : IWidgetActions
    {
        /// <summary>
        /// Called with the container, which gives the panel access to its ID, path, first-load flag
        /// and saved state.
        /// </summary>
        void OnControlInitilize(IWidgetContainer widgetContainer);
    }
    public interface IWidgetActions
    {
        void UpdateSettings();
        void DisplaySettings(bool bShow);
        void Minimize();
        void Maximize();
        void MaximizeToFullScreen();
        void Close();
    }
}
