/*
 * Extension methods that fill a DropDownList or ListBox from a DataTable using identical steps. An
 * optional placeholder item with an empty value comes first, then one item per row, and then the
 * first item is selected. Any exception is swallowed, which leaves whatever items were added
 * before it.
 */
using System.Web.UI.WebControls;
using System.Data;

namespace Branebex.Common
{
    public static class BindDataTools
    {
        /// <summary>
        /// Items are appended, so existing entries stay. With no field names, the text comes from
        /// column 1 and the value from column 0; for example, a table (ID, Name) gives items that
        /// show Name and carry ID as the value.
        /// </summary>
        public static void BindDataTable(this DropDownList ddl, DataTable T, string defaultValue = "", string textField = "", string valueField = "", bool IsShowSelected = true)
        {
            try
            {
                if (IsShowSelected)
                {
                    if (defaultValue != "")
                    {
                        ddl.Items.Add(new ListItem(defaultValue + "", ""));
                    }
                    else
                    {
                        ddl.Items.Add(new ListItem("===未指定===", ""));
                    }
                }
                for (int i = 0; i < T.Rows.Count; i++)
                {
                    ddl.Items.Add(new ListItem(textField != "" ? T.Rows[i][textField].ToString() : T.Rows[i][1].ToString(),
                        valueField != "" ? T.Rows[i][valueField].ToString() : T.Rows[i][0].ToString()));

                }
                // Selects the placeholder when one was added, otherwise the first row.
                if (ddl.Items.Count > 0)
                {
                    ddl.SelectedIndex = 0;
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Same steps as the DropDownList overload, applied to a ListBox.
        /// </summary>
        public static void BindDataTable(this ListBox ddl, DataTable T, string defaultValue = "", string textField = "", string valueField = "", bool IsShowSelected = true)
        {
            try
            {
                if (IsShowSelected)
                {
                    if (defaultValue != "")
                    {
                        ddl.Items.Add(new ListItem(defaultValue + "", ""));
                    }
                    else
                    {
                        ddl.Items.Add(new ListItem("===未指定===", ""));
                    }
                }
                for (int i = 0; i < T.Rows.Count; i++)
                {
                    ddl.Items.Add(new ListItem(textField != "" ? T.Rows[i][textField].ToString() : T.Rows[i][1].ToString(),
                        valueField != "" ? T.Rows[i][valueField].ToString() : T.Rows[i][0].ToString()));

                }
                if (ddl.Items.Count > 0)
                {
                    ddl.SelectedIndex = 0;
                }
            }
            catch
            {
            }
        }
    }
}
