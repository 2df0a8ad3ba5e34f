/*
 * Holds an Aspose.Cells Style together with the row and column it applies to.
 */
using Aspose.Cells;

namespace Branebex.Common.Office
{
    class AsposeExcelStyle
    {
        public int Row { get;set; }
        public int Col { get; set; }
        public Style Style { get; set; }
    }
}
