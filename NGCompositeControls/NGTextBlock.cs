using System.Windows.Controls;

namespace NGCompositeControls
{
    /// <summary>
    /// Text block used as a column header; its Tag names the property path the column sorts by.
    /// </summary>
    public class NGTextBlock : TextBlock
    {
    }
}
