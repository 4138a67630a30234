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
        public LayoutTexts LayoutText;

        public TextMngr()
        {
            InitializeComponent();
        }

        public TextMngr(LayoutTexts text)
        {
            LayoutText = text;
            InitializeComponent();
            TextCzBox.Text = text.TextCz;
            TextEnBox.Text = text.TextEn;
            NumberBox.Text = text.Number;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (LayoutText == null)
            {
                LayoutText = new LayoutTexts();
            }
            LayoutText.TextCz = TextCzBox.Text;
            LayoutText.TextEn = TextEnBox.Text;
            LayoutText.Number = NumberBox.Text;
            DialogResult = true;
        }
    }
}
