/*
 * Hosts the install wizard: the content control `user` shows one page at a time, and the Next
 * handler uses a step counter to move from welcome to login to edition choice to install, and then
 * to the finished or failed page. Step 1 checks for running Rhino processes and the installed
 * Rhino version, registers the plug-in in the registry and then shows the edition page. Step 2
 * unpacks the files on a background task and, on success, writes the chosen edition to
 * Ameba_Info.xml through SetLicense. The _finished flag decides whether closing the window asks
 * for confirmation; it is set once installation ends or when setup stops because Rhino is missing
 * or too old.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace AmebaSetup
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Wizard step: 0 on the welcome page, 1 on the login page, 2 on the edition page. Static,
        /// so it is shared by all windows.
        /// </summary>
        static int count = 0;

        /// <summary>
        /// Becomes true once setup reaches an end state; while it is false, Window_Closing asks
        /// before the window closes.
        /// </summary>
        bool _finished = false;


        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Closes the window; Window_Closing still runs, so an unfinished setup asks first.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // The Next button doubles as Finish: once its content reads "Finish", it only closes
            // the window.
            if ((sender as Button).Content.ToString() != "Finish")
            {
                if (count == 0)
                {
                    // Going from step 0 to step 1 shows the login page, whose constructor disables
                    // Next until login succeeds.
                    user.Content = new LoginInstallControl(this);
                }
                else if (count == 1)
                {
                    // AmebaForm processes are killed only together with Rhino, after the user
                    // agrees; when no Rhino process is running, they are left alone.
                    var rhinoProcesses = Process.GetProcessesByName("Rhino");
                    var amebaFormProcesses = Process.GetProcessesByName("AmebaForm");

                    if (rhinoProcesses.Count() != 0)
                    {
                        if (MessageBox.Show("Rhino.exe is running, is this process closed and the installation continues?", "waring", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            foreach (var process in rhinoProcesses)
                            {
                                process.Kill();
                            }

                            foreach (var process in amebaFormProcesses)
                            {
                                process.Kill();
                            }
                        }
                        else
                        {
                            return;
                        }
                    }

                    var ready = new ReadyInstallControl();
                    // RhinoExist returns Fine, Low or Uninstall. Both Uninstall and Low stop
                    // setup: _finished is set so that closing doesn't ask, and the return skips
                    // count++.
                    var status = ReadyInstallControl.RhinoExist();
                    if (status == RhinoStatus.Uninstall)
                    {
                        if (MessageBox.Show(this, "Please install Rhino 6.7 or higher first", "Waring", MessageBoxButton.OK, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            _finished = true;
                            Close();
                        }
                        return;
                    }
                    else
                    {
                        if (status == RhinoStatus.Low)
                        {
                            if (MessageBox.Show(this, "Please update your Rhino, need Rhino 6.7 or higher", "Waring", MessageBoxButton.OK, MessageBoxImage.Question) == MessageBoxResult.OK)
                            {
                                _finished = true;
                                Close();
                            }
                            return;
                        }
                    }

                    // Registration happens on leaving the login page, before any files are
                    // unpacked.
                    ReadyInstallControl.WriteInstallInfoReg();
                    user.Content = ready;
                }
                else if (count == 2)
                {
                    // Keeps the edition page so that SetLicense can still read its radio buttons
                    // after the install.
                    var ready = user.Content;
                    var win = new WhileInstallControl();
                    this.Dispatcher.Invoke(() =>
                    {
                        user.Content = win;
                        // Next is hidden while unpacking runs, so this step cannot be started a
                        // second time.
                        next.Visibility = Visibility.Hidden;
                    });


                    // The continuation runs on a thread-pool thread, so UI changes go through
                    // Dispatcher.Invoke; a faulted task shows the failure page and writes no
                    // edition file.
                    win.Run().ContinueWith((t) =>
                    {
                        if (!t.IsFaulted)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                next.Visibility = Visibility.Visible;
                                // Run() deletes the install folder before it unpacks, so the edition
                                // file is written only now; SetLicense reads the edition from the
                                // ReadyInstallControl, so that page is put back as the content first.
                                user.Content = ready;
                                SetLicense();
                                user.Content = new FinishedUserControl();
                                next.Content = "Finish";
                                cancel.IsEnabled = false;
                            });

                        }
                        else
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                next.Visibility = Visibility.Visible;
                                user.Content = new FailedUserControl();
                                next.Content = "Finish";
                                cancel.IsEnabled = false;
                            });
                        }

                        // Set in both outcomes, so closing the window afterwards no longer asks.
                        _finished = true;

                    });

                }
                // Reached only when no early return fired, so declining the Rhino prompt keeps the
                // wizard on step 1.
                count++;
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Asks only while _finished is false; answering No cancels the close.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_finished)
            {
                if (MessageBox.Show(this, "安装程序未完成！", "确认", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                }
            }
        }
        /// <summary>
        /// Sends a GET to the portal's GetInstall endpoint on a background task without waiting for
        /// it, and uses neither its result nor any exception. It then writes the edition file on
        /// the calling thread.
        /// </summary>
        public void SetLicense()
        {
            Task.Run(() =>
            {
                try
                {
                    using HttpClient client = new HttpClient();
                    client.GetAsync("https://portal.example/Api/GetInstall").Wait();

                }
                catch (Exception)
                {

                }
            });
            try
            {
                // Writes the file only when the current content is the edition page. The result is
                // <Fragment name="Settings"><License>Normal</License></Fragment>, with Pro in
                // place of Normal when the normal button is unchecked or its IsChecked is null.
                if (user.Content is ReadyInstallControl c)
                {
                    var path = Path.Combine(@"C:\Program Files\Ameba2", "Ameba_Info.xml");
                    XmlDocument document = new XmlDocument();

                    XmlElement fragment = document.CreateElement("Fragment");
                    fragment.SetAttribute("name", "Settings");
                    document.AppendChild(fragment);

                    XmlElement license = document.CreateElement("License");
                    if (c.normal.IsChecked.GetValueOrDefault())
                    {
                        license.InnerText = "Normal";
                    }
                    else
                    {
                        license.InnerText = "Pro";
                    }
                    fragment.AppendChild(license);
                    document.Save(path);
                }
            }
            catch (Exception e)
            {
                // On failure it shows the stack trace and message, and setup still goes on to the
                // finished page.
                MessageBox.Show(e.StackTrace + e.Message);
            }
        }
    }
}
