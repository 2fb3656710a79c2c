using System.Windows.Controls;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The EPUB reader's bottom bar.
    /// </summary>
    public partial class RBottomBar : UserControl
    {
        public RBottomBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The position shown: the page number in swipe mode, the chapter number in scroll mode.
        /// </summary>
        public string TxtChapterOf
        {
            get { return txtCurrent.Text; }
            set { txtCurrent.Text = value; }
        }
    }
}
