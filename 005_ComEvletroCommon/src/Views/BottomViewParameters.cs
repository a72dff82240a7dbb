/*
 * Plain settings holder for a bottom view: the views it shows, its anchor mode and top anchor
 * point, arrow color, maximum height and extra buttons.
 */
using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    public class BottomViewParameters
    {
        public View Header { get; set; }
        public View NonScrollableUpperContent { get; set; }
        public View Content { get; set; }
        public CustomSwipeGrid.AnchorMode AnchorMode { get; set; }
        public float AnchorPointTop { get; set; }
        public Color? ArrowBackground { get; set; }
        public double MaxHeight { get; set; }
        public View AdditionalButtonsView { get; set; }
        /// <summary>
        /// Position starts as Undefined, and the two flags below default to true; every other
        /// member keeps its type default.
        /// </summary>
        public CustomSwipeGrid.AnchorPointPosition Position { get; set; } = CustomSwipeGrid.AnchorPointPosition.Undefined;
        public bool AddHeaderGestureRecognizer { get; set; } = true;
        public bool SaveLastPosition { get; set; } = true;


    }
}
