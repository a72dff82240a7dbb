/*
 * Declares a single check that reports whether accessibility support is activated.
 */
namespace Com.Evletro.Common.Accessibility
{
    public interface IAccessibilityUtils
    {
        bool IsActivated();
    }
}
