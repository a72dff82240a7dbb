using System;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    /// <summary>
    /// Grid that the user drags up and down between anchor points; the platform renderer feeds it
    /// the touch positions (SetStartValues, SetIntermediateValues, SetEndValues). The grid moves by
    /// TranslationY: 0 shows it whole, larger values push it down.
    /// </summary>
    public class CustomSwipeGrid : Grid
    {
        public enum AnchorMode
        {
            /// <summary>Not draggable.</summary>
            None,
            /// <summary>Snaps to the top, middle and bottom anchors.</summary>
            Static,
            /// <summary>Stays where it is let go.</summary>
            Full
        }

        public enum AnchorPointPosition
        {
            Undefined,
            Hidden,
            Bottom,
            BOTTOM = Bottom,
            Middle,
            MIDDLE = Middle,
            Medium = Middle,
            Top,
            TOP = Top,
            CenterMid,
            CENTER = CenterMid,
            CenterTop,
            OnScreenCenter
        }

        private double _startY;
        private double _startTranslationY;

        public AnchorMode Mode { get; set; } = AnchorMode.Static;

        /// <summary>
        /// Top anchor as a share of the height, e.g. 0.1 leaves a tenth of the page free above.
        /// </summary>
        public float AnchorPointTop { get; set; } = 0.1f;

        /// <summary>
        /// Share of the screen above the visible part in the bottom position.
        /// </summary>
        public float AnchorPointBottom { get; set; } = 0.85f;

        /// <summary>
        /// Height that stays visible in the bottom position (the header).
        /// </summary>
        public double BottomVisibleHeight { get; set; }

        public AnchorPointPosition CurrentAnchorPointPosition { get; private set; } = AnchorPointPosition.Undefined;

        public bool IsSwipable
        {
            get { return Mode != AnchorMode.None; }
        }

        public bool IsInTopFixedPosition
        {
            get { return CurrentAnchorPointPosition == AnchorPointPosition.Top; }
        }

        /// <summary>
        /// Raised when the grid has come to rest at a position.
        /// </summary>
        public event EventHandler PositionSet;

        public void SetStartValues(float x, float y)
        {
            _startY = y;
            _startTranslationY = TranslationY;
        }

        public void SetIntermediateValues(float x, float y)
        {
            TranslationY = Clamp(_startTranslationY + (y - _startY));
        }

        /// <summary>
        /// Static mode snaps to the anchor nearest to where the grid was let go.
        /// </summary>
        public void SetEndValues(float x, float y)
        {
            double translation = Clamp(_startTranslationY + (y - _startY));
            if (Mode != AnchorMode.Static)
            {
                TranslationY = translation;
                PositionSet?.Invoke(this, EventArgs.Empty);
                return;
            }
            AnchorPointPosition nearest = AnchorPointPosition.Top;
            foreach (AnchorPointPosition position in new[] { AnchorPointPosition.Middle, AnchorPointPosition.Bottom })
            {
                if (Math.Abs(GetTranslation(position) - translation) < Math.Abs(GetTranslation(nearest) - translation))
                {
                    nearest = position;
                }
            }
            SetPosition(nearest, true);
        }

        public async void SetPosition(AnchorPointPosition position, bool animated)
        {
            CurrentAnchorPointPosition = position;
            double target = GetTranslation(position);
            if (animated)
            {
                await this.TranslateTo(TranslationX, target, 250, Easing.CubicOut);
            }
            else
            {
                TranslationY = target;
            }
            PositionSet?.Invoke(this, EventArgs.Empty);
        }

        public double GetTranslation(AnchorPointPosition position)
        {
            switch (position)
            {
                case AnchorPointPosition.Top:
                    return Height * AnchorPointTop;
                case AnchorPointPosition.Middle:
                case AnchorPointPosition.CenterMid:
                case AnchorPointPosition.OnScreenCenter:
                    return Height * 0.5;
                case AnchorPointPosition.CenterTop:
                    return Height * 0.3;
                case AnchorPointPosition.Hidden:
                    return Height;
                default:
                    return Math.Max(0, Height - BottomVisibleHeight);
            }
        }

        private double Clamp(double translation)
        {
            return Math.Max(GetTranslation(AnchorPointPosition.Top), Math.Min(GetTranslation(AnchorPointPosition.Bottom), translation));
        }
    }
}
