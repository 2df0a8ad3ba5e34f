
namespace Branebex.Common.Utility
{
    /// <summary>
    /// Each value is passed on as an Excel file-format number, so each name must keep its exact
    /// value. Excel2010 holds a different number than Excel2007 and should not be assumed to mean
    /// the same format.
    /// </summary>
    public enum ExcelFormat : int
    {
        // Summary:
        //     97-2003 文档
        Excel95 = 0x00000027,
        //
        // Summary:
        //     97-2003 文档
        Excel95_97 = 0x0000002b,
        //
        // Summary:
        //     97-2003 文档
        Excel2000_03 = 0x00000038,
        //
        // Summary:
        //     2007文档
        Excel2007 = 0x00000032,
        //
        // Summary:
        //     2010 文档
        Excel2010 = 0x00000021
    }
}
