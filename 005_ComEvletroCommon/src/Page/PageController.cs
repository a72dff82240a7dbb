/*
 * Base for page controllers. Subclasses implement Resume, Pause and TearDown. The progress view is
 * shown and hidden by sending MessagingCenter messages from the controller, so whichever view
 * subscribes to them does the drawing.
 */
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Common.Page
{
    public abstract class PageController
    {
        public PageControllerListener ControllerListener { protected get; set; }

        public abstract void Resume();

        public abstract void Pause();

        public abstract void TearDown();

        public virtual void HidePleaseWait()
        {
            MessagingCenter.Send<object>(this, "HideProgressView");
        }

        /// <summary>
        /// The cancel handler, which may be null, is sent before the show message, so subscribers
        /// receive it first.
        /// </summary>
        public virtual void ShowPleaseWait(ProgressViewCancelledHandler onCancel = null)
        {
            MessagingCenter.Send<object, ProgressViewCancelledHandler>(this, "SetProgressViewOnCancel", onCancel);
            MessagingCenter.Send<object>(this, "ShowProgressView");
        }

        public void ShowPleaseWait(string text, ProgressViewCancelledHandler onCancel = null)
        {
            MessagingCenter.Send<object, ProgressViewCancelledHandler>(this, "SetProgressViewOnCancel", onCancel);
            MessagingCenter.Send<object, string>(this, "ShowProgressView", text);
        }
    }
}
