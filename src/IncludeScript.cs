/*
 * Adds script tags for the given paths to a page head.
 */
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
using Branebex.Common.Utility;

namespace Branebex.Common
{
    public class IncludeScript
    {
        public static void Include(IEnumerable<string> scriptsPath, HtmlHead head)
        {
            scriptsPath.ForEach((item, index) =>
            {
                HtmlGenericControl js = new HtmlGenericControl("script");
                js.Attributes.Add("type", "text/javascript");
                // ResolveClientUrl turns app-relative paths such as ~/js/a.js into URLs relative
                // to the page.
                js.Attributes.Add("src", head.ResolveClientUrl(item));
                // Each tag is inserted at its position in the sequence, so the scripts come before
                // the head's existing controls, in list order.
                head.Controls.AddAt(index, js);
            });
        }
    }
}
