/*
 * Lets the user edit one LayoutItem's Wrkctrid. The item's icon and current value are shown, and
 * OK writes the box's text back to the same object's entry in MainWindow.MlstDeviceList before
 * closing.
 */
using System.Windows;

namespace LayoutManager
{
    /// <summary>
    /// Interaction logic for LayoutItemMngr.xaml
    /// </summary>
    public partial class LayoutItemMngr : Window
    {
        LayoutItem dev;
        public LayoutItemMngr()
        {
            InitializeComponent();
        }
        public LayoutItemMngr(LayoutItem dev)
        {
            this.dev = dev;
            InitializeComponent();
            this.IconImage.Source = dev.img_icon.Source;
            this.WRKCTRIDBox.Text = dev.Wrkctrid;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // IndexOf locates the edited item in the shared list by equality, so OK writes to that
            // list entry rather than to a copy held by this window.
            int t= MainWindow.MlstDeviceList.IndexOf(this.dev);
            MainWindow.MlstDeviceList[t].Wrkctrid = WRKCTRIDBox.Text;
            Close();
        }
    }
}
