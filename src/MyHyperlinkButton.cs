using System.Windows.Controls;

namespace Face_Photo
{
    /// <summary>
    /// A link the code can click, which navigates to NavigateUri in TargetName.
    /// </summary>
    public class MyHyperlinkButton : HyperlinkButton
    {
        public void ClickMe()
        {
            OnClick();
        }
    }
}
