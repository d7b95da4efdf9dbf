/*
 * Code-behind for the download view: it builds its view model on the control's dispatcher and
 * binds it as DataContext. The install button checks free disk space on the UI thread and shows a
 * modal message if space is short; otherwise it runs the view model's process check and install on
 * a worker task, guarded by a flag against repeated clicks. The restart button launches the
 * executable from the registered location with the configured arguments and then closes the main
 * window.
 */
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using ZwUpdateHost.Model;
using ZwUpdateHost.ViewModel;
using System.Diagnostics;

namespace ZwUpdateHost.View
{
    /// <summary>
    /// DownloadControl.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadControl : UserControl
    {
        /// <summary>
        /// 512 * 1024 * 1024 = 536,870,912 bytes; the cast makes the multiplication run in long.
        /// </summary>
        long MinDiskSpaceForInstall = (long)512 * 1024 * 1024; // 0.5GB
        public DownloadControl()
        {
            InitializeComponent();

            downloadControlViewModel = new DownloadControlViewModel(this.Dispatcher);
            this.DataContext = downloadControlViewModel;
        }

        /// <summary>
        /// Set on the UI thread before the task starts and cleared in the task's finally block, so
        /// clicks during an install return at once, and the flag is cleared even when the install
        /// throws or is skipped.
        /// </summary>
        bool bIsTaskRunning = false;

        public DownloadControlViewModel downloadControlViewModel = null;



        private void ConfirmButtonClick(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Close();

        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Close();
        }

        private void InstallButtonClick(object sender, RoutedEventArgs e)
        {
            if (bIsTaskRunning) return;
            if (!ZwPreInstallValidator.VerifyDiskSpaceBeforeInstall(LocalConfig.Instance.InstallationDirectory,MinDiskSpaceForInstall))
            {
                // 空间不足不继续往下执行，报错退出
                string sInfo = string.Format(ZwUpdateResourceManager.GetLanguageResource("ID_Info_Insufficient_Disk_Space"), ZwPreInstallValidator.GetDriveName(LocalConfig.Instance.InstallationDirectory));
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(
                       () =>
                       {
                           CustomMessageBox customMessageBox = new CustomMessageBox();
                           customMessageBox.ShowCustomMessageBox(Application.Current.MainWindow, sInfo);
                       }));
                return;
            }
            bIsTaskRunning = true;
            Task.Run(() =>
            {
                try
                {
                    // When this returns true the install is skipped; the finally block still
                    // clears the flag so the button works again.
                    if (downloadControlViewModel.CheckWhetherTheZWCADExistsAndCloseIt()) return;

                    downloadControlViewModel.StartInstall();
                }
                finally
                {
                    bIsTaskRunning = false;
                }
            });
        }
        private void RestartButtonClick(object sender, RoutedEventArgs e)
        {
            string sCadPath = SettingRegreditCfg.Instance.GetZWCADLocation();
            // Plain concatenation, so the registered location must already end with a path
            // separator for both paths to resolve.
            string sFilePath = sCadPath + "ZWCAD.exe";
            string sWorkingDir = sCadPath + "UserDataCache\\";
            ProcessStartInfo processStartInfo = new ProcessStartInfo
            {
                FileName = sFilePath,
                UseShellExecute = true,
                WorkingDirectory = sWorkingDir, 
                // 启动参数
                Arguments = LocalConfig.Instance.CadStartPar

            };

            try
            {

                // 启动进程
                Process.Start(processStartInfo);
               
            }
            catch
            {
                // 恢复流程需要继续执行，这里忽略启动的异常
            }

            // 退出host
            Application.Current.MainWindow.Close();
        }

    }
}
