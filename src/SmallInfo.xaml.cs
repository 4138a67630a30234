/*
 * A small popup label whose text is set through the write-only Info property; it removes itself
 * from its parent canvas when the mouse leaves it.
 */
using System.Windows;
using System.Windows.Controls;

namespace LayoutManager
{
    /// <summary>
    /// Interaction logic for SmallInfo.xaml
    /// </summary>
    public partial class SmallInfo : UserControl
    {
        public SmallInfo()
        {
            InitializeComponent();

            MouseLeave += SmallInfo_MouseLeave;
        }

        public string Info
        {
            set
            {
                InfoLabel.Content = value;
            }
        }

        private void SmallInfo_MouseLeave(object sender, RoutedEventArgs e)
        {
            InfoLabel.Content = Parent.GetType();

            // Parent must be a Canvas, as added by LayoutItem.ShowInfo.
            Canvas p = (Canvas)Parent;
            p.Children.Remove(this);
        }
    }
}
