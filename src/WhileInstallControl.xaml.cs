/*
 * Install-progress page: Run unpacks the zip embedded as Resource1.Ameba into the install folder
 * on a background task and reports progress to the page's bar and label. Progress is set to 5 once
 * the old folder is cleared, and each file entry adds an equal share of the remaining 95.
 */
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace AmebaSetup
{
    /// <summary>
    /// Interaction logic for WhileInstall.xaml
    /// </summary>
    public partial class WhileInstallControl : UserControl
    {
        public WhileInstallControl()
        {
            InitializeComponent();
        }
        public Task Run()
        {
            return new TaskFactory().StartNew(() =>
            {
                var installPath = Path.Combine(@"C:\Program Files", "Ameba2");
                var folder = new DirectoryInfo(installPath);

                // The whole folder, including any earlier edition file, is removed before
                // unpacking, so all of its contents are replaced.
                if (folder.Exists)
                {
                    folder.Delete(true);
                }
                folder.Create();

                SetProgressValue(5, "Clear old programs");

                var stream = new MemoryStream(Resource1.Ameba);
                double v = 5;
                using var ar = new System.IO.Compression.ZipArchive(stream, ZipArchiveMode.Read);
                // The share is divided over all entries, including directory entries that add no
                // progress. For example, 20 entries give 4.75 each, so with 2 folders among them
                // the bar stops at 90.5.
                var avg = 95.0 / ar.Entries.Count;
                try
                {
                    foreach (var entry in ar.Entries)
                    {
                        // Zip directory entries have an empty Name and zero length; they only
                        // create the folder.
                        if (entry.Length == 0 && entry.Name == "")
                        {
                            Directory.CreateDirectory(Path.Combine(folder.FullName, entry.FullName));
                        }
                        else
                        {
                            v += avg;
                            SetProgressValue(v, "unzip " + entry.Name);
                            var target = Path.Combine(folder.FullName, entry.FullName);
                            // Overwrites existing files; exceptions propagate, so the task faults
                            // and MainWindow shows the failure page.
                            entry.ExtractToFile(target, true);
                        }
                    }
                }
                catch
                {
                    throw;
                }

            });
        }

        /// <summary>
        /// Called from the background task; Dispatcher.Invoke runs the update on the UI thread and
        /// blocks until it is done.
        /// </summary>
        public void SetProgressValue(double value, string message)
        {
            Dispatcher.Invoke(() =>
            {
                this.progress.Value = value;
                this.message.Content = message;
            });
        }
    }
}
