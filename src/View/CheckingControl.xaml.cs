/*
 * Shows a spinner while the update check runs and reports when the user asks for a retry. A
 * DispatcherTimer turns the SpinnerRotate transform, and nine ellipses are placed on a circle when
 * the control loads. The timer starts in the constructor, starts or stops as visibility changes,
 * and stops on unload. The DataContext is the control's own CheckingControlViewModel, whose
 * visibility flags MainWindow also sets. MainWindow handles RedetectEvent by running
 * CheckConnection again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using ZwUpdateHost.Model;

namespace ZwUpdateHost.View
{
    /// <summary>
    /// CheckingControl.xaml 的交互逻辑
    /// </summary>
    public partial class CheckingControl : UserControl
    {
        /// <summary>
        /// ContextIdle priority lets ticks wait behind layout and input work; ticks come every 75
        /// ms.
        /// </summary>
        private DispatcherTimer animationTimer;
        /// <summary>
        /// Raised after the redetect button switches the view back to the spinner.
        /// </summary>
        public event Action RedetectEvent;
        public CheckingControlViewModel checkingControlViewModel = new CheckingControlViewModel();
        public CheckingControl()
        {
            this.InitializeComponent();
            this.DataContext = checkingControlViewModel;   
            animationTimer = new DispatcherTimer(
               DispatcherPriority.ContextIdle,
               this.Dispatcher);
            animationTimer.Interval = new TimeSpan(0, 0, 0, 0, 75);
            Start();
        }

        public void Start()
        {
            // Each call adds the tick handler, and Stop removes it.
            animationTimer.Tick += HandleAnimationTick;
            animationTimer.Start();
        }

        private void Stop()
        {
            animationTimer.Stop();
            // Stop also clears any application-wide cursor override.
            System.Windows.Input.Mouse.OverrideCursor = null;
            animationTimer.Tick -= HandleAnimationTick;
        }

        private void HandleAnimationTick(object sender, EventArgs e)
        {
            // At 36 degrees per tick a full turn takes 10 ticks, about 750 ms at 75 ms each; the
            // modulo keeps Angle between 0 and 324.
            SpinnerRotate.Angle = (SpinnerRotate.Angle + 36) % 360;
        }

        /// <summary>
        /// Places C0 to C8 at successive angles, step radians apart, starting from Math.PI.
        /// </summary>
        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            SetPosition(C0, Math.PI, 0, 0.6283185307179586);
            SetPosition(C1, Math.PI, 1, 0.6283185307179586);
            SetPosition(C2, Math.PI, 2, 0.6283185307179586);
            SetPosition(C3, Math.PI, 3, 0.6283185307179586);
            SetPosition(C4, Math.PI, 4, 0.6283185307179586);
            SetPosition(C5, Math.PI, 5, 0.6283185307179586);
            SetPosition(C6, Math.PI, 6, 0.6283185307179586);
            SetPosition(C7, Math.PI, 7, 0.6283185307179586);
            SetPosition(C8, Math.PI, 8, 0.6283185307179586);

        }

        /// <summary>
        /// Puts the ellipse on a circle of radius 17 centred at (17,17): Left = 17 + 17·sin(a) and
        /// Top = 17 + 17·cos(a), where a = offset + posOffSet·step. For C0, a = π, so Left is 17
        /// and Top is 0.
        /// </summary>
        private void SetPosition(Ellipse ellipse, double offset, double posOffSet, double step)
        {
            ellipse.SetValue(Canvas.LeftProperty, 17 + 
                (Math.Sin(offset + posOffSet * step) * 17) );
            ellipse.SetValue(Canvas.TopProperty, 17 + 
                (Math.Cos(offset + posOffSet * step)  * 17));
        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            this.Stop();
        }

        /// <summary>
        /// Keeps the timer running only while the control is visible.
        /// </summary>
        private void HandleVisibleChanged(
           object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;

            if (isVisible)
                this.Start();
            else
                this.Stop();
        }

        /// <summary>
        /// Shows the spinner again and hides the message before the subscribers start a new check.
        /// </summary>
        private void RedetectButtonClick(object sender, RoutedEventArgs e)
        {
            checkingControlViewModel.CheckVisible = System.Windows.Visibility.Visible;
            checkingControlViewModel.CheckInfoVisible = System.Windows.Visibility.Hidden;

            RedetectEvent?.Invoke();
        }
    }
}
