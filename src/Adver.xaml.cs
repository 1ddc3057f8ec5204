using System.Windows;
using System.Windows.Controls;

namespace Face_Photo
{
    /// <summary>
    /// The advert window the licence answer may open; a plain stand-in, as advert services are not
    /// rebuilt. While _bForeverNotClose is set it cannot be closed.
    /// </summary>
    public partial class Adver : ChildWindow
    {
        public bool _bForeverNotClose = false;

        public Adver()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (!_bForeverNotClose)
            {
                this.DialogResult = true;
            }
        }
    }
}
