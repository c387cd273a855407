/*
 * Edition page of the wizard, plus two registry helpers that MainWindow calls before showing it.
 * RhinoExist finds the best installed Rhino among major versions 6 and 7, and WriteInstallInfoReg
 * registers the plug-in under whichever of those versions exist. Both use the 64-bit view of HKLM.
 * The page shows the install path and holds the edition radio buttons that MainWindow.SetLicense
 * reads.
 */
using System.IO;
using System.Windows.Controls;

namespace AmebaSetup
{
    /// <summary>
    /// Interaction logic for ReadyInstall.xaml
    /// </summary>
    public partial class ReadyInstallControl : UserControl
    {
        /// <summary>
        /// Name of the plug-in's subkey under each Plug-ins key.
        /// </summary>
        private const string guid= "47FB937DC384420A81D70C0419160883";
        public ReadyInstallControl()
        {
            InitializeComponent();
            var installPath = Path.Combine(@"C:\Program Files", "Ameba2");
            Directory.CreateDirectory(installPath);
            setup.Content = installPath;
        }

        /// <summary>
        /// Checks version 6 and then version 7, reading each Install key's Path value and looking
        /// for Rhino.exe there. The first exe with file version 6.7 or higher returns Fine at once,
        /// while an older one sets Low and the loop goes on. For example, with 6.5 and 7.3
        /// installed, version 6 sets Low and version 7 returns Fine; if neither is found, the
        /// result is Uninstall.
        /// </summary>
        public static RhinoStatus RhinoExist()
        {
            var status = RhinoStatus.Uninstall;
            foreach (var item in new int[] { 6, 7 })
            {
                using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                {
                    using (var key = baseKey.OpenSubKey($@"SOFTWARE\McNeel\Rhinoceros\{item}.0\Install"))
                    {
                        var exe = key?.GetValue("Path") is string folder ? Path.Combine(folder, "Rhino.exe") : null;
                        if (exe != null && File.Exists(exe))
                        {
                            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(exe);
                            // Compares only major.minor from the file version, so 6.7 gives Fine
                            // and 6.6 gives Low.
                            if (new System.Version(info.FileMajorPart, info.FileMinorPart) >= new System.Version(6, 7))
                            {
                                return RhinoStatus.Fine;
                            }
                            status = RhinoStatus.Low;
                        }
                    }
                }
            }
            return status;
        }
        /// <summary>
        /// For version 6 and version 7 in turn, if the Plug-ins key exists, creates or opens the
        /// plug-in subkey and writes the plug-in path, name and serial number; a version without
        /// that key is skipped. Writing under HKLM needs write access to that hive.
        /// </summary>
        public static void WriteInstallInfoReg()
        {
            foreach (var item in new int[] { 6,7})
            {
                var rhino = System.IO.Path.Combine(@"C:\Program Files", "Ameba2", "Ameba2.rhp");
                using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                {
                    using (var key = baseKey.OpenSubKey($@"SOFTWARE\McNeel\Rhinoceros\{item}.0\Plug-ins", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        if (key != null)
                        {
                            using var subkey = key.CreateSubKey(guid);
                            subkey.SetValue("FileName", rhino, Microsoft.Win32.RegistryValueKind.String);
                            subkey.SetValue("Name", "Ameba2", Microsoft.Win32.RegistryValueKind.String);
                            subkey.SetValue("InstallSerialNumber", 1, Microsoft.Win32.RegistryValueKind.DWord);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// The numbering makes default(RhinoStatus) equal to Uninstall.
    /// </summary>
    public enum RhinoStatus
    {
        Fine = 1,
        Low = 2,
        Uninstall = 0
    }
}
