/*
 * Canvas whose content comes from its XAML, loaded by InitializeComponent.
 */
namespace LayoutManager
{
  using System.Windows.Controls;

  public partial class SnapGrid : Canvas
  {
    public SnapGrid()
    {
      InitializeComponent();
    }
  }
}
