// Stand-in for Aspose.Cells (a paid, licensed library): only the types that the model classes in
// src/Office name, with no behaviour. Nothing in the build calls their members.
namespace Aspose.Cells
{
    public class Workbook
    {
    }

    public class Style
    {
    }

    public class CellArea
    {
    }
}
