/*
 * Base for dialog content that carries a per-instance Guid; subclasses call TriggerCloseDialog to
 * raise CloseDialogTriggered for whoever hosts them.
 */
using System;

using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    public class DialogView : ContentView
    {

        public event EventHandler CloseDialogTriggered;
        public Guid GUID { get; private set; } = Guid.NewGuid();

        protected void TriggerCloseDialog()
        {
            CloseDialogTriggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
