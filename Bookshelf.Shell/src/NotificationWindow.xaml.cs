/*
 * Pop-up notification that fades out and closes on its own unless the pointer is over it. A click
 * publishes ActivateLinkEvent for its asset URL. Its height follows its content, and the
 * SizeChanged events this causes let NotificationManager set DesiredPosition.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Caliburn.Micro;
using Bookshelf.Shell.Events;

namespace Bookshelf.Shell
{
    public partial class NotificationWindow
    {
        private readonly IEventAggregator fEventAggregator;
        private bool fMouseEnter;
        private bool fTimeToClose;
        private Rect fDesiredPosition;
        private System.Windows.Threading.DispatcherTimer fTimer;

        #region Constructor

        public NotificationWindow()
        {
            InitializeComponent();
            CloseViewbox.Opacity = 0;
            SizeToContent = SizeToContent.Height;
            fEventAggregator = IoC.Get<IEventAggregator>();
            StartFadeTimer();
        }

        #endregion

        #region Properties

        private string fAssetUrl = string.Empty;
        public string AssetUrl
        {
            get { return fAssetUrl;}
            // Null is ignored, so AssetUrl is never null.
            set { if (value != null) fAssetUrl = value; }
        }

        public string CaptionText
        {
            get { return Caption.Content.ToString(); }
            set { Caption.Content = value; }
        }

        public string MessageText
        {
            get { return Message.Text; }
            set { Message.Text = value; }
        }

        /// <summary>
        /// Setting this also moves the window to the rectangle's top-left corner.
        /// </summary>
        public Rect DesiredPosition
        {
            get { return fDesiredPosition; }
            set
            {
                fDesiredPosition = value;
                Left = fDesiredPosition.Left;
                Top = fDesiredPosition.Top;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// While the pointer is over the window the background is darker (alpha 220 instead of
        /// 159), and TimerElapsed does not close the window.
        /// </summary>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            fMouseEnter = true;
            BGRect.Fill = new SolidColorBrush(Color.FromArgb(220, 0, 0, 0));
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            fMouseEnter = false;
            BGRect.Fill = new SolidColorBrush(Color.FromArgb(159, 0, 0, 0));
            // A tick that arrived while the pointer was over the window stopped the timer. Leaving
            // restarts it with a shorter 1.5-second delay.
            if (fTimer != null && !fTimer.IsEnabled)
            {
                fTimer.Interval = new TimeSpan(0, 0, 0, 1, 500);
                fTimer.Start();
            }
        }

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Clicking the close image only closes the window. Clicks anywhere else also open the
            // asset first.
            if (!e.OriginalSource.Equals(CloseImage) && fEventAggregator != null)
                fEventAggregator.Publish(new ActivateLinkEvent(AssetUrl));

            fTimer.Stop();
            Close();
        }

        #endregion

        #region Private Methods

        private void StartFadeTimer()
        {
            fTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 10)
            };
            fTimer.Tick += TimerElapsed;
            fTimer.Start();
        }

        /// <summary>
        /// Two-step close: the first tick after 10 seconds starts the FadeOut storyboard and sets a
        /// 0.5-second interval, and the next tick closes the window. A tick while the pointer is
        /// over the window stops the timer, and OnMouseLeave restarts it.
        /// </summary>
        private void TimerElapsed(object sender, EventArgs e)
        {
            fTimer.Stop();
            if (fMouseEnter) return;

            if (fTimeToClose)
            {
                Close();
            }
            else
            {
                fTimeToClose = true;
                fTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                var story = (Storyboard)TryFindResource("FadeOut");
                if (story != null) story.Begin(this);
                fTimer.Start();
            }
        }

        #endregion
    }
}
