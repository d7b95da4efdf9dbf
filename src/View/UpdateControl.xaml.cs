/*
 * Shows an available update and passes on the user's choice. Update raises StartUpdate, while
 * Later and Ignore save a setting and close the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ZwUpdateHost.Model;

namespace ZwUpdateHost.View
{
    /// <summary>
    /// UpdateControl.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateControl : UserControl
    {
        public event Action<object> StartUpdate;

        public UpdateControl()
        {
            InitializeComponent();
            this.DataContext = new UpdateControlViewModel();
        }

        private void UpdateButtonClick(object sender, RoutedEventArgs e)
        {
            StartUpdate?.Invoke(this);
        }

        private void LaterButtonClick(object sender, RoutedEventArgs e)
        {
            // This postpones for a day, so CheckLazyUpdate stays false until this time passes.
            SettingRegreditCfg.Instance.LazyUpdateTime = DateTime.Now.AddDays(1);
            SettingRegreditCfg.Instance.SaveSettingRegreditCfg();
            Application.Current.MainWindow.Close();
        }

        private void IgnoreButtonClick(object sender, RoutedEventArgs e)
        {
            // Remembers the offered version, so CheckIgnoreVersion is true while the server keeps
            // reporting it.
            SettingRegreditCfg.Instance.IgnoreVersion = UpdateConfig.Instance.DisplayVersion;
            SettingRegreditCfg.Instance.SaveSettingRegreditCfg();
            Application.Current.MainWindow.Close();
        }
    }
}
