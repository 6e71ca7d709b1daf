/*
 * Holds one widget's descriptive settings as plain get/set properties, each backed by its own
 * private field with no checks or side effects.
 */
using System;

namespace Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Business.Entities
{
    public class Widget
    {
        private Int32 _WidgetId;
        private String _Name;
        private String _Url;
        private String _Description;
        private DateTime _CreatedDate;
        private DateTime _LastUpdate;
        private Int32 _VersionNo;
        private Boolean _IsDefault;
        /// <summary>
        /// WidgetInstance(Widget) copies this value into the new instance's State, so it serves as
        /// the starting state for every instance built from this widget.
        /// </summary>
        private String _DefaultState;
        private String _Icon;
        private Int32 _OrderNo;

        /// <summary>
        /// Sets nothing, so strings start null, numbers zero, IsDefault false and both dates
        /// DateTime.MinValue until a caller assigns them.
        /// </summary>
        public Widget()
        { 
        }

        public Int32 WidgetId
        {
            set { _WidgetId = value; }
            get { return _WidgetId; }
        }

        public String Name
        {
            set { _Name = value; }
            get { return _Name; }
        }

        public String Url
        {
            set { _Url = value; }
            get { return _Url; }
        }

        public String Description
        {
            set { _Description = value; }
            get { return _Description; }
        }

        public DateTime CreatedDate
        {
            set { _CreatedDate = value; }
            get { return _CreatedDate; }
        }

        public DateTime LastUpdate
        {
            set { _LastUpdate = value; }
            get { return _LastUpdate; }
        }

        /// <summary>
        /// Copied into WidgetInstance.VersionNo when an instance is built from this widget,
        /// together with WidgetId and Name.
        /// </summary>
        public Int32 VersionNo
        {
            set { _VersionNo = value; }
            get { return _VersionNo; }
        }

        public Boolean IsDefault
        {
            set { _IsDefault = value; }
            get { return _IsDefault; }
        }

        public String DefaultState
        {
            set { _DefaultState = value; }
            get { return _DefaultState; }
        }

        public String Icon 
        {
            set { _Icon = value; }
            get { return _Icon; }
        }

        public Int32 OrderNo
        {
            set { _OrderNo = value; }
            get { return _OrderNo;  }
        }
    }
}
