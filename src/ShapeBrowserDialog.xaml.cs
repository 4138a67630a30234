/*
 * Lists every shape row in a grid and opens a modal editor for a new or the selected shape, all
 * sharing one DataContext. After each editor closes the grid is queried again, so saved changes
 * show up.
 */
namespace LayoutManager
{
  using System.Data.Linq;
  using System.Linq;
  using System.Windows;

  public partial class ShapeBrowserDialog : Window
  {
    private DataContext con = new DataContext(DataSourceClass.DB_CONNECTION_STRING);

    public ShapeBrowserDialog()
    {
      InitializeComponent();
      // If the query fails, a message is shown and the grid is left without items.
      try
      {
        Shape_DataGrid.ItemsSource = con.GetTable<ShapeClass>().ToList();
      }
      catch
      {
        MessageBox.Show("Could not connect database.", "Database Connection", MessageBoxButton.OK, MessageBoxImage.Hand);
      }
    }

    private void AddButton_Click(object sender, RoutedEventArgs e)
    {
      ShapeMngr manager = new ShapeMngr(con);
      manager.ShowDialog();
      Shape_DataGrid.ItemsSource = con.GetTable<ShapeClass>().ToList();
    }

    private void EditButton_Click(object sender, RoutedEventArgs e)
    {
      ShapeClass selected = Shape_DataGrid.SelectedItem as ShapeClass;
      // With no row selected the button does nothing.
      if (selected == null)
      {
        return;
      }
      ShapeMngr manager = new ShapeMngr(selected.id, con);
      manager.ShowDialog();
      Shape_DataGrid.ItemsSource = con.GetTable<ShapeClass>().ToList();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
      con.Connection.Close();
      Close();
    }
  }
}
