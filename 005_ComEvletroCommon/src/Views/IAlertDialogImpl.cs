/*
 * Declares showing a given alert dialog on the platform.
 */
namespace Com.Evletro.Common.Views
{
    public interface IAlertDialogImpl
    {
        void Show(AlertDialog dialog);
    }
}
