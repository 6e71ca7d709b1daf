/*
 * Holds a widget control, its WidgetInstance record, a first-load flag and a path, and reads the
 * ID, state and URL from that record. Members that read WidgetInstanceControl need it assigned
 * first, or they throw NullReferenceException. ctrlWidgetControl is called to show or hide the
 * widget's settings.
 */
using System.Xml.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Business.Entities;

namespace Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Business.Widget
{
    public class WidgetContainerBase 
    {
        /// <summary>
        /// These public fields back the properties below, so setting either the field or its
        /// property changes the same value.
        /// </summary>
        public IWidget ctrlWidgetControl;
        public WidgetInstance ctrlWidgetInstanceControl;
        public bool bLoadFirstTime;
        public string widgetPath;

        public WidgetInstance WidgetInstanceControl
        {
            get { return ctrlWidgetInstanceControl; }
            set
            {
                ctrlWidgetInstanceControl = value;
            }
        }

        private int GetControlID()
        {
            return WidgetInstanceControl.WidgetInstanceId;
        }


        private void SetState(string state,string userid)
        {
        }

        private string GetState()
        {
            return WidgetInstanceControl.State;
        }

        private void ControlDisplaySettings(bool bShow)
        {
            ctrlWidgetControl.DisplaySettings(bShow);
        }

        public bool FirstTime
        {
            get 
            {
                return bLoadFirstTime;
            }
            set { bLoadFirstTime = value; }
        }
         public string GetControlRelativeUrl()
        {
            // The URL comes from the Widget entity linked to the instance, so both the instance
            // and its Widget must be set.
            return WidgetInstanceControl.Widget.Url;

        }
        public int GetControlID2()
        {
            return WidgetInstanceControl.WidgetInstanceId;


        }
        public string WidgetPath
        {
            get { return widgetPath; }
            set { widgetPath = value; }
        }
    }
}
