using System.Windows;

namespace LayoutManager
{
    /// <summary>
    /// Interaction logic for LayoutItemMngr.xaml
    /// </summary>
    public partial class DeviceManager : Window
    {
        LayoutItem dev;
        public DeviceManager()
        {
            InitializeComponent();
        }
        public DeviceManager(LayoutItem dev)
        {
            this.dev = dev;
            InitializeComponent();
            this.IconImage.Source = dev.img_icon.Source;
            this.WRKCTRIDBox.Text = dev.WRKCTRID;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            int t= MainWindow.mlst_device_list.IndexOf(this.dev);
            MainWindow.mlst_device_list[t].WRKCTRID = WRKCTRIDBox.Text;
        }
    }
}
