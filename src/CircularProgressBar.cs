/*
 * Busy spinner: when it loads, nine ellipses are placed on a circle of radius 50 around (50, 50).
 * While the control is visible, a timer turns the whole spinner 36 degrees every 75 ms and the
 * application shows the wait cursor. Hiding or unloading the control stops the timer and clears
 * the cursor.
 */
namespace PackManager
{
    #region

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Shapes;
    using System.Windows.Threading;

    #endregion

    /// <summary>
    ///     Interaction logic for CircularProgressBar.xaml
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        private readonly DispatcherTimer animationTimer;

        public CircularProgressBar()
        {
            this.InitializeComponent();
            // ContextIdle priority lets ticks run only after higher-priority dispatcher work, so
            // the animation yields to layout and input.
            this.animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher);
            this.animationTimer.Interval = new TimeSpan(0, 0, 0, 0, 75);
        }

        private void Start()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // The handler is attached on each Start and removed in Stop, so toggling visibility
            // does not stack handlers.
            this.animationTimer.Tick += this.HandleAnimationTick;
            this.animationTimer.Start();
        }

        private void Stop()
        {
            this.animationTimer.Stop();
            Mouse.OverrideCursor = null;
            this.animationTimer.Tick -= this.HandleAnimationTick;
        }

        private void HandleAnimationTick(object sender, EventArgs e)
        {
            // Example: 324 + 36 = 360, and % 360 wraps it back to 0.
            this.SpinnerRotate.Angle = (this.SpinnerRotate.Angle + 36) % 360;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            const double offset = Math.PI;
            // The step is a tenth of a turn (36 degrees) but only nine ellipses are placed,
            // leaving one slot empty. Index 0 gets sin π = 0 and cos π = -1, so left 50 and top 0.
            const double step = Math.PI * 2 / 10.0;

            this.SetPosition(this.C0, offset, 0, step);
            this.SetPosition(this.C1, offset, 1, step);
            this.SetPosition(this.C2, offset, 2, step);
            this.SetPosition(this.C3, offset, 3, step);
            this.SetPosition(this.C4, offset, 4, step);
            this.SetPosition(this.C5, offset, 5, step);
            this.SetPosition(this.C6, offset, 6, step);
            this.SetPosition(this.C7, offset, 7, step);
            this.SetPosition(this.C8, offset, 8, step);
        }

        private void SetPosition(Ellipse ellipse, double offset, double posOffSet, double step)
        {
            ellipse.SetValue(Canvas.LeftProperty, 50.0 + (Math.Sin(offset + (posOffSet * step))) * 50.0);
            ellipse.SetValue(Canvas.TopProperty, 50.0 + (Math.Cos(offset + (posOffSet * step))) * 50.0);
        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            this.Stop();
        }

        private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                this.Start();
            }
            else
            {
                this.Stop();
            }
        }
    }
}
