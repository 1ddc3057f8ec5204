/*
 * Code-behind for a WPF user control that adds no behavior beyond loading its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Face_Photo
{
    public partial class ClipPoint : UserControl
    {
        public ClipPoint()
        {
            // Builds the control's content from its XAML, so named elements are unset before this
            // call.
            InitializeComponent();
        }
    }
}
