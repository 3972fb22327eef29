/*
 * Starts the pack manager elevated and picks its first window from the command line. Without
 * administrator rights it relaunches itself through the elevation prompt. With them, "-i" and five
 * values open the download window for a repository pack, a path to an existing file opens the
 * download window for that file, and anything else opens the main window. Only the main-window
 * path runs the single-instance check, where a named mutex detects an earlier instance and a named
 * event asks that instance to come forward. PackName, baseUri and isDownloadAndInstallAction are
 * set here and read later by the DownloadWindow constructor.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Threading;

namespace PackManager
{
    using TeltarexPackManagerWrapper;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        // Just 2 random constants. Can be whatever you want (ie new Guid)
        private const string UniqueEventName = "{C240A543-FB9C-4645-BDA3-241D640183E6}";
        private const string UniqueMutexName = "{55ACEEC0-8C2F-46B4-928F-7F90D928F280}";

        private EventWaitHandle eventWaitHandle;
        private Mutex mutex;
        /// <summary>
        /// File name of the pack to download in the "-i" flow, or the local pack path otherwise;
        /// DownloadWindow reads it when it is constructed.
        /// </summary>
        public string PackName;
        public Uri baseUri;
        public bool isDownloadAndInstallAction;

        /// <summary>
        /// Single Instance of Pack manager
        /// </summary>
        void SingleInstanceStartup()
        {
            // get the mutex
            bool onlyInstance;
            // onlyInstance is true when this call created the named mutex, and false when another
            // process already had it.
            mutex = new Mutex(true, UniqueMutexName, out onlyInstance);

            // create the EventWaitHandle
            eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, UniqueEventName);

            GC.KeepAlive(mutex);

            if (onlyInstance)
            {
                // Spawn a thread which will be waiting for our event
                Thread thread = new Thread(() =>
                {
                    // WaitOne blocks until a later instance calls Set, and the auto-reset mode
                    // releases this thread once per Set. The window work is marshalled to the UI
                    // thread with BeginInvoke because MainWindow belongs to that thread.
                    while (eventWaitHandle.WaitOne())
                        Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            // here you can do whatever you want. We bring our main window to front:
                            ((MainWindow)Current.MainWindow).BringToForeground();
                        }));
                });

                // A background thread, so this never-ending wait does not keep the process alive
                // at exit.
                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                // The event is signaled when another process calls the EventWaitHandle.Set
                eventWaitHandle.Set();

                // kill this process (shut it down like nothing happened)
                Shutdown();
            }
        }

        /// <summary>
        /// Checks the current token; under UAC an unelevated administrator normally reports false,
        /// which is what sends OnStartup into the relaunch.
        /// </summary>
        public static bool IsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
        /// <summary>
        /// The "runas" verb triggers the elevation prompt. This process shuts down whether or not
        /// the elevated one starts, for example when the prompt is declined.
        /// </summary>
        public void StartAsAdmin(string[] args = null)
        {
            //then restart and tell that we have shell execute privileges
            try
            {
                var startInfo = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName)
                {
                    Verb = "runas"
                };
                if (args != null)
                {
                    if (args.Length == 1)
                    {
                        // A single argument is taken as a file path and made absolute, so the
                        // elevated process still finds it if its working directory differs. The
                        // quotes keep a path with spaces as one argument.
                        var localPath = new Uri(Path.GetFullPath(args[0])).LocalPath;
                        localPath = "\"" + localPath + "\"";
                        startInfo.Arguments = localPath;
                    }
                    else
                    {
                        // Each of several arguments is quoted and joined by spaces, e.g. -i, fam,
                        // 42 become "-i" "fam" "42", so the elevated copy receives the "-i" form
                        // unchanged.
                        startInfo.Arguments = string.Join(" ", args.Select(arg => "\"" + arg + "\""));
                    }
                }
                Process.Start(startInfo);
                Current.Shutdown();
            }
            catch (Win32Exception)
            {
                Current.Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "PackManager");
                Current.Shutdown();
            }
        }

        /// <summary>
        /// base.OnStartup is not called, so the Startup event is not raised; the StartupUri chosen
        /// here is used after this method returns.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            if (!IsAdministrator())
            {
                StartAsAdmin(e.Args);
                return;
            }
            StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
            bool checkSingleInstance = true;

            if ((e.Args != null) && (e.Args.Length > 0))
            {
                var args0 = e.Args[0];
                if (args0 == "-i")
                {
                    isDownloadAndInstallAction = true;
                    var args = e.Args;
                    // Expected layout is -i, family, family id, version, coded version, device
                    // name; any other count ends the process with exit code -1.
                    if (args.Length != 6)
                    {
                        MessageBox.Show("Unable to install pack", "PackManager");
                        Environment.Exit(-1);
                        return;
                    }

                    var family = args[1];
                    var family_id = args[2];
                    string versionNum = args[3];
                    string versionCodedNum = args[4];
                    string deviceName = args[5];

                    // Differing version and coded version values mark the coded flow, which also
                    // requires the named device to exist in that pack.
                    bool isPackVersionCodedFlow = (versionNum != versionCodedNum);
                    // Example: family "F", family id "Id" and version "1.2" give
                    // "Id.F.1.2.atpack".
                    PackName = string.Format("{0}.{1}.{2}.atpack", family_id, family, versionNum);

                    this.baseUri = new Uri(PackWrapperInstanceManager.RepoProvider.GetAtPackProperties(PackProperties.BASEURL));

                    if (isPackVersionCodedFlow == true)
                    {
                        bool pass = false;
                        foreach (var dev in PackWrapperInstanceManager.DeviceProvider.getDeviceList(family, versionNum, family_id))
                        {
                            if (dev.Name == deviceName)
                            {
                                pass = true;
                                break;
                            }
                        }
                        if(pass == false)
                        {
                            MessageBox.Show(string.Format("Failed to install pack,device({0}) not found in the selected pack", deviceName));
                            Environment.Exit(-1);
                            return;
                        }
                    }
                    // Download windows skip the single-instance check, so they can run next to an
                    // already open main window.
                    checkSingleInstance = false;
                    StartupUri = new Uri("DownloadWindow.xaml", UriKind.Relative);
                }
                else
                {
                    // GetPath returns null unless the first argument names an existing file, and
                    // null leaves StartupUri on MainWindow.xaml.
                    this.PackName = GetPath(e);
                    if (this.PackName != null)
                    {
                        checkSingleInstance = false;
                        StartupUri = new Uri("DownloadWindow.xaml", UriKind.Relative);
                    }
                }
            }

            if (checkSingleInstance)
            {
                SingleInstanceStartup();
            }
        }

        /// <summary>
        /// Called only when Args has at least one entry. For a network-deployed app the path comes
        /// from the first activation-data entry, converted from URI form to a local path and
        /// quoted. Otherwise the first argument is returned as given, and any exception is shown
        /// and treated as no path.
        /// </summary>
        private static string GetPath (StartupEventArgs e)
        {
            try
            {
                if (File.Exists(e.Args[0]) == false)
                {
                    return null;
                }

                if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                {
                    if (AppDomain.CurrentDomain.SetupInformation.ActivationArguments == null)
                        return null;

                    var activationData = AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData;

                    if ((activationData == null) || (activationData.Length == 0))
                    {
                        return null;
                    }

                    var localPath = new Uri(activationData[0]).LocalPath;
                    localPath = "\"" + localPath + "\"";
                    return localPath;
                }
                else
                {
                    if (e.Args.Length != 0)
                    {
                        return e.Args[0];
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
        }
    }
}
