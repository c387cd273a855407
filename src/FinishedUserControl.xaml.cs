using System.Windows;
using System.Windows.Controls;

namespace AmebaSetup
{
    /// <summary>
    /// Interaction logic for Finished.xaml
    /// </summary>
    public partial class FinishedUserControl : UserControl
    {
        /// <summary>
        /// Shown by MainWindow when the unpack task succeeds; it holds only static text.
        /// </summary>
        public FinishedUserControl()
        {
            InitializeComponent();
        }
    }
}
