/*
 * Builds a native Android AlertDialog from the shared AlertDialog description: title, message, and
 * one button per action, chosen by action type, whose click invokes the action's handler when it
 * is set.
 */
using System;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using AlertDialog = Com.Evletro.Common.Views.AlertDialog;
using Action = Com.Evletro.Common.Views.AlertDialog.Action;

namespace Com.Evletro.Common.Droid.Common.Views
{
    public class AlertDialogImpl : Com.Evletro.Common.Views.IAlertDialogImpl
    {
        public void Show(AlertDialog dialog)
        {
            var alert = new Android.App.AlertDialog.Builder(Xamarin.Forms.Forms.Context);
            
            alert.SetTitle(dialog.Title);
            alert.SetMessage(dialog.Message);
            
            // Android keeps one positive, one negative and one neutral button, so a later action
            // of the same type replaces an earlier one; an action matching no case adds no button.
            foreach (var action in dialog.Actions)
            {
                switch (action.ActionType)
                {
                    case AlertDialog.Type.Positiv:
                        // Each lambda captures its own loop variable, so every button calls its
                        // own action.
                        alert.SetPositiveButton(action.Title, (sender, e) =>
                        {
                            action.Handler?.Invoke();
                        });
                        break;
                    case AlertDialog.Type.Negativ:
                        alert.SetNegativeButton(action.Title, (sender, e) =>
                        {
                            action.Handler?.Invoke();
                        });
                        break;
                    case  AlertDialog.Type.Neutral:
                        alert.SetNeutralButton(action.Title, (sender, e) =>
                        {
                            action.Handler?.Invoke();
                        });
                        break;
                }
            }
            
            alert.Show();
        }
        
    }
}
