/*
 * Shows browser dialogs from server code by registering startup scripts on the page handling the
 * current request. Every message passes through JavaScriptStringEncode, so quotes and line breaks
 * stay inside the single-quoted JavaScript literal. Each method uses its own fixed key, and a page
 * registers a given type and key pair only once, so a second call to the same method in one
 * request adds nothing.
 */
using System.Web;
using System.Web.UI;

namespace Branebex.Common
{
    public static class MsgBox
    {
        /// <summary>
        /// Casts the current handler, so these methods work only while a Page is handling the
        /// request; elsewhere the cast throws.
        /// </summary>
        private static Page Host
        {
            get { return (Page)HttpContext.Current.Handler; }
        }

        /// <summary>
        /// 弹出提示框
        /// </summary>
        /// <param name="message">提示内容</param>
        public static void Show(string message)
        {
            Host.ClientScript.RegisterStartupScript(
                typeof(Page), "ShowMessageBox", string.Format("alert('{0}');", HttpUtility.JavaScriptStringEncode(message)), true);
        }

        /// <summary>
        /// 弹出确认框
        /// </summary>
        /// <param name="message">提示内容</param> 
        public static void Confirm(string message)
        {
            Host.ClientScript.RegisterStartupScript(
                typeof(Page), "ConfirmMessageBox", string.Format("confirm('{0}')", HttpUtility.JavaScriptStringEncode(message)), true);
        }

        /// <summary>
        /// 弹出提示框,加页面地跳转
        /// </summary>
        /// <param name="message">提示内容</param>
        /// <param name="url">跳转地址</param>
        public static void Show(string message, string url)
        {
            // Both the message and the target URL are encoded before being placed in quotes.
            Host.ClientScript.RegisterStartupScript(
                typeof(Page), "ShowMessageAndRedirct", string.Format("alert('{0}');location='{1}';", HttpUtility.JavaScriptStringEncode(message), HttpUtility.JavaScriptStringEncode(url)), true);
        }

        /// <summary>
        /// 弹出提示框,并关闭窗口
        /// </summary> 
        /// <param name="message">提示内容</param>
        public static void ShowAndClose(string message)
        {
            Host.ClientScript.RegisterStartupScript(
                typeof(Page), "ShowAndClose", string.Format("alert('{0}');window.close();", HttpUtility.JavaScriptStringEncode(message)), true);
        }

        //弹出提示框，刷新父窗口
        public static void ShowAndReloadParent(string message)
        {
            Host.ClientScript.RegisterStartupScript(
            typeof(Page), "ShowAndReloadParent", string.Format("alert('{0}');window.parent.location.reload();", HttpUtility.JavaScriptStringEncode(message)), true);
        }
        //刷新父窗口
        public static void ReloadParent()
        {
            Host.ClientScript.RegisterStartupScript(
            typeof(Page), "ReloadParent", string.Format("window.parent.location.reload();"), true);
        }

        public static void ShowAndScript(string message, string script)
        {
            // The script argument is inserted as given after the alert, so it must already be
            // valid JavaScript.
            Host.ClientScript.RegisterStartupScript(
                typeof(Page), "ShowAndScript", string.Format("alert('{0}');{1}", HttpUtility.JavaScriptStringEncode(message), script), true);
        }
    }
}
