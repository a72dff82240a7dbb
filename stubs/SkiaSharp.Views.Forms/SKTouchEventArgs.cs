// Stand-in for SkiaSharp.Views.Forms.SKTouchEventArgs and SKTouchAction: one touch of the screen,
// in the view's pixels.
using System;

namespace SkiaSharp.Views.Forms
{
    public enum SKTouchAction
    {
        Pressed,
        Moved,
        Released
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(SKTouchAction actionType, SKPoint location)
        {
            ActionType = actionType;
            Location = location;
        }

        public SKTouchAction ActionType { get; }

        public SKPoint Location { get; }
    }
}
