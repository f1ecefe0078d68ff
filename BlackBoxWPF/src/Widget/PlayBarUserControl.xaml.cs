using System;
using System.Windows;
using System.Windows.Controls;

namespace BlackBoxWPF.Widget
{
    /// <summary>
    /// PlayBarUserControl
    /// </summary>
    public partial class PlayBarUserControl : UserControl
    {
        #region Events
        // Public event raised when user tries to play.
        public event EventHandler Play;
        // Public event raised when user tries to stop playing.
        public event EventHandler Stop;
        // Public event raised when user use the next command.
        public event EventHandler Next;
        // Public event raised when user use the previous command.
        public event EventHandler Prev;
        // Public event raised when user use track bar.
        public event TrackBarEventHandler TrackBarChanged;
        #endregion
        #region Constructor
        // Constructor.
        public PlayBarUserControl()
            : base()
        {
            InitializeComponent();
        }
        #endregion
        #region Public methods

        // Set track range to current player window use.
        public void SetTrackRange(int max)
        {
            // Detach the handler first so resetting Value and the range below does not raise
            // TrackBarChanged with a position the user never chose.
            slTrack.ValueChanged -= slTrack_ValueChanged;
            slTrack.Value = 0.0f;
            slTrack.Minimum = 0.0f;
            // The slider holds zero-based indices, so max items map to 0..max-1; for max = 100 the
            // last position is 99. With max of 0 the maximum becomes -1.
            slTrack.Maximum = (max - 1);
            // Reattach only after the range is set, so later user moves are reported again.
            slTrack.ValueChanged += slTrack_ValueChanged;
        }
        #endregion

        #region Properties
        // Set current time for play bar use.
        public TimeSpan CurrentTime
        {
            set
            {
                // The "hh" format wraps at 24 hours and omits days, so a span of 25:10:00 shows as
                // 01:10:00.
                tbCurTime.Text = value.ToString(@"hh\:mm\:ss");
            }
        }
        // Set total time for play bar use.
        public TimeSpan TotalTime
        {
            set
            {
                tbTotalTime.Text = value.ToString(@"hh\:mm\:ss");
            }
        }
        #endregion

        #region Event handlers

        // Events of track's value changed.
        void slTrack_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // NewValue is a double and the cast truncates toward zero, so 4.9 is reported as
            // position 4.
            if (TrackBarChanged != null)
                TrackBarChanged(this, new TrackBarEventArg((int)e.NewValue));
        }
        // Events of clicking previous button.
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            // Raising with no subscribers would throw, so each event is raised only when a handler
            // is attached.
            if (Prev != null)
                Prev(this, new EventArgs());
        }
        // Events of clicking next button.
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (Next != null)
                Next(this, new EventArgs());
        }
        // Events of clicking play button.
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (Play != null)
                Play(this, new EventArgs());
        }
        // Events of clicking stop button.
        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            if (Stop != null)
                Stop(this, new EventArgs());
        }
        #endregion
    }
}
