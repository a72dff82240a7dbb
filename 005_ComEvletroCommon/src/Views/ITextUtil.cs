/*
 * Declares measuring the width of a text at a given font size.
 */
namespace Com.Evletro.Common.Views
{
    public interface ITextUtil
    {
        double CalculateTextWidth(string text, float fontSize);
    }
}
