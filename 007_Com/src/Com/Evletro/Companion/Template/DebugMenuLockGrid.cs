using System;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Template
{
    /// <summary>
    /// An empty strip at the end of a page that unlocks the debug menu after several quick taps.
    /// </summary>
    public class DebugMenuLockGrid : Grid
    {
        public const int TAPS_TO_UNLOCK = 7;

        private static readonly TimeSpan MaxTapInterval = TimeSpan.FromSeconds(1);

        private int _tapCount;
        private DateTime _lastTap = DateTime.MinValue;

        public event EventHandler OnUnlocked;

        public DebugMenuLockGrid()
        {
            HeightRequest = 48;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;

            var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += (sender, e) => RegisterTap(DateTime.Now);
            GestureRecognizers.Add(tapRecognizer);
        }

        /// <summary>
        /// Counts a tap; a pause longer than MaxTapInterval starts the count again.
        /// </summary>
        public void RegisterTap(DateTime time)
        {
            _tapCount = time - _lastTap <= MaxTapInterval ? _tapCount + 1 : 1;
            _lastTap = time;
            if (_tapCount >= TAPS_TO_UNLOCK)
            {
                _tapCount = 0;
                OnUnlocked?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
