/*
 * Turns push notifications into UI: plain alerts, or navigation to DisruptionLineDetailPage for
 * the note whose id the notification carries. If that note is already among the notes held by
 * AddInfoManager it is opened directly; otherwise an AddInfoRequest filtered by the id starts
 * behind a cancellable progress view. As the request's IHttpListener, the handler then gets the
 * result: timeouts are retried after a short delay, while other aborts and empty results end in an
 * error alert. The message, the last requested id, the current request and the retry count are
 * fields shared across these calls.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.AddInfo;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Template.Page;
using Xamarin.Forms;

namespace Evletro.Companion.Efa.Views.Notification
{
    public class NotificationHandler: IHttpListener
    {
        /// <summary>
        /// Set by HandleNewNotificationFromForeground and read both when the alert is built and
        /// after the user answers it.
        /// </summary>
        private NotificationMessage _notificationMessage;
        private string _id;
        AddInfoRequest _aiRequest;
        /// <summary>
        /// Counts consecutive timeout retries; only OnResponseReceived resets it to 0.
        /// </summary>
        private int _aiRetries = 0;

        /// <summary>
        /// With only an id, this skips the local note lookup and always fetches from the server.
        /// </summary>
        public void HandleNewNotificationFromBackground(string id)
        {
            StartAddInfoRequest(id);
        }

        /// <summary>
        /// Shows title and message as a plain alert, with no navigation.
        /// </summary>
        public void HandleNewNotificationFromBackground(string title, string message)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
                Application.Current.MainPage.DisplayAlert(title, message, I18n.Get("Close")));
        }

        public void HandleNewNotificationFromForeground(NotificationMessage notificationMessage)
        {
            if (notificationMessage == null)
            {
                return;
            }

            _notificationMessage = notificationMessage;
            // The alert must be shown on the main thread.
            MainThreadHelper.InvokeOnMainThread(ShowNotificationDisplayAlert);
        }

        public void HandleNewGeneralNotificationFromForeground(NotificationMessage notificationMessage)
        {
            if (notificationMessage == null)
            {
                return;
            }
            MainThreadHelper.InvokeOnMainThread(() => 
                Application.Current.MainPage.DisplayAlert(notificationMessage.Title, notificationMessage.Body, I18n.Get("Ok")));
        }

        private async void ShowNotificationDisplayAlert()
        {
            // DisplayAlert returns true when the accept button ("Show") is tapped and false for
            // "Close".
            var showNotificationForId = await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"),
                _notificationMessage.Body, I18n.Get("Show"), I18n.Get("Close"));
            if (showNotificationForId)
            {
                HandleShowNotification();
            }

        }

        private void HandleShowNotification()
        {
            // Linear search over all notes AddInfoManager currently holds; the result is null when
            // no note has this id.
            var note = FindNoteInCurrentNotes(_notificationMessage.ID);
            if (note != null)
            {
                // There is already a DisruptionDetail opened for the identical line: Close it first
                if (NavigationManager.Instance.CurrentPage.GetType() == typeof(DisruptionLineDetailPage))
                {
                    NavigationManager.Instance.PopAsync();
                }
                
                // The page opens for the note's first concerned line; for example, a note
                // concerning lines A and B opens for A.
                if (note.ConcernedLines != null && note.ConcernedLines.Count > 0) {
                    NavigationManager.Instance.PushAsync(new DisruptionLineDetailPage(new List<Note>() {note},
                        note.ConcernedLines[0], null));
                }
                else
                {
                    // A note with no concerned lines still gets a placeholder Line, with -99 codes
                    // and the localized general-disruption name as its Number.
                    var generalLineDummy = new Line()
                    {
                        MotCode = -99,
                        Branch = "DummyBranch",
                        Direction = "DummyDir",
                        Net = "DummyNet",
                        Project = "DummyProject",
                        Extension = "DummyExt",
                        Id = "DummyId",
                        MotType = -99,
                        Number = I18n.Get("Disruption_General_Name")
                    };
                    NavigationManager.Instance.PushAsync(new DisruptionLineDetailPage(new List<Note>() { note },
                        generalLineDummy, null));
                }
            }
            else
            {
                // The note is not held locally, so it is fetched by id.
                StartAddInfoRequest(_notificationMessage.ID);
            }
        }

        void StartAddInfoRequest(string id)
        {
            // The null-conditional matters because this handler is created before _aiRequest is
            // first assigned.
            ProgressViewCancelledHandler onCancel = (obj) =>
            {
                _aiRequest?.Abort();
            };
            
            // The progress view stays up until HidePleaseWait runs from OnResponseReceived or from
            // the final failed OnAborted.
            ShowPleaseWait(onCancel);

            // Each start replaces the previous request and the id a timeout retry reuses, so the
            // cancel handler always aborts the latest one.
            _id = id;
            _aiRequest = new AddInfoRequest(this);
            // A single-element filterInfoID list limits the request to this one id.
            _aiRequest.AdditionalParameters.Add("filterInfoID", new List<string>{id});
            _aiRequest.Start();
        }

        private Note FindNoteInCurrentNotes(string id)
        {
            foreach (Note note in AddInfoManager.Instance.GetAllNotes())
            {
                if (note.Id.Equals(id))
                {
                    return note;
                }
            }

            return null;
        }

        public void ShowPleaseWait(ProgressViewCancelledHandler onCancel = null)
        {
            // The cancel handler is sent before the show message, so the progress view has it by
            // the time it appears.
            MessagingCenter.Send<object, ProgressViewCancelledHandler>(this, "SetProgressViewOnCancel", onCancel);
            MessagingCenter.Send<object>(this, "ShowProgressView");
        }

        public virtual void HidePleaseWait()
        {
            MessagingCenter.Send<object>(this, "HideProgressView");
        }

        /// <summary>
        /// Timeouts are retried while _aiRetries is below 3: the first request plus three retries
        /// gives four attempts, and a fourth timeout falls through to the error alert. The progress
        /// view stays shown across retries.
        /// </summary>
        public async void OnAborted(HttpRequest request)
        {
            // If it is a timeout => try again
            if (request.EvletroHttpStatusCode == HttpStatusCode.FAILED_TIMEOUT && _aiRetries < 3)
            {
                await System.Threading.Tasks.Task.Delay(400);
                _aiRetries++;
                // StartAddInfoRequest stored the id of the latest request, so it is reused.
                StartAddInfoRequest(_id);
            }

            // Otherwise show error to user
            else
            {
                HidePleaseWait();
                MainThreadHelper.InvokeOnMainThread(() =>
                    Application.Current.MainPage.DisplayAlert(I18n.Get("Information"),
                        I18n.Get("Notification_Failed_To_Load_Notification"), I18n.Get("Confirm")));
            }
        }

        /// <summary>
        /// Partial updates are ignored; only the final response or abort is handled.
        /// </summary>
        public void OnContentUpdate(HttpRequest request, object newParsedObject)
        {
        }

        public void OnResponseReceived(HttpRequest request)
        {
            // Success resets the timeout counter and hides the progress view before the notes are
            // checked.
            _aiRetries = 0;
            HidePleaseWait();
            // The cast throws unless the request is an AddInfoRequest, which is the only kind
            // StartAddInfoRequest creates.
            AddInfoRequest aiRequest = (AddInfoRequest)request;
            List<Note> notes = aiRequest.Notes;
            if (notes != null && notes.Count > 0) {
                MainThreadHelper.InvokeOnMainThread(async delegate {
                    // There is already a DisruptionDetail opened for the identical line: Close it first
                    if (NavigationManager.Instance.CurrentPage.GetType() == typeof(DisruptionLineDetailPage))
                    {
                        // Here the pop is awaited, so the old detail page is gone before the new
                        // one is pushed.
                        await NavigationManager.Instance.PopAsync();
                    }

                    // All fetched notes go to the page, and the line is taken from the first note.
                    if (notes[0].ConcernedLines != null && notes[0].ConcernedLines.Count > 0) {
                       await NavigationManager.Instance.PushAsync(new DisruptionLineDetailPage(notes, notes[0].ConcernedLines[0], null));
                    }
                    else
                    {
                        var generalLineDummy = new Line()
                        {
                            MotCode = -99,
                            Branch = "DummyBranch",
                            Direction = "DummyDir",
                            Net = "DummyNet",
                            Project = "DummyProject",
                            Extension = "DummyExt",
                            Id = "DummyId",
                            MotType = -99,
                            Number = I18n.Get("Disruption_General_Name")
                        };
                        await NavigationManager.Instance.PushAsync(new DisruptionLineDetailPage(notes, generalLineDummy, null));
                    }
                });
                return;
            }
            
            // A null or empty note list ends in the same failure alert as a final abort.
            MainThreadHelper.InvokeOnMainThread(() =>
                Application.Current.MainPage.DisplayAlert(I18n.Get("Information"),
                    I18n.Get("Notification_Failed_To_Load_Notification"), I18n.Get("Confirm")));
        }
    }

    /// <summary>
    /// Plain data for one notification; ID is compared with Note.Id, and Body is the text shown in
    /// the foreground alert.
    /// </summary>
    public class NotificationMessage
    {
        public string ID { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
    }
}
