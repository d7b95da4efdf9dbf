/*
 * Runs the download and install steps behind the download panel and exposes their progress, status
 * text and button visibility as bindable properties. StartUpdateEventHandler downloads on a
 * thread-pool task and, on success, records the pending package in the registry and reveals the
 * install and cancel buttons. StartInstall either relaunches the host elevated with its state
 * saved to temp files, or runs setup and shows the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using ZwUpdateHost.Model;
using ZwUpdateHost.ViewModel;

namespace ZwUpdateHost.View
{
    /// <summary>
    /// Bindable state for the download panel: the package download, the install and the buttons
    /// that each step shows.
    /// </summary>
    public class DownloadControlViewModel : ViewModelBase
    {
        /// <summary>
        /// This is raised from the background task when the package download or its hash check
        /// fails, with this view model as the argument.
        /// </summary>
        public event Action<object> DownloadFailedEvent;

        public DownloadControlViewModel(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public int DownloadProgress
        {
            get { return this.downloadProgress; }
            set
            {
                this.downloadProgress = value;
                this.NotifyPropertyChanged("DownloadProgress");
            }
        }

        public string DownloadInfoText
        {
            get { return this.downloadInfoText; }
            set
            {
                this.downloadInfoText = value;
                this.NotifyPropertyChanged("DownloadInfoText");
            }
        }

        public Visibility ConfirmButtonVisibility
        {
            get { return this.confirmButtonVisibility; }
            set
            {
                this.confirmButtonVisibility = value;
                this.NotifyPropertyChanged("ConfirmButtonVisibility");
            }
        }

        public Visibility CancelButtonVisibility
        {
            get { return this.cancelButtonVisibility; }
            set
            {
                this.cancelButtonVisibility = value;
                this.NotifyPropertyChanged("CancelButtonVisibility");
            }
        }

        public Visibility InstallButtonVisibility
        {
            get { return this.installButtonVisibility; }
            set
            {
                this.installButtonVisibility = value;
                this.NotifyPropertyChanged("InstallButtonVisibility");
            }
        }

        public Visibility RestartButtonVisibility
        {
            get { return this.restartButtonVisibility; }
            set
            {
                this.restartButtonVisibility = value;
                this.NotifyPropertyChanged("RestartButtonVisibility");
            }
        }

        public void StartUpdateEventHandler(object obj)
        {
            DownloadInfoText = Text("ID_Info_Downloading");
            Task.Run(() =>
            {
                // The progress callback runs on the download thread and sets DownloadProgress from
                // there.
                if (Service.Instance.DownLoadPackage(progress => DownloadProgress = progress) != Service.DownloadState.DownloadSucceed)
                {
                    DownloadFailedEvent?.Invoke(this);
                    return;
                }
                // The package list goes to the registry before the install buttons show, so
                // GetInstallInfo can find it if this run ends without installing.
                UpdateConfig.Instance.setAutoInstallReg();
                DownloadInfoText = Text("ID_Info_DownloadSucceed");
                InstallButtonVisibility = Visibility.Visible;
                CancelButtonVisibility = Visibility.Visible;
            });
        }

        public void StartInstall()
        {
            // A host already relaunched with /mode restart goes straight to installing, so it
            // never relaunches itself again.
            if (!LocalConfig.Instance.IsRestart &&
                !new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
            {
                // 非管理员：保存配置，以管理员身份重启自身安装
                LocalConfig.Instance.Serialize();
                SettingRegreditCfg.Instance.Serialize();
                UpdateConfig.Instance.Serialize();
                // The three state files just written are there for the Deserialize methods to
                // read. The new copy's Mode comes from this argument, and the runas verb, which
                // needs UseShellExecute, asks Windows for elevation.
                Process.Start(new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "/mode restart")
                {
                    UseShellExecute = true,
                    Verb = "runas"
                });
                // Closing the main window is marshalled to the UI thread through the dispatcher.
                dispatcher.Invoke(() => Application.Current.MainWindow.Close());
                return;
            }
            InstallButtonVisibility = Visibility.Collapsed;
            CancelButtonVisibility = Visibility.Collapsed;
            DownloadInfoText = Text("ID_Info_Installing");
            // Install blocks until setup exits, so the calling thread waits through the whole
            // install.
            if (Service.Instance.Install())
            {
                // The registry record is cleared only on success, so a failed install leaves the
                // package pending.
                UpdateConfig.Instance.clearAutoInstallReg();
                DownloadInfoText = Text("ID_Info_InstallSucceed");
                RestartButtonVisibility = Visibility.Visible;
            }
            else
            {
                DownloadInfoText = Text("ID_Info_InstallFailed");
            }
            // Confirm shows after either outcome.
            ConfirmButtonVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Closes the running CAD after telling the user; true when it still runs.
        /// </summary>
        public bool CheckWhetherTheZWCADExistsAndCloseIt()
        {
            List<int> cadProcessIds;
            if (!ProcessFinder.FindProcessByName(CadExeName, out cadProcessIds))
            {
                return false;
            }
            // The user is told before the CAD processes are ended, and the message box is shown on
            // the UI thread.
            dispatcher.Invoke(() => new CustomMessageBox().ShowCustomMessageBox(Application.Current.MainWindow, Text("ID_Info_CloseCad")));
            ProcessFinder.TerminateProcesses(cadProcessIds);
            // The result is a fresh search after termination, so true means some process survived
            // or a new one started.
            return ProcessFinder.FindProcessByName(CadExeName, out cadProcessIds);
        }

        /// <summary>
        /// The resources are read on the UI thread, as these steps run in the background.
        /// </summary>
        private string Text(string id)
        {
            // Invoke blocks the background step until the UI thread has read the string; when
            // called on the UI thread, it runs at once.
            return dispatcher.Invoke(() => ZwUpdateResourceManager.GetLanguageResource(id));
        }

        /// <summary>
        /// The exe that DownloadControl's RestartButtonClick starts.
        /// </summary>
        private const string CadExeName = "ZWCAD.exe";

        private readonly Dispatcher dispatcher;
        private int downloadProgress = 0;
        private string downloadInfoText = "";
        /// <summary>
        /// All buttons start hidden, and each step shows its own.
        /// </summary>
        private Visibility confirmButtonVisibility = Visibility.Collapsed;
        private Visibility cancelButtonVisibility = Visibility.Collapsed;
        private Visibility installButtonVisibility = Visibility.Collapsed;
        private Visibility restartButtonVisibility = Visibility.Collapsed;
    }
}
