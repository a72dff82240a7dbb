/*
 * Holds the data for one tutorial slide: its background and feature images, its title and body
 * text, and whether its controls are drawn for a light or a dark look.
 */
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Evletro.Companion.Tutorials
{
    public class Tutorial
    {
        public string BackgroundImage { get; set; }
        public string FeatureImage { get; set; }
        public string Title { get; set; }
        public string BodyText { get; set; }
        public ForegroundColor ForegroundColorStyle { get; set; }

        public Tutorial()
        {
        }

        public enum ForegroundColor
        {
            Light,
            Dark
        }
    }
}
