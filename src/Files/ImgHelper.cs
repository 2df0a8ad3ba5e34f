/*
 * Image helpers built on System.Drawing. They decode Base64 into an image, shrink a file on disk
 * to a JPEG under a size limit, fit an image into a fixed canvas, and re-encode an image toward a
 * target byte size by binary search over encoder quality. Base64ToImg hands data of 1 MB or more
 * to ZipImage, with the format chosen by GetImageFormat.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Branebex.Common.Files
{
    /// <summary>
    /// 文件类
    /// </summary>
    public static class ImgHelper
    {
        private static FileSettings Settings { get; set; }
        /// <summary>
        /// 静态构造函数
        /// </summary>
        static ImgHelper()
        {
            IConfigurationRoot configuration = new ConfigurationBuilder()
            .SetBasePath(Directory.GetCurrentDirectory())
            .AddJsonFile("appsettings.json")
            .Build();

            Settings = configuration.GetSection("FileSettings").Get<FileSettings>();
        }
        /// <summary>
        /// BASE64转图片
        /// </summary>
        /// <param name="base64Code"></param>
        /// <returns></returns>
        public static System.Drawing.Image Base64ToImg(string base64Code)
        {
            var mStream = new MemoryStream(Convert.FromBase64String(base64Code));
            Bitmap bimg = new Bitmap(mStream);
            // Integer division truncates, so length reaches 1 only from 1,048,576 bytes; a
            // 1,000,000-byte image gives 0 and is returned as decoded.
            var length = mStream.Length / 1024 / 1024;//获取文件大小，如果大于1M，则压缩
            if (length >= 1)
            {
                var imgFormat = GetImageFormat(bimg);
                // The target is given in KB; ZipImage turns 1024 into 1,048,576 bytes and accepts
                // results down to 10 KB below that.
                System.Drawing.Image lessimg = ZipImage(bimg, imgFormat, 1024 * 1);
                return lessimg;
            }
            else
                return bimg;

        }
        /// <summary>
        /// Writes sFile to dFile as a JPEG at quality flag on a canvas half the source size, where
        /// size is a limit in KB and sfsc allows a small source to be copied unchanged. When the
        /// saved file is still above the limit, it calls itself with quality lowered by 10 and sfsc
        /// false, and each pass overwrites dFile.
        /// </summary>
        public static bool CompressImage(string sFile, string dFile, int flag = 90, int size = 300, bool sfsc = true)
        {
            //如果是源图片小于指定尺寸则不压缩            
            FileInfo firstFileInfo = new FileInfo(sFile);
            // With the default size of 300 the limit is 307,200 bytes; a 200 KB source is copied
            // as it is and no re-encoding happens.
            if (sfsc == true && firstFileInfo.Length < size * 1024)
            {
                firstFileInfo.CopyTo(dFile);
                return true;
            }
            System.Drawing.Image iSource = System.Drawing.Image.FromFile(sFile);
            ImageFormat tFormat = iSource.RawFormat;
            /***************************************************
             * 计算新图片的大小
             * 如果 原图片 宽高 均小于模版，不作处理，直接保存
             * 否则 按比例 缩小
             ****************************************************/
            int sW = 0, sH = 0;
            Size tem_size = new Size(iSource.Width, iSource.Height);

            // Each canvas side is half a source side: ow comes from the height, oh from the width,
            // so a 1000 by 800 source gives oh 500 and ow 400.
            int ow = iSource.Height / 2;
            int oh = iSource.Width / 2;
            if (tem_size.Width > ow || tem_size.Width > oh)
            {
                // Both sides carry the same Width factor, so this compares ow with oh: for 1000 by
                // 800 it is false, so sH = 400 and sW = 1000 * 400 / 800 = 500, filling the canvas
                // exactly.
                if (tem_size.Width * ow > tem_size.Width * oh)
                {
                    sW = oh;
                    sH = oh * tem_size.Height / tem_size.Width;
                }
                else
                {
                    sH = ow;
                    sW = tem_size.Width * ow / tem_size.Height;
                }

            }
            else
            {
                sW = tem_size.Width;
                sH = tem_size.Height;
            }
            // Bitmap takes width then height, so the canvas is oh wide and ow tall; WhiteSmoke
            // fills any margin left around the centred drawing.
            Bitmap ob = new Bitmap(oh, ow);
            Graphics g = Graphics.FromImage(ob);
            g.Clear(Color.WhiteSmoke);
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;

            g.DrawImage(iSource, new Rectangle((oh - sW) / 2, (ow - sH) / 2, sW, sH), 0, 0, iSource.Width, iSource.Height, GraphicsUnit.Pixel);
            g.Dispose();

            //qualityParam设置图片的保存质量
            EncoderParameters ep = new EncoderParameters();
            long[] qy = new long[1];
            // flag becomes the JPEG quality, 90 on the first pass by default.
            qy[0] = flag;
            EncoderParameter eParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qy);
            ep.Param[0] = eParam;
            // JPEG图片编码信息
            try
            {
                ImageCodecInfo[] arrayICI = ImageCodecInfo.GetImageEncoders();
                ImageCodecInfo jpegICIinfo = null;
                // Picks the encoder whose FormatDescription is JPEG; if none exists, the canvas is
                // saved in the source's own format with no quality setting.
                for (int i = 0; i < arrayICI.Length; i++)
                {
                    if (arrayICI[i].FormatDescription.Equals("JPEG"))
                    {
                        jpegICIinfo = arrayICI[i];
                        break;
                    }
                }
                if (jpegICIinfo != null)
                {
                    ob.Save(dFile, jpegICIinfo, ep);//dFile是压缩后的新路径
                    FileInfo fi = new FileInfo(dFile);
                    // With size 300, a file above 307,200 bytes triggers a new pass from the
                    // source at quality 80, then 70, and so on.
                    if (fi.Length > 1024 * size)
                    {
                        flag -= 10;
                        CompressImage(sFile, dFile, flag, size, false);
                    }
                }
                else
                {
                    ob.Save(dFile, tFormat);
                }
                return true;
            }
            catch
            {
                // Any exception while encoding or saving gives false.
                return false;
            }
            finally
            {
                // Disposes the source and canvas whether saving succeeded or threw.
                iSource.Dispose();
                ob.Dispose();
            }

        }

        /// <summary>
        /// Fits bitmap centred and scaled, keeping its aspect ratio, into a destWidth by destHeight
        /// canvas, and disposes the input once drawing succeeds; on any exception the input is
        /// returned instead. Note the height comes before the width in the parameters.
        /// </summary>
        public static System.Drawing.Image ZoomImage(System.Drawing.Image bitmap, int destHeight, int destWidth)
        {
            try
            {
                System.Drawing.Image sourimage = bitmap;
                int width = 0, height = 0;
                //按比例缩放           
                int sw = sourimage.Width;
                int sh = sourimage.Height;
                if (sh > destHeight || sw > destWidth)
                {
                    // Cross-multiplying compares aspect ratios without division: an 800 by 400
                    // source into 200 by 200 gives 160,000 > 80,000, so width 200 and height 200 *
                    // 400 / 800 = 100, drawn at offset 0, 50.
                    if (sw * destHeight > sh * destWidth)
                    {
                        width = destWidth;
                        height = destWidth * sh / sw;
                    }
                    else
                    {
                        height = destHeight;
                        width = sw * destHeight / sh;
                    }
                }
                else
                {
                    //原图片宽高均小于模版，不作处理，直接保存
                    width = sw;
                    height = sh;
                }

                //空白背景
                Bitmap destBitmap = new Bitmap(destWidth, destHeight);
                Graphics g = Graphics.FromImage(destBitmap);
                // Smaller images are not enlarged: a 100 by 50 source stays that size and is drawn
                // at 50, 75 on a 200 by 200 canvas, with transparency around it.
                g.Clear(Color.Transparent);

                g.CompositingQuality = CompositingQuality.HighQuality;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;

                g.DrawImage(sourimage, new Rectangle((destWidth - width) / 2, (destHeight - height) / 2, width, height), 0, 0, sourimage.Width, sourimage.Height, GraphicsUnit.Pixel);
                g.Dispose();

                //qualityParam设置图片的保存质量
                EncoderParameters ep = new EncoderParameters();
                long[] qy = new long[1];
                qy[0] = 100;
                EncoderParameter eParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qy);
                ep.Param[0] = eParam;
                // The source is released only after drawing succeeds, so callers must not use
                // bitmap afterwards unless it came back from the catch.
                sourimage.Dispose();
                return destBitmap;
            }
            catch (Exception)
            {
                return bitmap;
            }
        }

        /// <summary>  
        /// 使用递归压缩图片直到达到要求为止  
        /// </summary>  
        /// <param name="img">原图片</param>  
        /// <param name="format">原图片格式</param>  
        /// <param name="targetLen">目标压缩大小</param>  
        /// <param name="srcLen">原图片大小</param>  
        /// <returns>压缩后图片</returns>  
        public static System.Drawing.Image ZipImage(System.Drawing.Image img, ImageFormat format, long targetLen, long srcLen = 0)
        {
            // targetLen arrives in KB, and srcLen 0 means the size is measured by saving img once
            // in format. When the encoding is already below the target, the image is re-decoded
            // from the stream. Otherwise quality is binary-searched from 100 * target / source up
            // to 100, and the search stops when the output lands within 10 KB under the target or
            // the range stops narrowing.
            MemoryStream ms = new MemoryStream();
            if (srcLen == 0)
            {
                img.Save(ms, format);
                srcLen = ms.Length;
            }

            //最大允许偏差10k  
            targetLen = targetLen * 1024;
            // The accepted window is offset to targetLen; a target of 1024 gives 1,038,336 to
            // 1,048,576 bytes.
            long offset = targetLen - 1024 * 10;
            //如果已经满足条件  
            if (targetLen > srcLen)
            {
                ms.SetLength(0);
                ms.Position = 0;
                img.Save(ms, format);
                // The image is decoded from ms, and ms must stay open for as long as the image is
                // in use, so it is not disposed here.
                img = System.Drawing.Image.FromStream(ms);
                return img;
            }
            else
            {
                EncoderParameters ep = new EncoderParameters(1);
                ImageCodecInfo CodecInfo = null;
                ImageCodecInfo[] CodecInfos = ImageCodecInfo.GetImageEncoders();
                foreach (ImageCodecInfo ICI in CodecInfos)
                {
                    // The encoder is matched by comparing its FormatID with the format's Guid.
                    if (ICI.FormatID == format.Guid)
                    {
                        CodecInfo = ICI;
                        break;
                    }
                }
                // A 2,097,152-byte source with a 1,048,576-byte target gives Min 50 and Max 100,
                // so the first try is quality 75.
                long Quality = (long)System.Math.Floor(100.0 * targetLen / srcLen);//查找最合适的质量参数  
                long Min = Quality;
                long Max = 100;
                Quality = (Min + Max) / 2;

                while (true)
                {
                    ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, Quality);
                    ms.SetLength(0);
                    ms.Position = 0;
                    img.Save(ms, CodecInfo, ep);

                    if (ms.Length >= offset && ms.Length <= targetLen)//找到最合适的压缩质量  
                    {
                        break;
                    }
                    if (Min >= Max)
                    {
                        break;
                    }

                    // Output below the window allows higher quality, so Min rises; output above
                    // the target lowers Max.
                    if (ms.Length < offset)
                    {
                        Min = Quality;
                    }
                    else
                    {
                        Max = Quality;
                    }
                    var newval = (Min + Max) / 2;
                    // Integer halving repeats a value once Min and Max are adjacent, for example
                    // 75 and 76 give 75 again; the last encoding left in ms is decoded even if it
                    // is outside the window.
                    if (newval == Quality) break; //没有更好的质量参数  
                    Quality = newval;
                }
                img = System.Drawing.Image.FromStream(ms);
                return img;
            }
        }

        public static System.Drawing.Imaging.ImageFormat GetImageFormat(System.Drawing.Image img)
        {
            // Maps RawFormat to the matching ImageFormat for JPEG, GIF, PNG and BMP, and falls
            // back to JPEG for any other format.
            if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg))
                return System.Drawing.Imaging.ImageFormat.Jpeg;
            if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Gif))
                return System.Drawing.Imaging.ImageFormat.Gif;
            if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Png))
                return System.Drawing.Imaging.ImageFormat.Png;
            if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Bmp))
                return System.Drawing.Imaging.ImageFormat.Bmp;
            return System.Drawing.Imaging.ImageFormat.Jpeg;
        }
    }
}
