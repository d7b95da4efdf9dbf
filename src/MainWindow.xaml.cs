/*
 * Drives the update host's single window. The constructor either shows the settings dialog in
 * Config mode, or runs InitWindow and then Init to act on the LocalConfig mode. InitWindow first
 * tries to relaunch a newer copy of the executable. It then loads configuration, checks the
 * command-line values, applies the language and wires the update, download and checking controls
 * together. CheckConnection asks Service for the update state, posts stored usage data, and then
 * switches the visible control on the UI dispatcher. Named mutexes allow one update or config
 * instance per key, and early exits close the window and return so no later step runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ZwUpdateHost.Model;
using ZwUpdateHost.View;


namespace ZwUpdateHost
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Held for the life of the window so the named mutex created in CheckUpdateAlreadyExist
        /// stays owned by this process; a second process using the same key sees createNew as
        /// false.
        /// </summary>
        private Mutex updateMutex = null;
        /// <summary>
        /// Same role for CheckConfigAlreadyExist, with its own "_config" key so a settings instance
        /// and an update instance do not block each other.
        /// </summary>
        private Mutex configMutex = null;
        /// <summary>
        /// Counts automatic retries after ServerNotFound in CheckConnection; once it exceeds 10 the
        /// error is shown instead, so at most 11 retries follow the first check.
        /// </summary>
        private int RedetectCount = 0;
        public MainWindow()
        {
            // Any exception during startup is only logged, and the window is left in whatever
            // state it had reached.
            try
            {
                Logger.Log("ZwUpdHost.exe start");
                // InitWindow has already closed the window when it returns false, so the
                // constructor just stops here.
                if (!InitWindow())
                {
                    return;
                }

                if (LocalConfig.Instance.Mode == LocalConfig.ModeType.Config)
                {
                    // A second config instance for the same Year finds the mutex already taken and
                    // exits at once.
                    if (!CheckConfigAlreadyExist())
                    {
                        Close();
                        return;
                    }
                    // The settings dialog is modal and topmost; the window closes when it returns,
                    // so Config mode never reaches Init.
                    var dlg = new SettingDialog();
                    dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dlg.Topmost = true;
                    dlg.ShowDialog();
                    Close();
                }
                else
                {
                    Init();
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
            }

        }

        /// <summary>
        /// Keeps the window above others only until the user first switches away; removing the
        /// handler makes this run once.
        /// </summary>
        private void OnFirstDeactivated(object sender, EventArgs e)
        {
            Topmost = false;
            Deactivated -= OnFirstDeactivated;
        }

        /// <summary>
        /// Returns false whenever the window has been closed (self-relaunch, missing restart data,
        /// failed install info or bad parameters). Returns true once the controls are wired and the
        /// window is ready but still hidden.
        /// </summary>
        private bool InitWindow()
        {
            var localConfig = LocalConfig.Instance;
            ///check zwupdHost.exe is new
            try
            {
                // The self-update check is skipped when IsNewSelf is set or there is no XML source
                // URL; the relaunch below appends "/newSelf 1" to the arguments it passes on.
                if (!localConfig.IsNewSelf && !string.IsNullOrEmpty(localConfig.XmlSourceUrl))
                {
                    var State = Model.Service.Instance.CheckConnection();
                    if (Service.CheckState.HasUpdate == State)
                    {
                        // Only the first entry of UpdataInfoDictionary is used, both for this path
                        // and for the expected version.
                        string destinationPath = UpdateConfig.Instance.UpdataInfoDictionary.FirstOrDefault().Value.DestinationPath;
                        // The new executable is expected in a folder named after the destination
                        // file without its extension, e.g. DestinationPath "C:\d\pkg.zip" gives
                        // "C:\d/pkg/ZwUpdHost.exe".
                        string newZwUpdHostPath = Path.GetDirectoryName(destinationPath) + "/" + Path.GetFileNameWithoutExtension(destinationPath) + "/ZwUpdHost.exe";
                        bool newFileExist = false;
                        if (File.Exists(newZwUpdHostPath))
                        {
                            var version = localConfig.GetFileVersion(newZwUpdHostPath);
                            // A copy already on disk counts only if its file version equals the
                            // key of that first entry; otherwise DownLoadSelf is attempted.
                            newFileExist = version == UpdateConfig.Instance.UpdataInfoDictionary.FirstOrDefault().Key;
                        }
                        Logger.Log("self has update");
                        ///Download Self
                        if (newFileExist ||
                            Model.Service.Instance.DownLoadSelf() == Service.DownloadState.DownloadSucceed)
                        {
                            Logger.Log("download self success");
                            ///restart self
                            string[] param = Environment.GetCommandLineArgs();
                            var param_Right = param.Skip(1).ToArray();
                            // Rejoins the arguments after the executable path. One containing a
                            // space is wrapped in quotes with its inner quotes escaped, e.g. x"y z
                            // becomes "x\"y z"; one without a space is passed unchanged.
                            string s_Param = string.Join(" ", param_Right.Select(p => p.Contains(" ") ? "\"" + p.Replace("\"", "\\\"") + "\"" : p));
                            s_Param += " /newSelf 1";

                            ProcessStartInfo processStartInfo = new ProcessStartInfo
                            {
                                FileName = Path.GetDirectoryName(destinationPath) + "/" + Path.GetFileNameWithoutExtension(destinationPath) + "/ZwUpdHost.exe",
                                UseShellExecute = true,                    // 是否使用系统shell启动进程
                                Arguments = s_Param      // 命令行参数
                            };
                            try
                            {
                                Logger.Log("begin start " + processStartInfo.FileName);
                                // Only a non-null process counts as started, and then this window
                                // closes and startup stops. If the start returns null or throws,
                                // startup continues with the running executable.
                                if (Process.Start(processStartInfo) != null)
                                {
                                    Logger.Log("start " + processStartInfo.FileName + " success");
                                    this.Close();
                                    return false;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Log("start " + processStartInfo.FileName + " exception: " + ex.Message);
                            }
                        }
                    }
                }
                else
                {
                    Logger.Log("new Self");
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in the self-update check is logged and startup continues with
                // the current executable.
                Logger.Log("check self update exception :" + ex.Message);
            }

            // Configuration is loaded only after the self-update step, so when a relaunch succeeds
            // this process returns before doing any of it.
            localConfig.GetZaldelixConfig();
            // In restart mode the saved LocalConfig, SettingRegreditCfg and UpdateConfig must all
            // deserialize, or the window closes.
            if (localConfig.IsRestart && !Deserialize())
            {
                //资源丢失，重启模式，直接退出
                Close();
                return false;
            }
            if (localConfig.IsInstall)
            {
                // When install information cannot be read, the auto-install registry entry is
                // cleared before the window closes.
                if (!GetInstallInfo())
                {
                    //clear AutoInstallReg
                    UpdateConfig.Instance.clearAutoInstallReg();
                    Close();
                    return false;
                }
            }
            else
            {
                var state = Model.ServerPipeManager.Instance;
            }
            // Closes the window when required LocalConfig values are missing;
            // CheckCommandLineParam decides which ones are required.
            if (!CheckCommandLineParam())
            {
                Close();
                return false;
            }
            // Applied before InitializeComponent, so the chosen language dictionary is already in
            // front when the window's markup loads.
            Updatelanguage(localConfig.Language);
            InitializeComponent();
            Loaded += (s, e) =>
            {
                Topmost = true;
                Deactivated += OnFirstDeactivated;
            };
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Visibility = Visibility.Hidden;  //默认隐藏窗口，双开进程直接退出

            // Each handler is removed before it is added, so repeated wiring never subscribes it
            // twice.
            UpdateControl.StartUpdate -= StartUpdateEventHandler;
            UpdateControl.StartUpdate += StartUpdateEventHandler;
            // The hard cast throws if DownloadControl's DataContext is not a
            // DownloadControlViewModel, and the constructor's catch then logs it.
            var downloadDataContext = (DownloadControlViewModel)DownloadControl.DataContext;
            UpdateControl.StartUpdate -= downloadDataContext.StartUpdateEventHandler;
            UpdateControl.StartUpdate += downloadDataContext.StartUpdateEventHandler;
            downloadDataContext.DownloadFailedEvent -= DownloadFailedEventHandler;
            downloadDataContext.DownloadFailedEvent += DownloadFailedEventHandler;
            // The redetect button runs CheckConnection on a worker thread; its UI changes go
            // through the dispatcher.
            CheckingControl.RedetectEvent += () => Task.Run(() => CheckConnection());
            // Compact starting height; Init sets 211 for installs and CheckConnection sets 260
            // when an update is found.
            Height = 160;
            CheckingControl.Width = Width;
            return true;
        }

        /// <summary>
        /// Plug-in runs need only Language, Platform and a Mode other than None. Other runs also
        /// need Company, Product, Year and Version. Any empty value fails the check.
        /// </summary>
        private bool CheckCommandLineParam()
        {
            var localConfig = LocalConfig.Instance;
            if (localConfig == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(localConfig.PlugIn))
            {
                if (string.IsNullOrEmpty(localConfig.Language) || string.IsNullOrEmpty(localConfig.Platform)
                    || LocalConfig.Instance.Mode == LocalConfig.ModeType.None)
                {
                    return false;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(localConfig.Company) || string.IsNullOrEmpty(localConfig.Product)
                    || string.IsNullOrEmpty(localConfig.Language) || string.IsNullOrEmpty(localConfig.Year)
                    || string.IsNullOrEmpty(localConfig.Platform) || string.IsNullOrEmpty(localConfig.Version)
                    || LocalConfig.Instance.Mode == LocalConfig.ModeType.None)
                {
                    return false;
                }
            }





            return true;
        }

        /// <summary>
        /// StartUpdate also reaches the download view model's handler, so the download view
        /// replaces the update view as the download begins.
        /// </summary>
        private void StartUpdateEventHandler(object obj)
        {
            UpdateControl.Visibility = Visibility.Hidden;
            DownloadControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Marshalled through Dispatcher.Invoke so it can be raised from any thread. It swaps back
        /// to the checking control and shows the DownLoadError message with the spinner hidden.
        /// </summary>
        private void DownloadFailedEventHandler(object obj)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                DownloadControl.Visibility = Visibility.Hidden;
                CheckingControl.Visibility = Visibility.Visible;
                var checkingControlViewModel = (CheckingControlViewModel)CheckingControl.DataContext;
                checkingControlViewModel.SwitchcheckInfo(Service.CheckState.DownLoadError);
                checkingControlViewModel.CheckVisible = System.Windows.Visibility.Hidden;
                checkingControlViewModel.CheckInfoVisible = System.Windows.Visibility.Visible;
            }));
        }


        /// <summary>
        /// Moves the dictionary whose source is "Resource/&lt;lang&gt;.xaml" to the end of the
        /// merged dictionaries; WPF resolves keys from the last merged dictionary first, so its
        /// strings win. For lang "en" it looks for "Resource/en.xaml", and if none matches nothing
        /// changes.
        /// </summary>
        private void Updatelanguage(string lang)
        {
            List<ResourceDictionary> rd = new List<ResourceDictionary>();
            foreach (ResourceDictionary item in System.Windows.Application.Current.Resources.MergedDictionaries)
            {
                rd.Add(item);
            }
            string requestedCulture = "Resource/" + lang + ".xaml";
            var d = rd.FirstOrDefault(r => r.Source.OriginalString.Equals(requestedCulture));
            if (d != null)
            {
                System.Windows.Application.Current.Resources.MergedDictionaries.Remove(d);
                System.Windows.Application.Current.Resources.MergedDictionaries.Add(d);
            }

        }

        /// <summary>
        /// Acts on the LocalConfig mode after InitWindow; the window stays hidden unless a branch
        /// makes it visible.
        /// </summary>
        private void Init()
        {
            var mode = LocalConfig.Instance.Mode;
            // Another instance already holds the update mutex, so this one exits, showing a
            // message except in Auto mode.
            if (!CheckUpdateAlreadyExist())
            {
                if (LocalConfig.ModeType.Auto != mode)
                {
                    string strInfo = ZwUpdateResourceManager.GetLanguageResource("ID_Info_UpdateRunning");
                    string strTitle = ZwUpdateResourceManager.GetLanguageResource("ID_Title_OnlineUpdate");
                    CustomMessageBox msg = new CustomMessageBox();
                    msg.ShowCustomMessageBox(Application.Current.MainWindow, strInfo);
                }
                Close();
                return;
            }
            switch (mode)
            {
                case LocalConfig.ModeType.None:
                    Close();
                    break;
                case LocalConfig.ModeType.Auto:
                    // Auto mode goes on only if both service checks pass. The connection check
                    // then runs on this thread, so its dispatcher work runs inline before the
                    // state is tested.
                    if (!Model.Service.Instance.CheckAutoUpdate() ||
                        !Model.Service.Instance.CheckLazyUpdate())
                    {
                        Close();
                        return;
                    }
                    var State = CheckConnection();
                    // Even when a result is available, an ignored version closes the window; only
                    // HasUpdate keeps it open and shows it.
                    if (Model.Service.Instance.CheckIgnoreVersion())
                    {
                        Close();
                        return;
                    }
                    if (Service.CheckState.HasUpdate != State)
                    {
                        Close();
                        return;
                    }

                    Visibility = Visibility.Visible;
                    break;
                case LocalConfig.ModeType.Hand:
                    // Hand mode shows the window at once and runs the check on a worker thread, so
                    // the spinner keeps turning in the meantime.
                    Visibility = Visibility.Visible;
                    InitPlugInWindow();
                    Task.Run(() =>
                        {
                            CheckConnection();
                        }
                    );

                    break;
                case LocalConfig.ModeType.Install:
                    var downloadDataContext = DownloadControl.DataContext as DownloadControlViewModel;
                    if (downloadDataContext == null)
                    {
                        Close();
                        return;
                    }
                    // When this returns true the window closes instead of installing.
                    if (downloadDataContext.CheckWhetherTheZWCADExistsAndCloseIt())
                    {
                        Close();
                        return;
                    }
                    // Taller layout for the install view, followed by the same path as Restart
                    // mode.
                    this.Height = 211;
                    Restart();
                    break;
                case LocalConfig.ModeType.Restart:
                    Restart();
                    break;
            }
        }

        /// <summary>
        /// Shows the download control and starts installation on a worker thread. If the
        /// DataContext is not a DownloadControlViewModel, the window is shown but no install
        /// starts.
        /// </summary>
        private void Restart()
        {
            CheckingControl.Visibility = Visibility.Hidden;
            DownloadControl.Visibility = Visibility.Visible;
            Visibility = Visibility.Visible;
            var downloadControlViewModel = DownloadControl.DataContext as DownloadControlViewModel;
            if (downloadControlViewModel == null)
            {
                return;
            }
            Task.Run(() =>
            {
                downloadControlViewModel.StartInstall();
            }
            );
        }

        /// <summary>
        /// Can run on the UI thread (Auto mode) or on a worker (Hand mode, redetect, retries), so
        /// UI changes go through the dispatcher. Returns the raw state so Init can decide whether
        /// to keep the window.
        /// </summary>
        private Service.CheckState CheckConnection()
        {
            var eUpdateState = Model.Service.Instance.CheckConnection();
            if (Service.CheckState.NoUpdate == eUpdateState)
            {
                // NoUpdate makes the element named Close visible so the user can dismiss the
                // window.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Close.Visibility = Visibility.Visible;
                });
            }
            //上传行为数据
            PostUploadInfo();


            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
               {
                   switch (eUpdateState)
                   {
                       case Service.CheckState.HasUpdate:
                           // Enlarged so the release notes fit.
                           Height = 260;
                           CheckingControl.Visibility = Visibility.Hidden;
                           UpdateControl.Visibility = Visibility.Visible;
                           var updateControlViewModel = (UpdateControlViewModel)UpdateControl.DataContext;
                           string str = ZwUpdateResourceManager.GetLanguageResource("ID_Label_FindNewVersion");
                           // The displayed text is the localized new-version label followed by
                           // DisplayVersion.
                           updateControlViewModel.VersionNumber = str + UpdateConfig.Instance.DisplayVersion;
                           int index = 0;
                           foreach (var item in UpdateConfig.Instance.UpdataInfoDictionary)
                           {
                               index++;
                               // Each Content uses '^' as its line marker. A leading '^' is
                               // dropped, existing CRLFs are removed, the remaining '^' become
                               // CRLF and the literal text \U+2022 becomes a bullet; e.g. "^Fix
                               // A^Fix B" gives "Fix A", CRLF, "Fix B".
                               StringBuilder sb = new StringBuilder(item.Value.Content);
                               if (sb.Length != 0)
                               {
                                   if (sb[0] == '^')
                                   {
                                       sb.Remove(0, 1);
                                   }
                                   sb.Replace("\r\n", "");
                                   sb.Replace("^", "\r\n");
                                   sb.Replace("\\U+2022", "•");
                               }
                               updateControlViewModel.VersionInfo += sb.ToString();
                               // The separator goes between entries only; with three entries it is
                               // added after the first and the second.
                               if (index < UpdateConfig.Instance.UpdataInfoDictionary.Count())
                               {
                                   updateControlViewModel.VersionInfo += "\n\n-------------------------------------------------------------------\n\n";
                               }
                           }
                           break;
                       case Service.CheckState.ServerNotFound:
                           // After more than 10 retries the ServerNotFound message and the Close
                           // element are shown; until then another check is queued on a worker
                           // thread.
                           if (RedetectCount > 10)
                           {
                               var checkingControlViewModel = (CheckingControlViewModel)CheckingControl.DataContext;
                               checkingControlViewModel.SwitchcheckInfo(eUpdateState);
                               checkingControlViewModel.CheckVisible = System.Windows.Visibility.Hidden;
                               checkingControlViewModel.CheckInfoVisible = System.Windows.Visibility.Visible;

                               Application.Current.Dispatcher.Invoke(() =>
                               {
                                   Close.Visibility = Visibility.Visible;
                               });
                           }
                           else
                           {
                               RedetectCount++;
                               Task.Run(() =>
                                {
                                   CheckConnection();
                               }
                                );
                           }
                           break;
                       // These states stop the spinner and show the matching message; for NoUpdate
                       // the Close element was already made visible above.
                       case Service.CheckState.NoUpdate:
                       case Service.CheckState.InternetError:
                       case Service.CheckState.DownLoadError:

                           {
                               var checkingControlViewModel = (CheckingControlViewModel)CheckingControl.DataContext;
                               checkingControlViewModel.SwitchcheckInfo(eUpdateState);
                               checkingControlViewModel.CheckVisible = System.Windows.Visibility.Hidden;
                               checkingControlViewModel.CheckInfoVisible = System.Windows.Visibility.Visible;
                           }
                           break;
                       default:
                           break;
                   }
               }));
            return eUpdateState;
        }

        /// <summary>
        /// Loads the three stored configurations in order and stops at the first that fails.
        /// </summary>
        private bool Deserialize()
        {
            if (!LocalConfig.Instance.Deserialize())
            {
                return false;
            }
            if (!SettingRegreditCfg.Instance.Deserialize())
            {
                return false;
            }
            if (!UpdateConfig.Instance.Deserialize())
            {
                return false;
            }

            return true;
        }

        private bool GetInstallInfo()
        {
            return UpdateConfig.Instance.GetInstallInfo();
        }

        /// <summary>
        /// Restart runs skip the single-instance check. The key is "&lt;PlugIn&gt;_update" when a
        /// plug-in is named, otherwise "&lt;Year&gt;_update", e.g. plug-in "Foo" gives
        /// "Foo_update". createNew false means another process already holds that name.
        /// </summary>
        private bool CheckUpdateAlreadyExist()
        {
            if (LocalConfig.Instance.IsRestart) { return true; }

            string uniqueID = string.Empty;
            if (!string.IsNullOrEmpty(LocalConfig.Instance.PlugIn))
            {
                uniqueID = LocalConfig.Instance.PlugIn + "_update";
            }
            else
            {
                uniqueID = LocalConfig.Instance.Year + "_update";
            }
            bool createNew;
            // With initiallyOwned true the creating process owns the mutex, and the field keeps it
            // reachable.
            updateMutex = new Mutex(true, uniqueID, out createNew);

            if (!createNew)
            {
                return createNew;
            }


            return true;
        }

        /// <summary>
        /// Same pattern with the key "&lt;Year&gt;_config", used for settings mode.
        /// </summary>
        private bool CheckConfigAlreadyExist()
        {
            string uniqueID = LocalConfig.Instance.Year + "_config";
            bool createNew;
            configMutex = new Mutex(true, uniqueID, out createNew);

            if (!createNew)
            {
                return createNew;
            }


            return true;
        }
        /// <summary>
        /// Plug-in updates hide the ignore-update button.
        /// </summary>
        private void InitPlugInWindow()
        {
            if (string.IsNullOrEmpty(LocalConfig.Instance.PlugIn))
            {
                return;
            }
            var updateControlViewModel = (UpdateControlViewModel)UpdateControl.DataContext;
            if (updateControlViewModel != null)
            {
                updateControlViewModel.IgnoreUpdateButtonVisibility = System.Windows.Visibility.Hidden;
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            // Settings are reloaded before the modal dialog opens over this window.
            SettingRegreditCfg.Instance.LoadSettingRegreditCfg();
            var dlg = new SettingDialog();
            dlg.Owner = this;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.ShowDialog();
        }

        /// <summary>
        /// DragMove is only valid while the left button is down, hence the check; it lets the
        /// window be dragged by this grid.
        /// </summary>
        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        /// <summary>
        /// Runs only once UpdateConfig is initialized. Stored data older than 30 whole days is
        /// discarded; otherwise it is serialized to JSON, encrypted and sent.
        /// </summary>
        private void PostUploadInfo()
        {
            if (Model.Service.Instance.UpdateConfigInited)
            {
                var uploadInfo = UploadInfoOperator.Instance.UpLoadInfo;
                if (uploadInfo != null &&
                   (uploadInfo.date != null))
                {
                    // Days counts whole days, so 31 days and 2 hours gives 31 and the data is
                    // discarded, while exactly 30 is still sent.
                    int day = DateTime.Now.Subtract(uploadInfo.date).Days;

                    //pass if overtime
                    if (day > 30)
                    {
                        UploadInfoOperator.Instance.SetUpLoadInfo(string.Empty);
                        return;
                    }

                    //encryt and upload
                    string postInfo = uploadInfo.ToJson();

                    // The password and salt are passed with the JSON to UploadInfo.Encrypt.
                    string password = "YOUR_UPLOAD_PASSWORD";
                    string salt = "YOUR_UPLOAD_SALT";

                    string ReqInfo = UploadInfo.Encrypt(postInfo, password, salt);
                    string uploadUrl = UpdateConfig.Instance.UpLoadInfoUrl;
                    // If sending fails, the encrypted text is stored through SetUpLoadInfo. If
                    // sending succeeds, or the URL is empty and nothing is sent, the stored data
                    // is cleared.
                    if (uploadUrl != string.Empty && !Download.SendUpdateInfo(uploadUrl, ReqInfo))
                    {
                        UploadInfoOperator.Instance.SetUpLoadInfo(ReqInfo);
                    }
                    else
                    {
                        //clear memory uploadinfo
                        UploadInfoOperator.Instance.SetUpLoadInfo(string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the rounded clip matched to the grid's size on every resize, with a corner radius
        /// of 10 on both axes.
        /// </summary>
        private void windowGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ClipRectangleGeometry.Rect = new Rect(0, 0, windowGrid.ActualWidth, windowGrid.ActualHeight);
            ClipRectangleGeometry.RadiusX = 10;
            ClipRectangleGeometry.RadiusY = 10;
        }
    }
}
