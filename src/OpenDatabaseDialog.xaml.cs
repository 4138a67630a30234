/*
 * Loads every LayoutClass row from the database into a grid and lets the user pick one. Import
 * stores the chosen row's Id in SelectedRow and ends the dialog with a true result, so a caller
 * should read SelectedRow only after ShowDialog returns true. The two structs are plain data
 * holders: one for a bitmap with an icon number, one for a layout's columns.
 */
using System.Data.Linq;
using System.Linq;
using System.Windows;

namespace LayoutManager
{
    struct DragStructure
    {
        public System.Windows.Media.Imaging.BitmapImage bitmap;
        public int icon_integer;
    }
    /// <summary>
    /// Interaction logic for OpenDatabaseDialog.xaml
    /// </summary>
    public partial class OpenDatabaseDialog : Window
    {
        private int db_id;

        public OpenDatabaseDialog()
        {
            InitializeComponent();
            DataContext DBManip = new DataContext(DataConstants.DB_CONNECTION_STRING);
            // ToList runs the query and builds the row objects before the context is disposed on
            // the next line, so the grid holds objects that no longer need the connection.
            this.LayoutView_DataGrid.ItemsSource = DBManip.GetTable<LayoutClass>().ToList();
            DBManip.Dispose();
        }

        private void ImportButton_Clicked(object sender, RoutedEventArgs e)
        {
            // Without a selection the dialog stays open and SelectedRow keeps its old value, which
            // is 0 for a new dialog.
            if (this.LayoutView_DataGrid.SelectedItem == null) return;
            this.DialogResult = true;
            this.SelectedRow = ((LayoutClass)this.LayoutView_DataGrid.SelectedItem).Id;
            this.Close();
        }
        public int SelectedRow
        {
            get { return db_id; } set { db_id = value; }
        }
    }
    struct LayoutLoadStruct
    {
        public int Id;
        public string LayoutName;
        public byte[] Layout;
        public string Decription;
        public int OnlineWidth;
        public int OnlineHeight;
        public int LCDWidth;
        public int LCDHeight;
        public System.DateTime DateFrom;
        public System.Nullable<System.DateTime> DateTo;
    }
}
