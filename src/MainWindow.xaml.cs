/*
 * Hosts the web browser control that shows the page chosen in App. When the window loads, it reads
 * the installed Internet Explorer version from the machine registry. For version 10 or 11, it then
 * writes a browser emulation value for this program's executable under the current user's Internet
 * Explorer keys. Only after that does it attach a scripting helper and navigate to App.naviUri. A
 * text box shows the browser's current address and is toggled from the keyboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Win32;


namespace SYRIVO.Net.Client45
{
    /// <summary>
    /// Interaktionslogik für "MainWindow.xaml"
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        resHlp rHlp = new resHlp();
        public MainWindow()
        {
            InitializeComponent();
            rHlp.do_something_Stupid_so_the_release_optimizer_will_not_throw_you_away();
            // Setup runs in the Loaded handler, after InitializeComponent has created Browser and
            // URLdebuger.
            this.Loaded += MainWindow_Loaded;
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Any registry failure, such as a key that can't be opened for writing, is shown with
            // the full exception text and then passed over, so navigation below still runs.
            try
            {



                // Stays empty if no svcVersion is found, and then no emulation value is written
                // below.
                string value = "";

                // The machine hive is only read, so this part needs no write access.
                Microsoft.Win32.RegistryKey the_right_mashine = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software", false);
                if (the_right_mashine != null)
                {
                    Microsoft.Win32.RegistryKey MicrosoftKey = the_right_mashine.OpenSubKey("Microsoft");

                    if (MicrosoftKey != null)
                    {
                        Microsoft.Win32.RegistryKey IE = MicrosoftKey.OpenSubKey("Internet Explorer");
                        if (IE != null)
                        {
                            object ver = IE.GetValue("svcVersion");
                            if (ver != null)
                            {
                                value = ver.ToString();
                            }
                            IE.Close();
                        }
                        else
                        {
                            // The WOW6432Node copy is tried only when Software\Microsoft has no
                            // Internet Explorer key, and MicrosoftKey is reused for it.
                            MicrosoftKey.Close();
                            MicrosoftKey = the_right_mashine.OpenSubKey("WOW6432Node");
                            if (MicrosoftKey != null)
                            {
                                Microsoft.Win32.RegistryKey Microsoft2 = MicrosoftKey.OpenSubKey("Microsoft");

                                if (Microsoft2 != null)
                                {
                                    Microsoft.Win32.RegistryKey IE2 = Microsoft2.OpenSubKey("Internet Explorer");
                                    if (IE2 != null)
                                    {
                                        object ver2 = IE2.GetValue("svcVersion");
                                        if (ver2 != null)
                                        {
                                            value = ver2.ToString();
                                        }
                                        IE2.Close();
                                    }
                                    Microsoft2.Close();
                                }
                                MicrosoftKey.Close();
                            }
                        }

                        if (MicrosoftKey != null)
                        {
                            MicrosoftKey.Close();
                        }


                    }
                    the_right_mashine.Close();
                }



                // In the current user's hive, Main, FeatureControl and the emulation key are
                // opened writable, and FeatureControl and FEATURE_BROWSER_EMULATION are created
                // when missing; if Software\Microsoft\Internet Explorer or Main is missing,
                // nothing is written.
                Microsoft.Win32.RegistryKey my_stuff = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software");
                if (my_stuff != null)
                {
                    Microsoft.Win32.RegistryKey MicrosoftKey = my_stuff.OpenSubKey("Microsoft");

                    if (MicrosoftKey != null)
                    {
                        Microsoft.Win32.RegistryKey IE = MicrosoftKey.OpenSubKey("Internet Explorer");
                        if (IE != null)
                        {
                            Microsoft.Win32.RegistryKey Main = IE.OpenSubKey("Main", true); // WRITE
                            if (Main != null)
                            {
                                Microsoft.Win32.RegistryKey FeatureControl = Main.OpenSubKey("FeatureControl", true); // WRITE

                                if (FeatureControl == null)
                                {
                                    // The newly created key is closed and then reopened writable
                                    // before it is used.
                                    FeatureControl = Main.CreateSubKey("FeatureControl");
                                    FeatureControl.Close();
                                    FeatureControl = Main.OpenSubKey("FeatureControl", true); // WRITE
                                }
                                if (FeatureControl != null)
                                {
                                    Microsoft.Win32.RegistryKey FEATURE_BROWSER_EMULATION = FeatureControl.OpenSubKey("FEATURE_BROWSER_EMULATION", true);
                                    if (FEATURE_BROWSER_EMULATION == null)
                                    {
                                        FEATURE_BROWSER_EMULATION = FeatureControl.CreateSubKey("FEATURE_BROWSER_EMULATION");
                                    }
                                    if (FEATURE_BROWSER_EMULATION != null)
                                    {
                                        // The value name is this literal file name rather than one
                                        // taken from the running process.
                                        string exe_Name = "SYRIVO.Net.Client45.exe";

                                        // For example a svcVersion starting "11." stores DWORD
                                        // 11000 and one starting "10." stores 10000; any other
                                        // prefix, including an empty string, leaves existing
                                        // values untouched.
                                        if (value.StartsWith("10."))
                                        {
                                            FEATURE_BROWSER_EMULATION.SetValue(exe_Name, (uint)10000, RegistryValueKind.DWord);
                                        }
                                        else if (value.StartsWith("11."))
                                        {
                                            FEATURE_BROWSER_EMULATION.SetValue(exe_Name, (uint)11000, RegistryValueKind.DWord);
                                        }
                                        FEATURE_BROWSER_EMULATION.Close();
                                    }
                                    FeatureControl.Close();
                                }

                                Main.Close();
                            }


                            IE.Close();
                        }


                        MicrosoftKey.Close();
                    }
                    my_stuff.Close();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }





            // Navigation waits until after the registry step, so the emulation value is already
            // written when the browser loads its first page; if naviUri is null, no page is
            // loaded.
            string naviUri = (System.Windows.Application.Current as App).naviUri;

            if (naviUri != null)
            {
                // The helper receives the Browser and is exposed as ObjectForScripting, so script
                // in the loaded page can call its public members.
                ObjectForScriptingHelper obj = new ObjectForScriptingHelper(this.Browser);
                this.Browser.ObjectForScripting = obj;
                this.Browser.Navigating += Browser_Navigating;
                this.Browser.Navigate(naviUri);
            }
        }

        void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
        }

        private void Browser_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Source is read when the update fires, so the box shows the absolute address the
            // browser holds at that moment.
            this.URLdebuger.Text = this.Browser.Source.AbsoluteUri;
        }

        private void Browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Updated again after each completed load, so the box follows navigations made inside
            // the page.
            this.URLdebuger.Text = this.Browser.Source.AbsoluteUri;
        }

        private void Browser_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Ctrl on its own with the Oem4 key toggles the box; if Shift or Alt is also
            // held, the Modifiers comparison fails and nothing changes.
            if (e.Key == Key.Oem4 && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                if (this.URLdebuger.Visibility == Visibility.Collapsed)
                {
                    this.URLdebuger.Visibility = Visibility.Visible;
                }
                else
                {
                    this.URLdebuger.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
