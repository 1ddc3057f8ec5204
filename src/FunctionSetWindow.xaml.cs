/*
 * Fills the public fields from the dialog so the caller can read them after the window closes with
 * DialogResult true. While the user types, the width box (textBox2) and the height box (textBox3)
 * update each other through the ratio given to the constructor. The two check boxes are read only
 * when OK is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Face_Photo
{
    /// <summary>
    /// The output settings opened before saving: an optional custom size, kept in the background's
    /// width-to-height ratio, and whether to upload the result.
    /// </summary>
    public partial class FunctionSetWindow : ChildWindow
    {
        public bool _bIsCustomSize = false;
        public bool _bIsUpload = false;
        public int iWidth;
        public int iHeight;
        private double _dRatio;
        /// <summary>
        /// Set while one handler writes into the other box, so the TextChanged that write raises
        /// does not write back and start a loop.
        /// </summary>
        private bool _bIsUpdating = false;

        public FunctionSetWindow(double ratio)
        {
            InitializeComponent();
            _dRatio = ratio;
        }

        private void textBox2_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value;
            if (!_bIsUpdating && int.TryParse(textBox2.Text, out value))
            {
                _bIsUpdating = true;
                // Height is width divided by the ratio, rounded by Convert.ToInt32: with ratio
                // 1.5, typing 300 gives 200.
                textBox3.Text = Convert.ToInt32(value / _dRatio).ToString();
                _bIsUpdating = false;
            }
        }

        private void textBox3_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value;
            if (!_bIsUpdating && int.TryParse(textBox3.Text, out value))
            {
                _bIsUpdating = true;
                // Width is height times the ratio: with ratio 1.5, typing 201 gives 301.5, which
                // Convert.ToInt32 rounds to the even 302.
                textBox2.Text = Convert.ToInt32(value * _dRatio).ToString();
                _bIsUpdating = false;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The && chain stops at the first failure. So when this is false, iWidth and iHeight
            // may hold an old value or the 0 that a failed TryParse writes.
            _bIsCustomSize = checkBox1.IsChecked == true && int.TryParse(textBox2.Text, out iWidth) && int.TryParse(textBox3.Text, out iHeight);
            _bIsUpload = checkBox2.IsChecked == true;
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
