/*
 * Lets the user switch auto update on or off. OK writes the choice to the registry at once, and
 * Cancel closes without saving.
 */
using System.Windows;

using ZwUpdateHost.Model;

namespace ZwUpdateHost.View
{
    /// <summary>
    /// SettingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SettingDialog : Window
    {
        public SettingDialog()
        {
            InitializeComponent();
            AutoUpdateCheckBox.IsChecked = SettingRegreditCfg.Instance.AutoUpdate;
        }

        private void OKButtonClick(object sender, RoutedEventArgs e)
        {
            // An indeterminate check box counts as off.
            SettingRegreditCfg.Instance.AutoUpdate = AutoUpdateCheckBox.IsChecked == true;
            SettingRegreditCfg.Instance.SaveSettingRegreditCfg();
            Close();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
