/*
 * Declares hiding the on-screen keyboard and asking whether it is shown.
 */
namespace Com.Evletro.Common.Util
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
        bool KeyboardIsShown();
    }
}
