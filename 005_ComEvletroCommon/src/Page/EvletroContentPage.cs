using System;
using Xamarin.Forms;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Page
{
	/// <summary>
	/// Evletro content page. This page is the base page of an applications navigation stack.
	/// So every page within the navigation stack has to inherite from this class.
	/// </summary>
	public class EvletroContentPage : ContentPage
	{
		/// <summary>
		/// Snackbar view.
		/// </summary>
		protected EvletroSnackbar _snackBar;

		/// <summary>
		/// Toolbar of the content page has been updated
		/// </summary>
		public event EventHandler ToolbarItemsUpdated;

        /// <summary>
        /// Analytics screen name. Should be set by subclasses to enable Analytics
        /// </summary>
        public String _analyticsPageName = "";

		/// <summary>
		/// Page bundle with config and data
		/// </summary>
		/// <value>Bundle</value>
        public virtual EvletroBundle Bundle { get; set; }

        /// <summary>
        /// Contructor
        /// </summary>
        public EvletroContentPage()
		{
			// Every page gets a white background and is kept inside the iOS safe area by default.
			BackgroundColor = Color.White;

			// iOS 13.2 earlier would overlay with bottom nav bar if native app version was runned
			On<iOS>().SetUseSafeArea(true);
		}

		/// <summary>
		/// Raises the navigated to event.
		/// </summary>
		/// <param name="mode">Navigation mode</param>
        public virtual void OnNavigatedTo(NavigationMode mode, Type previousPageType){
			// Arriving at a page always raises ToolbarItemsUpdated so the host can refresh the
			// toolbar.
			UpdateToolbar();
        }

		/// <summary>
		/// Raises the navigated from event.
		/// </summary>
		/// <param name="mode">Navigation mode</param>
		public virtual void OnNavigatedFrom(NavigationMode mode){
			
		}

		/// <summary>
		/// Shows SnackBar
		/// </summary>
		/// <param name="message">The SnackBar message</param>
		public virtual void SetSnackbar(string message, EvletroSnackbar.SnackbarDuration duration = EvletroSnackbar.SnackbarDuration.Short, string snackBarActionText = null, Action snackBarAction = null)
		{
		}

		#region ToolbarItems

		/// <summary>
		/// Updates content page toolbar
		/// </summary>
		protected virtual void UpdateToolbar()
		{
			ToolbarItemsUpdated?.Invoke(this, new EventArgs());
		}

		#endregion

        /// <summary>
        /// Run when page appears. In subclass call base.OnAppearing at end
        /// </summary>
        protected override void OnAppearing() {
			base.OnAppearing();
			// Page tracking is skipped while _analyticsPageName is empty, which is its default.
			if (!string.IsNullOrEmpty(_analyticsPageName)) {
				AnalyticsManager.Instance.ChangePage(_analyticsPageName);
			}
        }

		#region UI Helper

        /// <summary>
        /// An action selected handler
        /// </summary>
        /// <param name="message">Message.</param>
		public delegate void ActionSelectedHandler(string message);

		/// <summary>
		/// Show a Action Sheet. On MainThread
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="closeLabel">Close label.</param>
		/// <param name="actions">Actions.</param>
		/// <param name="onActionSelected">On selected.</param>
		protected void ShowActionSheet(string title, string closeLabel, string[] actions, ActionSelectedHandler onActionSelected) {
			MainThreadHelper.InvokeOnMainThread(async () =>
			{
				// The sheet is shown on the application's main page, not on this page. A null
				// answer, for example from dismissing the sheet, and the close label both skip the
				// handler.
				string answer = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet(title, closeLabel, null, actions);
				if (answer != null)
				{
					if (!answer.Equals(closeLabel))
					{
						onActionSelected(answer);
					}
				}
			});
		}

		/// <summary>
		/// Shows an AlertDialog with two options
		/// </summary>
		/// <param name="title">The title</param>
		/// <param name="message">The message</param>
		/// <param name="positiveLabel">The Label of the positive button</param>
		/// <param name="negativeLabel">The Label of the negative button</param>
		/// <param name="onActionSelected">The action selected handler.</param>
		protected void ShowAlertDialog(string title, string message, string positiveLabel,
										string negativeLabel, ActionSelectedHandler onActionSelected)
		{
			MainThreadHelper.InvokeOnMainThread(async () =>
			{
				bool answer = await DisplayAlert(title,
												 message,
												 positiveLabel,
												 negativeLabel);
				if (answer)
				{
					// The handler gets the button label, so callers tell positive from negative by
					// comparing labels; equal labels cannot be told apart.
					onActionSelected(positiveLabel);
				}
				else
				{
					onActionSelected(negativeLabel);
				}
			});
		}

		/// <summary>
		/// Show an AlertDialog with one positive button and an optional on close handler.
		/// </summary>
		/// <param name="title">The title</param>
		/// <param name="message">The message</param>
		/// <param name="positiveLabel">The Label of the positive button</param>
		/// <param name="onClose">An optional on close handler</param>
		protected void ShowAlertDialog(string title, string message, string positiveLabel, Action onClose=null)
		{
			MainThreadHelper.InvokeOnMainThread(async () =>
			{
				await DisplayAlert(title,
								   message,
								   positiveLabel);
				if(onClose != null) {
					onClose();
				}
			});
		}

        #endregion
    }
}
