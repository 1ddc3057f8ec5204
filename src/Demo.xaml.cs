using System.Windows;
using System.Windows.Controls;

namespace Face_Photo
{
    /// <summary>
    /// Shows the steps of making a GIF.
    /// </summary>
    public partial class Demo : ChildWindow
    {
        public Demo()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
