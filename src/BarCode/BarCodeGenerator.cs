/*
 * Renders a bar code as a bitmap. The constructor asks BarCodeFactory for an encoder of the chosen
 * type and caches its EncodeValue string. GetImage gives each character of that string an equal
 * share of Width, offsets the bars by the leftover pixels according to Alignment, and draws a
 * full-height line for each '1'. If IncludeLabel is set, it then paints rawData along the bottom;
 * all settings are read only when GetImage runs.
 */
using System;
using System.Drawing;
using System.ComponentModel;

namespace Branebex.Common.BarCode
{
    public class GenerateBarCode
    {
        /// <summary>
        /// The encoder and its encoded string are fixed at construction, so changing the type or
        /// data needs a new instance.
        /// </summary>
        private BarCodeBase barCode;
        private string rawData;
        private string encodeData;
        [DefaultValue(300)]
        public int Width
        {
            get { return width; }
            set { width = value; }
        }
        [DefaultValue(150)]
        public int Height
        {
            get { return height; }
            set { height = value; }
        }
        [DefaultValue(false)]
        public bool IncludeLabel
        {
            get { return includeLabel; }
            set { includeLabel = value; }
        }
        public Font LabelFont
        {
            get { return labelFont; }
            set { labelFont = value; }
        }
        [DefaultValue(AlignmentPosition.Center)]
        public AlignmentPosition Alignment
        {
            get { return alignment; }
            set { alignment = value; }
        }

        public Color CodeColor
        {
            get { return codeColor; }
            set { codeColor = value; }
        }

        private Color codeColor = Color.Black;

        /// <summary>
        /// Defaults the symbology to Code128.
        /// </summary>
        public GenerateBarCode(int width, int height, string rawData)
            : this(width, height, rawData, BarCodeType.Code128)
        {
        }

        public GenerateBarCode(int width, int height, string rawData, BarCodeType type)
        {
            this.width = width;
            this.height = height;
            this.rawData = rawData;
            barCode = BarCodeFactory.CreateBarCard(type, rawData);
            encodeData = barCode.EncodeValue;

        }

        public Bitmap GetImage()
        {
            Bitmap bmp = new Bitmap(Width, Height);
            
            // This is integer division: with Width 300 and a 70-character encoding, each module
            // gets 4 pixels and 20 are left over for GetshiftAdjustment. An empty encoding makes
            // this division throw.
            int singleBarWidth = Width / encodeData.Length;
            // Thrown when the encoding has more characters than Width has pixels.
            if(singleBarWidth <= 0)
            {
                throw new System.Exception("宽度不够");
            }
            int shiftNum = 0;
            GetshiftAdjustment(ref shiftNum);
            int i = 0;
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(BackColor);
                using (Pen p = new Pen(CodeColor, singleBarWidth))
                {
                    while (i < encodeData.Length)
                    {
                        if (encodeData[i] == '1')
                        {
                            // The pen is singleBarWidth wide and centred on the given x, so adding
                            // half a width keeps the stroke inside its module; module 3 with width
                            // 4 and shift 10 is drawn at x 24, covering 22 to 26.
                            g.DrawLine(p, new Point(i * singleBarWidth + shiftNum + (int)(singleBarWidth * 0.5), 0),
                                       new Point(i * singleBarWidth + shiftNum + (int)(singleBarWidth * 0.5), Height));
                        }   
                        i++;
                    }
                }
            }
            // The label is drawn after the bars, so its strip covers their lower ends.
            if (IncludeLabel)
            {
                DrawLabel(bmp);
            }
            return bmp;
           
        }

        readonly Color ForeColor = System.Drawing.Color.Black;
        readonly Color BackColor = System.Drawing.Color.White;
        private int width = 300;
        private int height = 150;
        private bool includeLabel = false;
        private Font labelFont = new Font("Microsoft Sans Serif", 7, FontStyle.Bold);
        private AlignmentPosition alignment = AlignmentPosition.Center;
        private Image DrawLabel(Image image)
        {
            try
            {
                Font font = LabelFont;
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.DrawImage(image, 0, 0);
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                    System.Drawing.StringFormat sf = new System.Drawing.StringFormat();
                    sf.Alignment = System.Drawing.StringAlignment.Center;
                    sf.LineAlignment = System.Drawing.StringAlignment.Near;

                    // The strip is one font height tall and flush with the bottom edge; the fill
                    // erases the bars beneath it before the text is drawn centred horizontally.
                    Int32 y = image.Height - font.Height;

                    g.FillRectangle(new SolidBrush(BackColor), new RectangleF(0, y, image.Width, font.Height));
                    g.DrawString(rawData, font, new SolidBrush(ForeColor), new RectangleF(0, y, image.Width, font.Height), sf);
                    g.Save();
                }

                return image;
            }
            catch (Exception)
            {
                throw;
            }

        }

        private void GetshiftAdjustment(ref int shiftNum)
        {
            switch (Alignment)
            {
                case AlignmentPosition.Center:
                    // Splits the leftover pixels evenly, so 20 spare pixels give a 10-pixel left
                    // margin. Right puts them all on the left, and unknown values fall back to
                    // Center.
                    shiftNum = (Width % encodeData.Length) / 2;
                    break;
                case AlignmentPosition.Left:
                    shiftNum = 0;
                    break;
                case AlignmentPosition.Right:
                    shiftNum = Width % encodeData.Length;
                    break;
                default:
                    shiftNum = (Width % encodeData.Length) / 2;
                    break;
            }
        }
    }

    /// <summary>
    /// Chooses where the bars sit when Width is not an exact multiple of the encoding length.
    /// </summary>
    public enum AlignmentPosition : uint
    {
        Center = 0x00000000,
        Left = 0x00000001,
        Right = 0x00000002
    }
}
