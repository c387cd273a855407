/*
 * Login page of the setup wizard: it signs the user in with the OAuth2 password grant against the
 * portal's token endpoint and, on success, stores the result and unlocks the wizard's Next button.
 * The constructor disables MainWindow's Next button, so the wizard can move past this page only
 * after Button_Click has written the token file. That file sits in the common application data
 * folder, which all users on the machine share.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using IdentityModel.Client;

namespace AmebaSetup
{
    /// <summary>
    /// Interaction logic for LoginInstall.xaml
    /// </summary>
    public partial class LoginInstallControl : UserControl
    {
        /// <summary>
        /// Base address of the portal; it ends with a slash, so appending "connect/token" gives the
        /// token endpoint URL.
        /// </summary>
        public const string webIp = "https://portal.example/";

        private readonly MainWindow window;
        /// <summary>
        /// Static, so the last token received is kept across instances of this control.
        /// </summary>
        private static string? _token;

        public LoginInstallControl(MainWindow window)
        {
            InitializeComponent();
            // The install folder is created here already so that the page can show its path.
            string installPath = Path.Combine(@"C:\Program Files", "Ameba2");
            Directory.CreateDirectory(installPath);
            setup.Content = installPath;
            // Next stays disabled until a login succeeds.
            window.next.IsEnabled = false;
            this.window = window;
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // Cookies and automatic redirects are off, so a redirect from the token endpoint is
            // returned as it is rather than followed.
            HttpClientHandler handler = new HttpClientHandler() { UseCookies = false, AllowAutoRedirect = false };
            using var client = new HttpClient(handler);
            string username = "";
            string passwordText = "";
            // Copies the entered user name and password into locals before the request is built.
            this.Dispatcher.Invoke(delegate
            {
                username = user.Text;
                passwordText = password.Password;
            });

            var tokenRequest = new PasswordTokenRequest()
            {
                Address = $"{webIp}connect/token",

                ClientId = "YOUR_CLIENT_ID",
                ClientSecret = "YOUR_CLIENT_SECRET",
                UserName = username,
                Password = passwordText,
                Scope = "openid profile"
            };



            var response = await client.RequestPasswordTokenAsync(tokenRequest);

            // On error the user first sees a generic message and then one chosen by status code,
            // where 0 means no HTTP response arrived at all. The method then returns without
            // writing the token file, so Next stays disabled.
            if (response.IsError)
            {
                MessageBox.Show("Login failed", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                if (response.HttpStatusCode == HttpStatusCode.Unauthorized)
                {
                    MessageBox.Show("The login failed. Please log in and re-enter the account and password to log in.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (response.HttpStatusCode == 0)
                {
                    MessageBox.Show("Unable to connect to the network.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (response.HttpStatusCode == HttpStatusCode.BadRequest)
                {
                    MessageBox.Show("Username or password is incorrect!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show($"Error! Status code:{(int)response.HttpStatusCode}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return;
            }

            _token = response.AccessToken;
            var programDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            var path = Path.Combine(programDataPath, "Ameba");
            Directory.CreateDirectory(path);

            // Any previous token file is deleted and recreated, so it holds only the latest login.
            var tokenInfo = new FileInfo(Path.Combine(path, "user.token"));
            if (tokenInfo.Exists)
            {
                tokenInfo.Delete();
            }
            using (var fs = tokenInfo.Create())
            using (var bw = new BinaryWriter(fs))
            {
                // BinaryWriter writes the user name and token as length-prefixed strings, then
                // ExpiresIn as a 4-byte integer; a reader must use the same order and types.
                bw.Write(username);
                bw.Write(_token);
                bw.Write(response.ExpiresIn);
            }
            // Disabling the login button prevents a second login, and enabling Next lets the
            // wizard go on to its Rhino checks.
            btn.IsEnabled = false;
            window.next.IsEnabled = true;

            MessageBox.Show($"login successful. {DateTime.Now}", "Successful", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
