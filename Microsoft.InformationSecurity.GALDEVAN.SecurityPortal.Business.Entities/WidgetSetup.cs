/*
 * Describes widgets placed for a user: WidgetSetup holds a list of WidgetInstance objects, each
 * with a grid column and row, an expanded flag, a caption and a state string. An instance can be
 * seeded from a Widget, which copies its id, name, default state and version once at construction.
 * Those copies do not follow later changes to the Widget or to the Widget property.
 */
using System;
using System.Collections.Generic;


namespace Microsoft.InformationSecurity.GALDEVAN.SecurityPortal.Business.Entities
{
    public class WidgetSetup
    {
        private List<WidgetInstance> _WidgetInstances;

        /// <summary>
        /// The list starts empty rather than null so callers can add to it at once; the setter can
        /// still replace it, even with null.
        /// </summary>
        public WidgetSetup()
        { 
            _WidgetInstances = new List<WidgetInstance>();
        }

        public List<WidgetInstance> WidgetInstances
        {
            set { _WidgetInstances = value; }
            get { return _WidgetInstances; }
        }
    }

    public class WidgetInstance
    {
        private Widget _Widget;
        private Int32 nCol;
        private Int32 nRow;
        private Int32 nRealInstanceID;
        private Int32 nWidgetID;
        private Int32 nUserId;
        private Boolean bIsExpanded;
        private String strCaption;
        private String xmlStorage;
        private Int32 nVersion;

        /// <summary>
        /// A null w throws NullReferenceException at the first member read. Row, column, user,
        /// instance id and the expanded flag stay at zero or false.
        /// </summary>
        public WidgetInstance(Widget w)
        {
            _Widget = w;
            nWidgetID = w.WidgetId;
            strCaption = w.Name;
            xmlStorage = w.DefaultState;
            nVersion = w.VersionNo;
        }

        /// <summary>
        /// Gives the Widget property a non-null default, but WidgetId stays 0 and Caption and State
        /// stay null.
        /// </summary>
        public WidgetInstance()
        {
            _Widget = new Widget();
        }

        public Int32 TableColPos
        {
            set { nCol = value; }
            get { return nCol; }
        }

        public Int32 TableRowPos
        {
            get { return nRow; }
            set { nRow = value; }
        }

        public Int32 WidgetInstanceId
        {
            get { return nRealInstanceID; }
            set { nRealInstanceID = value; }
        }

        public Int32 WidgetId
        {
            get { return nWidgetID; }
            set { nWidgetID = value; }
        }

        public Int32 UserId
        {
            get { return nUserId; }
            set { nUserId = value; }
        }

        public Boolean IsExpanded
        {
            get { return bIsExpanded; }
            set { bIsExpanded = value; }
        }

        /// <summary>
        /// Integer view of IsExpanded, for example true gives 1 and false gives 0.
        /// </summary>
        public int Expanded
        {
            get
            {
                if (bIsExpanded)
                    return 1;
                else
                    return 0;
            }

        }

        /// <summary>
        /// Only exactly 1 expands; any other value, such as 2 or -1, collapses, so reading Expanded
        /// afterwards returns 0.
        /// </summary>
        public void SetExpanded(int Expanded)
        {
            if (Expanded == 1)
                bIsExpanded = true;
            else
                bIsExpanded = false;
        }

        public String Caption
        {
            get { return strCaption; }
            set { strCaption = value; }
        }

        public String State
        {
            get { return xmlStorage; }
            set { xmlStorage = value; }
        }

        public Int32 VersionNo
        {
            set { nVersion = value; }
            get { return nVersion; }
        }

        /// <summary>
        /// Assigning a different Widget does not update WidgetId, Caption, State or VersionNo.
        /// </summary>
        public Widget Widget
        {
            set { _Widget = value; }
            get { return _Widget; }
        }
    }
}
