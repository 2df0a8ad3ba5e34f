/*
 * HTTP module that hooks PreRequestHandlerExecute and, for any request whose URL contains
 * "verificationCode.png", serves a 52×21 GIF instead of the normal handler. The handler seeds a
 * new Random and takes four GUID characters as the code, which it stores in Session["code"]. It
 * then sets no-cache headers and draws the background, the text, 30 noise pixels and the border,
 * in that order. Finally it ends the response. The brush index GetBrush picks is kept in a field
 * so that the noise pixels reuse the text colour.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Drawing;
using System.Drawing.Imaging;

namespace Branebex.Common
{
    public class VerificationCodeModule:IHttpModule,IRequiresSessionState
    {

        #region 字段

        /// <summary>
        /// Both fields are assigned per request in the event handler. GetFont, GetBrush and
        /// Paint_TextStain read them, so they must be set before OnPaint runs.
        /// </summary>
        private Random _random;
        private string _code;

        private static string[] FontItems = new string[] { 
         "Arial", "Helvetica", "Geneva", "sans-serif","Verdana"  
        };

        private static Brush[] BrushItems = new Brush[] { 
         Brushes.OliveDrab,Brushes.ForestGreen,Brushes.DarkCyan,
         Brushes.LightSlateGray,Brushes.RoyalBlue,Brushes.SlateBlue,
         Brushes.DarkViolet,Brushes.MediumVioletRed,Brushes.IndianRed,
         Brushes.Firebrick,Brushes.Chocolate,Brushes.Peru,Brushes.Goldenrod,
        };
        //用于随机数
        private static string[] BrushName = new string[]{
        "OliveDrab","ForestGreen","DarkCyan","LightSlateGray","RoyalBlue","SlateBlue",
        "DarkViolet","MediumVioletRed","IndianRed","Firebrick","Chocolate","Peru","Goldenrod"
        };

        /// <summary>
        /// Index into BrushItems chosen by GetBrush. Paint_TextStain reads BrushName at the same
        /// index, so the two arrays must keep the same length and order.
        /// </summary>
        private int _brushNameIndex;
        private static Color BackColor = Color.White;

        private static Pen BorderColor = Pens.DarkGray;

        private static int Width = 52;

        //4个字符的验证码在该高下正好合适.
        private static int Height = 21;
        #endregion

        #region IHttpModule 成员

        public void Dispose()
        {
        }

        public void Init(HttpApplication context)
        {
            //在IIS请求管道中注册到触发事件  
            context.PreRequestHandlerExecute += new EventHandler(context_PreRequestHandlerExecute);
        }

        /// <summary>
        /// 查看本次请求是否对当前模块而言
        /// 如果是，则动态输出验证码;否则忽略
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void context_PreRequestHandlerExecute(object sender, EventArgs e)
        {
            HttpApplication app = (HttpApplication)sender;
            //获取当前的URL
            string url = app.Request.Url.ToString();
            //URL中包含verificationCode.png则判断为获取验证码
            if (url.Contains("verificationCode.png"))
            {
                _random = new Random();

                _code = GetRandomCode();//生成验证码

                // The stored code replaces any earlier one, so only the most recently served
                // image's code is kept for later comparison.
                app.Session["code"] = _code;//把验证码添加到Session中，以便验证用户输入的验证码是否正确

                SetPageNoCache(app);//有关页面缓存的方法

                OnPaint(app);//创建画线、噪点的方法

                // Ending the response here stops the pipeline, so no page handler runs for this
                // URL.
                app.Response.End();//把生成的验证码图片返回，终止HttpApplication
            }
            else { 
            
            }
        }

        #endregion
        private void InitializeComponent()
        {
        }

        private void SetPageNoCache(HttpApplication context)
        {
            context.Response.Buffer = true;//缓存于输出流中

            context.Response.ExpiresAbsolute = DateTime.Now.AddSeconds(-1);//设置此网页缓存不可访问的日期

            context.Response.Expires = 0;//设置网页过期时间

            context.Response.CacheControl = "no-cache";//设置网页不缓存

            context.Response.AppendHeader("Pragma", "No-Cache");//添加头部之信息

        }

        private string GetRandomCode()
        {
            // A GUID string opens with hex digits in lower case, so the code is four characters
            // drawn from 0-9 and a-f.
            return Guid.NewGuid().ToString().Substring(0, 4);
        }

        private Font GetFont()
        {
            int index = _random.Next(0, FontItems.Length);
            // Next(0, 2) returns 0 or 1, so the text is either bold or italic, at 12 points in one
            // of five families.
            FontStyle fs = GetFontStyle(_random.Next(0, 2));
            return new Font(FontItems[index], 12, fs);
        }

        private FontStyle GetFontStyle(int index)
        {
            switch (index)
            {
                case 0:
                    return FontStyle.Bold;
                case 1:
                    return FontStyle.Italic;
                default:
                    return FontStyle.Regular;
            }
        }

        private Brush GetBrush()
        {
            int index = _random.Next(0, BrushItems.Length);
            // Recorded so that Paint_TextStain can colour its dots with the same colour as the
            // text.
            _brushNameIndex = index;
            return BrushItems[index];
        }

        private void OnPaint(HttpApplication context)
        {
            Bitmap img = null;

            Graphics g = null;

            try
            {
                img = new Bitmap(Width, Height);//创建画布

                g = Graphics.FromImage(img);//创建画布之2

                Paint_Background(g);

                Paint_Text(g);

                Paint_TextStain(img);//待会儿方法画噪点方法。

                Paint_Border(g);

                // The image is written before ContentType is set. This order works because
                // SetPageNoCache turned on Response.Buffer, so headers are not yet sent.
                img.Save(context.Response.OutputStream, ImageFormat.Gif);//输出到页面

                context.Response.ContentType = "image/gif";
            }
            catch { }
            finally
            {
                if (img != null)
                    img.Dispose();

                if (g != null)
                    g.Dispose();
            }
        }
        private void Paint_Background(Graphics g)
        {
            g.Clear(BackColor); //清除背景色白色。
        }

        private void Paint_Border(Graphics g)
        {
            // DrawRectangle covers width + 1 pixels, so subtracting 1 keeps the border inside the
            // 52×21 bitmap.
            g.DrawRectangle(BorderColor, 0, 0, Width - 1, Height - 1);
        }

        private void Paint_Text(Graphics g)
        {
            //画出代码内容。
            g.DrawString(_code, GetFont(), GetBrush(), 3, 1);
        }

        private void Paint_TextStain(Bitmap b)
        {
            //循环30次产生噪点。
            for (int i = 0; i < 30; i++)
            {
                // Next(Width) gives 0–51 and Next(Height) gives 0–20, so every SetPixel call stays
                // within the bitmap.
                int x = _random.Next(Width);
                int y = _random.Next(Height);
                b.SetPixel(x, y, Color.FromName(BrushName[_brushNameIndex]));
            }
        }

      

    }
}
