/*
 * Converts an Excel workbook stream to PDF with Aspose.Cells, either into a new memory stream
 * handed back to the caller or into a file with a unique name whose relative path is returned.
 */
using System.IO;
using System.Text;
using Aspose.Cells;
using Branebex.Common.Utility;
using Encoding = System.Text.Encoding;

namespace Branebex.Common.Office
{
    /// <summary>
    /// Excel转PDF
    /// </summary>
    public static class ExcelToPDF
    {
        /// <summary>
        /// Excel转PDF,返回内存流格式文件
        /// </summary>
        /// <param name="excelStream"></param>
        /// <returns></returns>
        public static MemoryStream Export(Stream excelStream)
        {
            // Registers the code-page encodings, which .NET Core lacks by default, before the
            // workbook is loaded.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // LoadFormat.Auto lets the loader detect the file format from the stream.
            Workbook wk = new Workbook(excelStream, new LoadOptions(LoadFormat.Auto));
            MemoryStream ms = new MemoryStream(); //实例化内存流

            wk.Save(ms, new PdfSaveOptions(SaveFormat.Pdf)); //执行Workbook的Save方法

            return ms;
        }

        /// <summary>
        /// Excel转PDF，写入的指定文件夹
        /// 注：传入的filePath是基于根目录的相对路径
        /// </summary>
        /// <param name="excelStream"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string ExportToFile(MemoryStream excelStream, string filePath)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            string fName = System.Guid.NewGuid().ToString() + ".pdf";
            // A slash is added only when the folder lacks one, e.g. "out" becomes
            // "out/<guid>.pdf".
            string rPath = filePath + (!filePath.EndsWith("/") ? "/" : "") + fName;
            string phyPath = HttpHelper.MapPath(rPath); //获取文件的物理路径

            Workbook wk = new Workbook(excelStream, new LoadOptions(LoadFormat.Auto));
            wk.Save(phyPath, SaveFormat.Pdf); //使用Workbook的Save方法转换格式
            // The caller gets the relative path, not the mapped physical one.
            return rPath;
        }
    }
}
