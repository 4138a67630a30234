/*
 * Edits the main window's current layout. The constructor fills the controls from _main.Layout.
 * Browse reads a chosen image file into _background and previews it. OK copies the controls back
 * into that same layout object and sets DialogResult, which closes the modal dialog. The layout's
 * background is replaced, and the main canvas background rebuilt, only when an image was picked
 * during this dialog; otherwise the stored image stays as it was.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace LayoutManager
{
    /// <summary>
    /// Interaction logic for LayoutMngr.xaml: properties of the main window's current layout
    /// </summary>
    public partial class LayoutMngr : Window
    {
        /// <summary>
        /// Initialised before the constructor body runs, so the constructor can already read
        /// _main.Layout; the cast throws if the application's main window is not a MainWindow.
        /// </summary>
        private readonly MainWindow _main = (MainWindow)Application.Current.MainWindow;

        /// <summary>
        /// Raw bytes of the image picked with Browse. The field stays null until a file is chosen,
        /// and OK uses that null to decide whether the background changes.
        /// </summary>
        private byte[] _background;

        public LayoutMngr()
        {
            InitializeComponent();
            LayoutClass layout = _main.Layout;
            NameBox.Text = layout.LayoutName;
            DescriptionBox.Text = layout.Description;
            ValidFromPicker.SelectedDate = layout.DateFrom;
            ValidToPicker.SelectedDate = layout.DateTo;
            WebLayoutCheckBox.IsChecked = layout.IsWebLayout;
            BackgroundImage.Source = layout.LayoutBitmap;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog { Filter = ("Image File|*.png;*.bmp;*.jpg") };
            if (dlg.ShowDialog() == true)
            {
                _background = DataSourceClass.FileToBytes(dlg.FileName);
                BackgroundPathBox.Text = dlg.FileName;
                // The preview is loaded from the file path, while the bytes read above are what OK
                // stores in the layout.
                BackgroundImage.Source = new BitmapImage(new Uri(dlg.FileName));
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            LayoutClass layout = _main.Layout;
            layout.LayoutName = NameBox.Text;
            layout.Description = DescriptionBox.Text;
            // Serialize writes both dates: an emptied picker keeps the layout's date
            layout.DateFrom = ValidFromPicker.SelectedDate ?? layout.DateFrom;
            layout.DateTo = ValidToPicker.SelectedDate ?? layout.DateTo;
            // IsChecked is a nullable bool, so an indeterminate check box counts as false.
            layout.IsWebLayout = WebLayoutCheckBox.IsChecked == true;
            if (_background != null)
            {
                layout.Layout = _background;
                // The canvas is rebuilt only after the new bytes are stored in layout.Layout, so
                // it draws from the new image.
                _main.MainCanvasBackgroundInit();
            }
            DialogResult = true;
        }
    }
}
