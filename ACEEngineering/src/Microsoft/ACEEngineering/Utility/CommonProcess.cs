/*
 * Static helpers for the web pages; the private constructor keeps the class from being
 * instantiated. One group turns ListBox and DropDownList items into delimited strings: comma lists
 * of values, a quoted AND list, or a 1/0 selection mask. Another group registers alert and confirm
 * startup scripts, building the message text through ToJavaScriptLiteral. APMErrorHandling ties
 * these together: it maps "APMError" codes to user messages and shows them through
 * CreateMessageAlert, and sends every other exception to LogManager without showing anything.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using Microsoft.AceEngineering.SPM.SPMDataLayer;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using System.Web.SessionState;
using Microsoft.ACEEngineering.SPM.ErrorHandling;
using Microsoft.Security.Application;

namespace Microsoft.ACEEngineering.Utility
{
    public sealed class CommonProcess
    {
        #region Constructor

        private CommonProcess()
        {
            //
            // Constructo prevents a public instance of this class.
            //
        }

        #endregion Constructor
        #region Routines

        /// <summary>
        /// Gives the Comma Seperated Values from the Dropdown Items from the given start index
        /// </summary>
        /// <param name="ddlList">Collection of Dropdown List(Items) Values</param>
        /// <param name="startIndex">starting index of the list(dp) item to start fetching the list(dp) values from.</param>
        public static string GetCommaSeparatedValues(ListItemCollection ddlList, int startIndex)
        {
            try
            {
                StringBuilder indexList = new StringBuilder();
                int totalItems = ddlList.Count;
                // Reads from startIndex to the last item. Each value is followed by a comma, the
                // last one included, so values "3" and "7" give "3,7,". A startIndex at or past
                // the count gives an empty string.
                for (int i = startIndex; i <= totalItems - 1; i++)
                {
                    indexList.Append(ddlList[i].Value);
                    indexList.Append(",");
                }
                return indexList.ToString();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gives the Comma Seperated Value of Selected Items only
        /// </summary>
        /// <param name="lstCntrl">Control whose collection has to be looped</param>
        public static string GetCommaSeparatedValuesofSelectedItems(ListBox lstCntrl)
        {
            try
            {
                StringBuilder indexList = new StringBuilder();
                int totalItems = lstCntrl.Items.Count;
                for (int i = 0; i <= totalItems - 1; i++)
                {
                    // Only selected items are written, in list order, and each keeps a trailing
                    // comma; no selection gives an empty string.
                    if (lstCntrl.Items[i].Selected)
                    {
                        indexList.Append(lstCntrl.Items[i].Value);
                        indexList.Append(",");
                    }
                }
                return indexList.ToString();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the quoted values of the Selected Items separated by AND
        /// </summary>
        public static string GetANDSeparatedValuesofSelectedItems(ListBox lstCntrl)
        {
            try
            {
                StringBuilder indexList = new StringBuilder();
                int totalItems = lstCntrl.Items.Count;
                // The opening quote goes in before the loop. Each selected value is then followed
                // by the seven characters `" AND "`, which close its quote and open the next one.
                indexList.Append("\"");
                for (int i = 0; i <= totalItems - 1; i++)
                {
                    if (lstCntrl.Items[i].Selected)
                    {
                        indexList.Append(lstCntrl.Items[i].Value);
                        indexList.Append("\" AND \"");
                    }
                }
                int sbLength = indexList.Length;
                // When at least one item was selected, the last six characters are removed, so the
                // closing quote is kept: selections a and b build `"a" AND "b" AND "`, which ends
                // as `"a" AND "b"`.
                if (!(sbLength == 1))
                {
                    sbLength = sbLength - 6;
                    indexList.Remove(sbLength, 6);
                }
                else
                {
                    // Length 1 means nothing was selected and only the opening quote was written;
                    // removing it returns an empty string.
                    indexList.Remove(0, 1);
                }
                return indexList.ToString();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gives a string of 1s and 0s marking which Items are selected
        /// </summary>
        /// <param name="lstCntrl">Control whose collection has to be looped</param>
        public static string GetBinaryListofSelectedItems(ListBox lstCntrl)
        {
            try
            {
                // One character per item in list order, whether selected or not, so the result is
                // as long as the list: items 1 and 3 selected out of four give "1010".
                StringBuilder indexList = new StringBuilder();
                int totalItems = lstCntrl.Items.Count;
                for (int i = 0; i <= totalItems - 1; i++)
                {
                    if (lstCntrl.Items[i].Selected)
                    {
                        indexList.Append('1');
                    }
                    else
                    {
                        indexList.Append('0');
                    }
                }
                return indexList.ToString();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static void CreateMessageAlert(ref Page pge, string message, string key)
        {
            // The key makes registration happen at most once per page: a later call with the same
            // key is ignored, even if its message differs.
            string literal = ToJavaScriptLiteral(message);
            string script = "<script language=\"JavaScript\">alert(" + literal + ")</script>";
            //Check if the script is registered
            if (!pge.IsStartupScriptRegistered(key))
                //Register the script
                pge.RegisterStartupScript(key, script);
        }

        /// <summary>
        /// This function registers a confirmation message box
        /// </summary>
        /// <param name="pge">current web page object</param>
        /// <param name="message">Message should be displayed </param>
        public static void CreateConfirmationAlert(ref Page pge, string message, string key)
        {
            // Same key rule as CreateMessageAlert; the dialog shows, but the user's choice is not
            // passed back to the server.
            string literal = ToJavaScriptLiteral(message);
            // A script block cannot return a value, so the confirm is shown on its own.
            string script = "<script language=\"JavaScript\">confirm(" + literal + ")</script>";
            //Check if the script is already registered
            if (!pge.IsStartupScriptRegistered(key))
                //Register the script
                pge.RegisterStartupScript(key, script);
        }

        /// <summary>
        /// Builds a quoted JavaScript string literal for a message; "\n" sequences become line breaks.
        /// </summary>
        private static string ToJavaScriptLiteral(string message)
        {
            // Null becomes empty. The two-character sequence backslash-n becomes a real newline,
            // so the encoder writes it back as a JavaScript newline escape and the dialog breaks
            // the line there: "A\\nB" shows as two lines.
            string text = (message ?? string.Empty).Replace("\\n", "\n");
            return AntiXss.JavaScriptEncode(text);
        }

        /// <summary>
        /// Gives the Comma Seperated Values from the Dropdown Items
        /// </summary>
        /// <param name="ddlList">Collection of Dropdown List(Items) Values</param>        
        public static string CommaSeparateValues(DropDownList ddlList)
        {
            // Unlike GetCommaSeparatedValues, this joins each item's Text rather than its Value,
            // always starts at the first item, and drops the final comma: items "Low" and "High"
            // give "Low,High". An empty list gives an empty string.
            int totalItems = 0;
            totalItems = ddlList.Items.Count;
            StringBuilder indexList = new StringBuilder();
            for (int i = 0; i <= totalItems - 1; i++)
            {
                indexList.Append(ddlList.Items[i].Text);
                indexList.Append(",");
            }
            if (indexList.Length > 0)
                indexList = indexList.Remove(indexList.Length - 1, 1);
            //index start with 0 not 1.
            return indexList.ToString();
        }

        public static void APMErrorHandling(Exception ex, bool blLocal, Page pge, HttpSessionState httpSessionStateobject, System.Web.HttpRequest httpRequestobject)
        {
            // Messages shorter than eight characters are compared whole, so Substring never runs
            // past the end.
            string prefix = ex.Message.Length >= 8 ? ex.Message.Substring(0, 8) : ex.Message;
            // blLocal forces the alert path for any exception. Otherwise only messages that begin
            // with "APMError" are shown to the user, and all others are logged.
            if ((blLocal == true) || (prefix == "APMError"))
            {
                string errorMsg;

                // Mono's SqlException repeats the server's message on a second line, so the code is
                // read from the first line.
                switch (ex.Message.Split('\n')[0])
                {
                    case "APMError001":
                        errorMsg = "Organization already exists at the selected level.";
                        break;
                    case "APMError002":
                        errorMsg = "Top Level Organizations cannot be moved to the lower level.";
                        break;
                    case "APMError003":
                        errorMsg = "The Application Name with the same version number already exists.";
                        break;
                    case "APMError004":
                        errorMsg = "Server-side validation failed for application attributes.";
                        break;
                    case "APMError005":
                        errorMsg = "Server-side validation failed.";
                        break;
                    case "APMError006":
                        errorMsg = "Select at least one Score Range to delete.";
                        break;
                    case "APMError007":
                        errorMsg = "One or more selected score ranges have tasks mapped to it and cannot be deleted.";
                        break;
                    case "APMError008":
                        errorMsg = "The new defined score threshold conflicts with existing threshold value in system.";
                        break;
                    case "APMError009":
                        errorMsg = "The Score Range Name already exists in the system.";
                        break;
                    case "APMError010":
                        errorMsg = "The user alias already exists.";
                        break;
                    case "APMError011":
                        errorMsg = "No application found.";
                        break;
                    case "APMError012":
                        errorMsg = "Invalid Input: Description field exceeds maximum length of 1000 characters.";
                        break;
                    case "APMError013":
                        errorMsg = "The application name entered is a duplicate of an application ID.  Please try another application name.";
                        break;
                    case "APMError014":
                        errorMsg = "Duplicate Contact Type was entered.";
                        break;
                    case "APMError015":
                        errorMsg = "The application requires at least one contact.";
                        break;
                    case "APMError016":
                        errorMsg = "The application's Risk Assessment data not found in the system.";
                        break;
                    case "APMError017":
                        errorMsg = "Application's Risk Assessment score has already been entered.";
                        break;

                    case "APMError018":
                        errorMsg = "Duplicate question for the category has been entered.";
                        break;

                    case "APMError019":
                        errorMsg = "Duplicate answer for the question has been entered.";
                        break;

                    case "APMError020":
                        errorMsg = "Duplicate category has been entered.";
                        break;

                    case "APMError021":
                        // The doubled backslash keeps a literal backslash-n in the text;
                        // ToJavaScriptLiteral turns it into a line break in the alert.
                        errorMsg = "Please correct the following:\\n- Invalid Application ID was entered.";
                        break;

                    case "APMError022":
                        errorMsg = "Please correct the following:\\n- Invalid Input: Application Name/ID.";
                        break;

                    case "APMError023":
                        errorMsg = "Lower Level Organizations cannot be moved to the top level.";
                        break;

                    case "APMError030":
                        errorMsg = "Remove the highlighted Application Properties that are now disabled in system.";
                        break;

                    case "APMError031":
                        errorMsg = "Edit the highlighted Application Contact Types that are now disabled in system.";
                        break;

                    default:
                        // An unlisted code, or any message when blLocal is true, is shown as its
                        // full original text, all lines included.
                        errorMsg = ex.Message;
                        break;
                }
                // All error alerts share the key "errorkey", so only the first error handled in a
                // request is shown.
                Microsoft.ACEEngineering.Utility.CommonProcess.CreateMessageAlert(ref pge, errorMsg, "errorkey");
            }
            else
            {
                // This path shows no alert; the exception and the current session and request are
                // handed to the logger.
                LogManager lm = new LogManager();
                lm.LogErrorData(ex, httpSessionStateobject, httpRequestobject);
                lm = null;
            }
        }

        #endregion Routines

    } //CommonProcess Class
}
