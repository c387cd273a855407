/*
 * Welcome page of the wizard; its only logic opens the portal's terms page when the hyperlink is
 * clicked.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace AmebaSetup
{
    /// <summary>
    /// Interaction logic for Welcome.xaml
    /// </summary>
    public partial class WelcomeControl : UserControl
    {
        public WelcomeControl()
        {
            InitializeComponent();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://portal.example/Term");
        }
    }
}
