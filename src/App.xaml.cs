/*
 * Picks the page the embedded browser opens at startup and, optionally, packs a file's text into a
 * JSON string. With a first command-line argument, that argument is rewritten into a URL. Without
 * one, a fixed server page is used and a version file is fetched in the background; its completion
 * handler opens a download page and ends the process when the listed version differs from the
 * expected one. A second argument names a file whose text becomes Base64 inside
 * StartUpFilePath_Data, and MainWindow reads naviUri when it loads.
 */
using System;
using System.Data;
using System.Text;
using System.Windows;
using Newtonsoft.Json.Linq;



namespace SYRIVO.Net.Client45
{
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App : System.Windows.Application
    {


        /// <summary>
        /// Stays empty unless a second command-line argument is given; then it holds that argument
        /// with surrounding spaces and quotes trimmed.
        /// </summary>
        public string StartUpFilePath = "";
        /// <summary>
        /// Stays empty unless the file named by the second argument exists; then it holds a JSON
        /// object string that carries the file's text as Base64.
        /// </summary>
        public string StartUpFilePath_Data = "";
        /// <summary>
        /// Set on both branches of OnStartup, either from the first argument or to the fixed pad
        /// page on the server.
        /// </summary>
        internal string naviUri;


        private string Server
        {
            get
            {
                return "https://test.portal.example";
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (e.Args.Length != 0)
            {
                this.naviUri = e.Args[0]; this.naviUri = this.naviUri.Replace("http:\\\\", "http://");
                this.naviUri = this.naviUri.Replace("https:\\\\", "https://");
                this.naviUri = this.naviUri.Replace("http:\\", "http://");
                this.naviUri = this.naviUri.Replace("https:\\", "https://");
                this.naviUri = this.naviUri.Replace("\\", "/");
                // Trimming comes last, so quotes the shell left around the argument are removed
                // from the rewritten URL.
                this.naviUri = this.naviUri.Trim(' ', '"');
            }
            else
            {
                // The pad page is opened right away; the version check below runs in the
                // background and can end the process later.
                this.naviUri = Server + "/modul_bttouch/sv/s.svc/r?r=pad.html&f=OsW";
                System.Net.WebClient cl = new System.Net.WebClient();
                try
                {
                    cl.DownloadStringAsync(new Uri(Server + "/modul_bttouch/rest/bttouch/Version.json"));
                    cl.DownloadStringCompleted += Cl_DownloadStringCompleted;

                }
                catch (System.Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Fehler beim Download der VersionsInfo", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

            }
            // Handled on its own, whichever branch set naviUri.
            if (e.Args.Length > 1)
            {
                this.StartUpFilePath = e.Args[1];
                this.StartUpFilePath = this.StartUpFilePath.Trim(' ', '"');
                if (System.IO.File.Exists(this.StartUpFilePath))
                {
                    // Read with the system's default encoding and re-encoded as UTF-8 before
                    // Base64, so the JSON string holds only Base64 characters and needs no
                    // escaping.
                    var rd = new System.IO.StreamReader(this.StartUpFilePath, Encoding.Default);
                    this.StartUpFilePath_Data = rd.ReadToEnd();
                    rd.Close();

                    this.StartUpFilePath_Data = "{\"module\":\"HG\"," +
                                                    "\"iData\":\"" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(this.StartUpFilePath_Data)) + "\"," +
                                                    "\"flag\":\"hostGesundheit\"" +
                                                    "}";
                }
            }


        }

        private void Cl_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            // Stays "0.0.0" when no entry named CalneDexWIN is found, and that default also counts
            // as a mismatch below.
            string _Version = "0.0.0";
            if (e.Error == null)
            {

                var obj = Newtonsoft.Json.JsonConvert.DeserializeObject(e.Result);
                if (obj is JContainer)
                {
                    // Walks the top-level children as JObjects and stops at the first child that
                    // isn't one, so only a JSON array of objects yields entries; if several match,
                    // the last one's version wins.
                    for (JObject o = (obj as JContainer).First as JObject; o != null; o = o.Next as JObject)
                    {
                        JToken t = null;
                        o.TryGetValue("name", out t);
                        if ((t as JValue).Value as string == "CalneDexWIN")
                        {
                            o.TryGetValue("version", out t);
                            _Version = (t as JValue).Value as string;
                        }
                    }
                }

                // Any version other than exactly "0.1.0" opens the download page through the
                // shell, shows a notice and kills the current process once the notice is
                // dismissed.
                if (_Version != "0.1.0")
                {
                    System.Diagnostics.Process browser = new System.Diagnostics.Process();
                    browser.StartInfo.FileName = Server + "/modul_bttouch/rest/bttouch/index.html";
                    browser.StartInfo.UseShellExecute = true;
                    browser.Start();
                    System.Windows.MessageBox.Show("Ihr Client ist veraltet. Es wird nun eine Seite geöffnet auf der Sie eine aktuellen Client für Windows herunter laden können", "Client zu alt", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
            }
            else
            {
                // On a download error the user only sees the message and the client keeps running
                // with the already chosen page.
                System.Windows.MessageBox.Show(e.Error.Message, "Fehler beim Download der VersionsInfo", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
