using System.Windows;
using System.Windows.Controls;

namespace AmebaSetup
{
    /// <summary>
    /// Interaction logic for Failed.xaml
    /// </summary>
    public partial class FailedUserControl : UserControl
    {
        /// <summary>
        /// Shown by MainWindow when the unpack task faults; it holds only static text.
        /// </summary>
        public FailedUserControl()
        {
            InitializeComponent();
        }
    }
}
