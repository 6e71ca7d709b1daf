/*
 * Checks the list-to-string helpers of CommonProcess on ListBox and DropDownList controls built in
 * memory, with no page or request involved.
 */
using System.Web.UI.WebControls;
using Microsoft.ACEEngineering.Utility;
using Xunit;

namespace SPM.Tests
{
    // The list rules that the search and list pages rest on.
    public class CommonProcessTests
    {
        /// <summary>
        /// Each item gets the same text and value, so the expected strings read the same whichever
        /// of the two a helper uses.
        /// </summary>
        private static ListBox List(params string[] values)
        {
            ListBox list = new ListBox();
            foreach (string v in values) list.Items.Add(new ListItem(v, v));
            return list;
        }

        [Fact]
        public void CommaSeparatedValues()
        {
            ListBox list = List("A", "B", "C");
            // The second argument is the first index taken. Starting from 1 over A,B,C gives B and
            // C, each followed by a comma, and starting past the end gives an empty string.
            Assert.Equal("B,C,", CommonProcess.GetCommaSeparatedValues(list.Items, 1));
            Assert.Equal("", CommonProcess.GetCommaSeparatedValues(list.Items, 5));
            Assert.Equal("", CommonProcess.GetCommaSeparatedValuesofSelectedItems(list));
            list.Items[0].Selected = true;
            list.Items[2].Selected = true;
            Assert.Equal("A,C,", CommonProcess.GetCommaSeparatedValuesofSelectedItems(list));
            DropDownList ddl = new DropDownList();
            ddl.Items.Add("X"); ddl.Items.Add("Y");
            // CommaSeparateValues takes every item of a DropDownList and puts commas only between
            // them, with no trailing comma; an empty list gives an empty string.
            Assert.Equal("X,Y", CommonProcess.CommaSeparateValues(ddl));
            Assert.Equal("", CommonProcess.CommaSeparateValues(new DropDownList()));
        }

        [Fact]
        public void AndSeparatedValues()
        {
            ListBox list = List("A", "B", "C");
            Assert.Equal("", CommonProcess.GetANDSeparatedValuesofSelectedItems(list));
            list.Items[1].Selected = true;
            // Each selected value is quoted, and two or more are joined with AND; no selection
            // gives an empty string.
            Assert.Equal("\"B\"", CommonProcess.GetANDSeparatedValuesofSelectedItems(list));
            list.Items[2].Selected = true;
            Assert.Equal("\"B\" AND \"C\"", CommonProcess.GetANDSeparatedValuesofSelectedItems(list));
        }

        [Fact]
        public void BinaryListOfSelectedItems()
        {
            ListBox list = List("A", "B", "C");
            Assert.Equal("", CommonProcess.GetBinaryListofSelectedItems(List()));
            Assert.Equal("000", CommonProcess.GetBinaryListofSelectedItems(list));
            list.Items[1].Selected = true;
            // One character per item, in list order, with 1 for a selected item: only B selected
            // gives 010.
            Assert.Equal("010", CommonProcess.GetBinaryListofSelectedItems(list));
        }
    }
}
