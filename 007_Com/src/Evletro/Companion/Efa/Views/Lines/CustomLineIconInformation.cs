/*
 * Holds the settings for drawing one line icon: the line name, colors as strings, text size,
 * width, height and shape. The constructor sets only the name, the first background color and the
 * shape, so every other property keeps its initializer until it is assigned.
 */
namespace Evletro.Companion.Efa.Views.Lines
{
    public class CustomLineIconInformation
    {
        public enum IconShape
        {
            Rectangle,
            RoundedRectangle,
            DividedRectangle,
            Circle,
            Square
        }

        public string LineName { get; set; }
        public string FirstBackgroundColorString { get; set; }
        /// <summary>
        /// Defaults, used unless set: second background #000, text #fff, text size 12, and a 25 by
        /// 25 icon.
        /// </summary>
        public string SecondBackgroundColorString { get; set; } = "#000";
        public string TextColorString { get; set; } = "#fff";
        public float TextSize { get; set; } = 12;
        public float Width { get; set; } = 25;
        public float Height { get; set; } = 25;
        public IconShape Shape { get; set; }

        public CustomLineIconInformation(string lineName, string firstBackgroundColorString, IconShape shape)
        {
            LineName = lineName;
            FirstBackgroundColorString = firstBackgroundColorString;
            Shape = shape;
        }
    }
}
