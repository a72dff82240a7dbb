// Stand-in for the platform's dialogs: the alerts, action sheets and prompts Xamarin.Forms pages open
// (DisplayAlert, DisplayActionSheet, DisplayPromptAsync reach the platform through MessagingCenter),
// the native AlertDialogs the Android code shows, and a picker's list of choices. The one in front is
// what the screen shows, with numbered choices; a tap on a choice closes it and hands the answer back,
// the back key cancels it.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using NativeAlert = Android.App.AlertDialog;

namespace Evletro.Stubs.Host
{
    public sealed class Dialogs
    {
        public sealed class Dialog
        {
            readonly IList<(string text, Action choose)> choices;
            readonly Action cancel;
            string typed;
            readonly bool prompt;

            public Dialog(string title, string message, IList<(string text, Action choose)> choices, Action cancel)
            {
                Title = title;
                Message = message;
                this.choices = choices;
                this.cancel = cancel;
            }

            /// <summary>A dialog with a text field; accept hands on what was typed.</summary>
            public Dialog(string title, string message, string initial, string accept, string cancelText, Action<string> result)
                : this(title, message, new List<(string, Action)>(), () => result(null))
            {
                prompt = true;
                typed = initial;
                choices.Add(("[" + accept + "]", () => result(typed)));
                choices.Add(("[" + cancelText + "]", () => result(null)));
            }

            internal Dialogs Owner { get; set; }
            public string Title { get; }
            public string Message { get; }

            public IEnumerable<Screen.Item> Choices
            {
                get
                {
                    if (prompt)
                        yield return new Screen.Item("[entry: " + typed + "]", null, text => typed = text);
                    foreach (var (text, choose) in choices)
                        yield return new Screen.Item(text, () => { Owner.Close(this); choose(); });
                }
            }

            internal void Cancel()
            {
                Owner.Close(this);
                cancel?.Invoke();
            }
        }

        readonly List<Dialog> open = new List<Dialog>();

        public Dialogs()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) =>
            {
                var choices = new List<(string, Action)>();
                if (a.Accept != null)
                    choices.Add(("[" + a.Accept + "]", () => a.SetResult(true)));
                choices.Add(("[" + a.Cancel + "]", () => a.SetResult(false)));
                Open(new Dialog(a.Title, a.Message, choices, () => a.SetResult(false)));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) =>
            {
                var choices = new List<(string, Action)>();
                foreach (var text in new[] { a.Destruction }.Concat(a.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { a.Cancel }).Where(t => t != null))
                    choices.Add(("[" + text + "]", () => a.SetResult(text)));
                Open(new Dialog(a.Title, null, choices, () => a.SetResult(a.Cancel)));
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, a) =>
                Open(new Dialog(a.Title, a.Message, a.InitialValue, a.Accept, a.Cancel, a.SetResult)));
        }

        /// <summary>The dialog in front: the last one opened, else a native alert on screen.</summary>
        public Dialog Current
        {
            get
            {
                if (open.Count > 0)
                    return open[open.Count - 1];
                var alert = Android.App.Dialog.Showing.OfType<NativeAlert>().LastOrDefault();
                if (alert == null)
                    return null;
                var buttons = new[] { NativeAlert.ButtonPositive, NativeAlert.ButtonNegative, NativeAlert.ButtonNeutral }
                    .Where(alert.Buttons.ContainsKey)
                    .Select(which => ("[" + alert.Buttons[which] + "]", (Action)(() => alert.PerformClick(which))))
                    .ToList();
                return new Dialog(alert.Title, alert.Message, buttons, alert.Dismiss) { Owner = this };
            }
        }

        public void Open(Dialog dialog)
        {
            dialog.Owner = this;
            open.Add(dialog);
        }

        void Close(Dialog dialog) => open.Remove(dialog);

        /// <summary>The back key on a dialog; false when none is open.</summary>
        public bool Cancel()
        {
            var dialog = Current;
            dialog?.Cancel();
            return dialog != null;
        }
    }
}
