using System.Windows;
using System.Windows.Controls;

namespace Face_Photo
{
    /// <summary>
    /// The frame around the face on RightCanvas: the top 50 px hold the rotate handle, the corner
    /// handles sit on the frame's corners, and ClipImage fills the frame 10 px in from each side.
    /// </summary>
    public partial class Circle : UserControl
    {
        public Circle()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lays the outline, the handles and ClipImage out for LayoutRoot's current size.
        /// </summary>
        public void UpdateData()
        {
            double width = LayoutRoot.Width;
            double height = LayoutRoot.Height;
            Outline.Width = width;
            Outline.Height = height - 50;
            ClipImage.Width = width - 20;
            ClipImage.Height = height - 70;
            RotateEllipse.SetValue(Canvas.LeftProperty, width / 2.0 - 10.0);
            LeftTop.SetValue(Canvas.LeftProperty, 0.0);
            LeftTop.SetValue(Canvas.TopProperty, 50.0);
            RightTop.SetValue(Canvas.LeftProperty, width - 10.0);
            RightTop.SetValue(Canvas.TopProperty, 50.0);
            LeftBottom.SetValue(Canvas.LeftProperty, 0.0);
            LeftBottom.SetValue(Canvas.TopProperty, height - 10.0);
            RightBottom.SetValue(Canvas.LeftProperty, width - 10.0);
            RightBottom.SetValue(Canvas.TopProperty, height - 10.0);
        }
    }
}
