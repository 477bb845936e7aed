/*
 * Drives a WPF form that posts a chosen SOAP envelope file to an endpoint with a client
 * certificate and shows the reply. Field values are loaded from application settings when the
 * window is built and written back when it closes, so paths and endpoint survive restarts. Button
 * handlers pick files through dialogs that start in the folder of the current path. SendRequest
 * builds a SoapRequest, and the other handlers copy or save the response text. Each outcome is
 * reported in the status bar, and send failures appear in a message box.
 */
using System;
using System.IO;
using System.Media;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using EdecBeispielClient.Properties;
using Microsoft.Win32;

namespace EdecBeispielClient
{
    public partial class MainWindow
    {
        private const string XmlOpenFileDialogTitle = "Select XMl file";
        private const string XmlSaveFileDialogTitle = "Save soap response as";
        private const string XmlFileDialogDefaultExt = ".xml";
        private const string XmlFileDialogFilter = "Xml Files|*.xml|All Files|*.*";

        private const string CertOpenFileDialogTitle = "Select certificate";
        private const string CertOpenFileDialogDefaultExt = ".pem";
        private const string CertOpenFileDialogFilter = "Certificates|*.pem;*.p12|All Files|*.*";

        public MainWindow()
        {
            InitializeComponent();
            // Must follow InitializeComponent, since it writes into the text boxes that call
            // creates.
            InitializeWpfComponents();

            // Settings are saved on every close, including when the window is closed without
            // sending anything.
            Closing += (s, e) => SaveSettings();
        }

        private void SelectSoapEnvelopePath(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = GetXmlOpenFileDialog();

            // ShowDialog returns a nullable bool; a null result is treated like Cancel, leaving
            // the box unchanged.
            if (dialog.ShowDialog() ?? false)
            {
                soapEnvBox.Text = dialog.FileName;
                UpdateStatusBar("Soap envelope changed");
            }
        }

        private void SelectCertificatePath(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = GetCertOpenFileDialog();

            if (dialog.ShowDialog() ?? false)
            {
                certBox.Text = dialog.FileName;
                UpdateStatusBar("Certificate changed");
            }
        }

        private void SendRequest(object sender, RoutedEventArgs e)
        {
            var uri = endpointBox.Text;
            var soapEnvPath = soapEnvBox.Text;
            var certPath = certBox.Text;

            try
            {
                // Both checks throw into the catch below, so a missing file shows as a message box
                // before the certificate loader or the request is reached.
                if (!File.Exists(soapEnvPath))
                    throw new Exception("Soap envelope not found");

                if (!File.Exists(certPath))
                    throw new Exception("Certificate file not found");

                // The password box text unlocks the certificate file; a wrong password or
                // unreadable file throws and lands in the same message box. The certificate is
                // disposed only after the synchronous request has returned.
                using (var certificate = new X509Certificate2(certPath, pwBox.Password))
                {
                    var request = new SoapRequest(uri, soapEnvPath, certificate);
                    responseOutputTextBox.Text = request.Request();
                    UpdateStatusBar("Soap request sent");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Request failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void CopyResponseToClipboard(object sender, RoutedEventArgs e)
        {
            string text = responseOutputTextBox.Text;

            // Whitespace-only text counts as empty, so nothing is put on the clipboard and a
            // warning sound plays instead.
            if (string.IsNullOrWhiteSpace(text))
            {
                SystemSounds.Exclamation.Play();
                UpdateStatusBar("Cannot copy empty response. Send a request");
                return;
            }

            System.Windows.Forms.Clipboard.SetText(text);
            UpdateStatusBar($"Copied soap response to clipboard ({text.Length} characters)");
        }

        private void SaveResponseToFile(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = GetXmlSaveFileDialog();

            if (dialog.ShowDialog() ?? false)
            {
                // Writes the text box contents as they are, overwriting an existing file; an empty
                // response produces an empty file.
                File.WriteAllText(dialog.FileName, responseOutputTextBox.Text);
                UpdateStatusBar($"Soap response saved to {dialog.FileName}");
            }
        }

        private void InitializeWpfComponents()
        {
            soapEnvBox.Text = Settings.Default.fileToSend;
            endpointBox.Text = Settings.Default.edecEndpoint;
            // Only the certificate path is checked on load: a stale certificate path is dropped,
            // while the envelope and endpoint values are restored even if they no longer exist.
            certBox.Text = File.Exists(Settings.Default.certificateLocation)
                           ? Settings.Default.certificateLocation
                           : "";
        }

        private void SaveSettings()
        {
            Settings.Default.fileToSend = soapEnvBox.Text;
            Settings.Default.edecEndpoint = endpointBox.Text;
            Settings.Default.certificateLocation = certBox.Text;
            Settings.Default.Save();
        }

        /// <summary>
        /// Called with no argument, it clears the status bar.
        /// </summary>
        private void UpdateStatusBar(string text = "")
        {
            statusBarTextBlock.Text = text;
        }

        private OpenFileDialog GetXmlOpenFileDialog()
        {
            // Opens in the folder of the current envelope path, e.g. C:\data\env.xml gives
            // C:\data; an empty box yields null, leaving the folder choice to the dialog.
            return new OpenFileDialog
            {
                Title = XmlOpenFileDialogTitle,
                DefaultExt = XmlFileDialogDefaultExt,
                InitialDirectory = string.IsNullOrWhiteSpace(soapEnvBox.Text)
                                   ? null
                                   : Path.GetDirectoryName(soapEnvBox.Text),
                Filter = XmlFileDialogFilter
            };
        }

        private OpenFileDialog GetCertOpenFileDialog()
        {
            return new OpenFileDialog
            {
                Title = CertOpenFileDialogTitle,
                InitialDirectory = string.IsNullOrWhiteSpace(certBox.Text)
                                   ? null
                                   : Path.GetDirectoryName(certBox.Text),
                DefaultExt = CertOpenFileDialogDefaultExt,
                Filter = CertOpenFileDialogFilter,
            };
        }

        private SaveFileDialog GetXmlSaveFileDialog()
        {
            return new SaveFileDialog
            {
                Title = XmlSaveFileDialogTitle,
                DefaultExt = XmlFileDialogDefaultExt,
                Filter = XmlFileDialogFilter
            };
        }

        private static readonly string[] DefaultSoapActions =
        {
            "goodsDeclarations",
            "selectionAndTransit",
            "receiptRequest",
        };
    }
}
