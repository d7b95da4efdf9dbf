/*
 * A modal message window: ShowCustomMessageBox sets the text and shows it, and pressing the left
 * button on the grid drags the window.
 */
using System.Windows;
using System.Windows.Input;

namespace ZwUpdateHost.View
{
    /// <summary>
    /// CustomMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        public CustomMessageBox()
        {
            InitializeComponent();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so presses of other buttons are
            // ignored.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        // 按钮点击逻辑
        private void ConfirmButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // 显示自定义消息框
        public void ShowCustomMessageBox(Window owner, string message)
        {
          
            MessageInfo.Text = message;

            // 检查 owner 是否为 null，防止错误
            if (owner != null && owner.ActualWidth != 0 && owner.ActualHeight != 0)
            {
                Owner = owner; // 设置父窗口
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                // An owner that is null or not yet laid out (zero size) is not used, so the box is
                // centered on the screen.
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // Blocks until the close or confirm button closes the window; a closed window cannot
            // be shown again, so each message needs a new instance.
            ShowDialog(); // 显示模态窗口
        }

    }
}
