/*
 * Describes an alert with a title, a message and a list of actions, and hands itself to a platform
 * IAlertDialogImpl for display.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    public class AlertDialog
    {
        public class Action
        {
            public readonly string Title;
            public readonly Type ActionType;
            /// <summary>
            /// Fully qualified because the nested Action class shadows System.Action inside
            /// AlertDialog.
            /// </summary>
            public readonly System.Action Handler;

            public Action(string title, Type actionType, System.Action handler)
            {
                Title = title;
                ActionType = actionType;
                Handler = handler;
            }
        }

        public enum Type
        {
            Positiv,
            Negativ,
            Neutral
        }

        public string Title;
        public string Message;
        public List<AlertDialog.Action> Actions = new List<AlertDialog.Action>();

        public void Show()
        {
            // DependencyFetchTarget.NewInstance yields a fresh implementation object for every
            // Show call.
            DependencyService.Get<IAlertDialogImpl>(DependencyFetchTarget.NewInstance).Show(this);
        }
    }
}
