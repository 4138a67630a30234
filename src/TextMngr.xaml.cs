using System.Windows;

namespace LayoutManager
{
    /// <summary>
    /// Interaction logic for TextMngr.xaml
    /// </summary>
    public partial class TextMngr : Window
    {
        /// <summary>
        /// the text being edited, or the new one once the dialog returns true
        /// </summary>
        public LayoutTexts temp;

        public TextMngr()
        {
            InitializeComponent();
        }

        public TextMngr(LayoutTexts text)
        {
            temp = text;
            InitializeComponent();
            TextCzBox.Text = text.TextCz;
            TextEnBox.Text = text.TextEn;
            NumberBox.Text = text.Number;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (temp == null)
            {
                temp = new LayoutTexts();
            }
            temp.TextCz = TextCzBox.Text;
            temp.TextEn = TextEnBox.Text;
            temp.Number = NumberBox.Text;
            DialogResult = true;
        }
    }
}
