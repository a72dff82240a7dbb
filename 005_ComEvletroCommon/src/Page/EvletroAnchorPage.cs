using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Com.Evletro.Common.Page
{
	/// <summary>
	/// Evletro anchor page. 
	/// 
	/// A Evletro anchor page ist a ContentPage which includes a snackbar (EvletroSnackbar), an dialog (DialogView)
	/// and a bottom view (EvletroBottomView).
	/// </summary>
	public abstract class EvletroAnchorPage : EvletroContentPage
    {
		/// <summary>
		/// The anchor layout which includes the page content view (_pageContent) 
		/// and EvletroSnackbar, DialogView and EvletroBottomView if it has been set.
		/// </summary>
		protected AbsoluteLayout _anchorLayout;

		/// <summary>
		/// The page content view could be any view or built in layout.
		/// 
		/// It is created by CreatePageLayout when InitPageLayout is called. CreatePageLayout has to be overwritten.
		/// </summary>
		private View _pageContent;

		/// <summary>
		/// The EvletroBottomView configured by the method SetBottomView.
		/// This could be null if no bottom view was set.
		/// </summary>
		private EvletroBottomView _bottomView;

		/// <summary>
		/// The DialogView. The DialogView could be showns using ShowDialog method. 
		/// </summary>
		private DialogView _dialog;

		/// <summary>
		/// The floating action button, null if none is shown.
		/// </summary>
		private Frame _floatingActionButton;

		/// <summary>
		/// Dialog parameter queue 
		/// </summary>
		public List<DialogParameters> DialogList { get; private set; }


		/// <summary>
		/// Contructor
		/// 
		/// Initializes the page layout by calling InitPageLayout().
		/// </summary>
		public EvletroAnchorPage() : this(true) { }

		/// <summary>
		/// Passing false leaves _anchorLayout and Content unset, so a subclass must call
		/// InitPageLayout itself before any snackbar, dialog, button or bottom view method touches
		/// the layout.
		/// </summary>
		public EvletroAnchorPage(bool initPageLayout) { 
			if (initPageLayout) {
				InitPageLayout();
			}
		}

        #region Back button

		/// <summary>
		/// Android hardware back button clicked
		/// </summary>
		protected override bool OnBackButtonPressed() {
			
			// On Android the hardware back press is consumed and routed through NavigationManager
			// so its pop handling runs; returning true stops the platform from popping the page a
			// second time.
			if (Device.RuntimePlatform == Device.Android) {
				NavigationManager.Instance.PopAsync();
				return true;
			}

			return base.OnBackButtonPressed();
		}

        #endregion

        #region Layout

		/// <summary>
		/// Inits and sets the content of the anchor layour
		/// </summary>
		protected void InitPageLayout()	{
			// The anchor layout is the page Content, and every overlay (snackbar, dialog, floating
			// button, bottom view) is added to it on top of the page content.
			_anchorLayout = new AbsoluteLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// CreatePageLayout is virtual-dispatched from the base constructor path, so an
			// override runs before the subclass's own field initializers and constructor body have
			// finished.
			_pageContent = CreatePageLayout();
			// Bounds (0, 0, 1, 1) with all flags proportional make the content fill the whole
			// layout, and as the first child it is drawn beneath every overlay.
			AbsoluteLayout.SetLayoutBounds(_pageContent, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(_pageContent, AbsoluteLayoutFlags.All);
			_anchorLayout.Children.Add(_pageContent);
			Content = _anchorLayout;
		}

		/// <summary>
		/// The content for the page.
		/// It is called by InitPageLayout().
		/// 
		/// Overwrite this method and create/set your page content in it.
		/// </summary>
		/// <returns>The page layout view</returns>
		protected abstract View CreatePageLayout();

        #endregion

        #region SnackBar

        /// <summary>
        /// Shows the snackbar.
        /// </summary>
        /// <param name="message">The snackbar message</param>
        /// <param name="duration">The display duration</param>
        public override void SetSnackbar(string message, EvletroSnackbar.SnackbarDuration duration = EvletroSnackbar.SnackbarDuration.Short, string snackBarActionText = null, Action snackBarAction = null)
		{
			// Only one snackbar exists at a time; the previous one is taken out of the layout
			// before the new one is added.
			MainThreadHelper.InvokeOnMainThread(() => {
				// remove existing bottom bar
				if (_snackBar != null) {
					_anchorLayout.Children.Remove(_snackBar);
				}

				// add new snack bar
				double bottomInset = On<iOS>().SafeAreaInsets().Bottom;
				// The bottom safe area inset is passed in so the bar can keep clear of the iOS
				// home indicator area.
				_snackBar = new EvletroSnackbar(message, duration, bottomInset,
											  snackBarActionText, snackBarAction);
				// X 0 and Y 1 with proportional position pin the bar to the bottom edge at full
				// width, with its height measured from its content.
				AbsoluteLayout.SetLayoutBounds(_snackBar,
												new Rectangle(0, 1, 1, AbsoluteLayout.AutoSize));
				AbsoluteLayout.SetLayoutFlags(_snackBar, AbsoluteLayoutFlags.WidthProportional |
														 AbsoluteLayoutFlags.PositionProportional);
				_anchorLayout.Children.Add(_snackBar);

                // Read the snackbar message for accessibility menu
                TextToSpeechManager.Instance.ReadTextForAccessibility(message);
            });
		}

		#endregion

		#region Wait animation

		/// <summary>
		/// Show UI for background task. Should be closed after task.
		/// </summary>
		/// <param name="onCancel">Cancel call back.</param>
		public virtual void ShowPleaseWait(ProgressViewCancelledHandler onCancel = null)
		{
			// The cancel handler is sent before the show message so the progress view already has
			// it when it appears; a null handler is sent as well and replaces any earlier one.
			MessagingCenter.Send<Object, ProgressViewCancelledHandler>(this, "SetProgressViewOnCancel", onCancel);
			MessagingCenter.Send<Object>(this, "ShowProgressView");
		}

		/// <summary>
		/// Shows the please wait with text.
		/// </summary>
		/// <param name="text">Displayed text</param>
		/// <param name="onCancel">On cancel.</param>
		public void ShowPleaseWait(string text, ProgressViewCancelledHandler onCancel = null)
		{
			MessagingCenter.Send<Object, ProgressViewCancelledHandler>(this, "SetProgressViewOnCancel", onCancel);
			MessagingCenter.Send<Object, string>(this, "ShowProgressView", text);
		}

		/// <summary>
		/// Closes please wait view. 
		/// See also <see cref="ShowPleaseWait"/>
		/// </summary>
		public virtual void HidePleaseWait()
		{
			MessagingCenter.Send<Object>(this, "HideProgressView");
		}

		#endregion


		#region Dialogs 

		/// <summary>
		/// Adds the dialog to queue.
		/// </summary>
		/// <param name="parameters">Dialog parameters.</param>
		public void AddDialogToQueue(DialogParameters parameters) {
			// The queue is created lazily here, so DialogList stays null until the first dialog is
			// queued.
			MainThreadHelper.InvokeOnMainThread(() => {
				if(DialogList == null) {
					DialogList = new List<DialogParameters>();
				}

				// A forced update drops every queued dialog that is not undestructible, including
				// the one currently shown, and cancels its pending speech. The list is walked from
				// the end so RemoveAt does not shift indices still to be visited.
				bool shownRemoved = false;
				if (parameters.ForceUpdate && DialogList.Count > 0) {
					shownRemoved = !DialogList[0].IsUndestructible;
					for(int i = DialogList.Count - 1; i >= 0; i--) {
						if (!DialogList[i].IsUndestructible) {
							TextToSpeechManager.Instance.CancelSpeech(DialogList[i].DialogView.GUID);
							DialogList.RemoveAt(i);
						}
					}
				}

				// The shown dialog is always DialogList[0]. The new one is displayed at once only
				// when it is alone in the queue; otherwise it waits until RemoveDialog advances
				// the queue.
				DialogList.Add(parameters);
			
				if (DialogList.Count == 1 || shownRemoved) {
					// only one existing, or the shown one was dropped -> show the head
					SetDialog(DialogList[0]);
				}
			});
		}

		/// <summary>
		/// Shows the dialog.
		/// </summary>
		/// <param name="parameters">Dialog parameters.</param>
		private void SetDialog(DialogParameters parameters)
		{
			// Any dialog currently in the layout is removed first, even when the new parameters
			// carry no view.
			MainThreadHelper.InvokeOnMainThread(() => {
                // remove existing dialog
				if (_dialog != null)
				{
					_anchorLayout.Children.Remove(_dialog);
				}

				if(parameters.DialogView == null){
					_dialog = null;
					DialogList?.Remove(parameters);
					if (DialogList != null && DialogList.Count > 0)
					{
						SetDialog(DialogList[0]);
					}
					return;
				}
				_dialog = parameters.DialogView;

                AbsoluteLayout.SetLayoutBounds(_dialog,
                                                new Rectangle(0, 1, 1, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(_dialog, AbsoluteLayoutFlags.WidthProportional |
                                                         AbsoluteLayoutFlags.PositionProportional);

                // Vibration is also gated by the NavigationVibration app setting inside
                // InitiateVibration.
                if (parameters.EnableVibration)
				{
					InitiateVibration();
				}

				// Read the dialog text
				if ("1".Equals(Profile.ProfileManager.Instance.GetAppSetting("NavigationTextToSpeech")))
				{
					TextToSpeechParameter textToSpeechParameter = new TextToSpeechParameter();
					textToSpeechParameter.TextToSpeech = parameters.TextToSpeech;
					textToSpeechParameter.ParameterType = TextToSpeechParameter.TextToSpeechType.Dialog;
					textToSpeechParameter.GUID = parameters.DialogView.GUID;
					TextToSpeechManager.Instance.AddParamertersToQueue(textToSpeechParameter);
				}

				// The dialog is added after the content and the floating button, so it is drawn
				// above them. It then fades in from fully transparent over 80 ms.
				_anchorLayout.Children.Add(_dialog);

				_dialog.Opacity = 0;
				_dialog.FadeTo(1, 80);

				//  Close dialog after time if required
				if (parameters.AutoClose)
				{
					// Auto-close runs after 8 seconds and closes only if this dialog is still the
					// one shown.
					CloseDialogAfterTimespan(parameters.DialogView);
				}

				// A handler is attached on every display, so a view shown more than once collects
				// several handlers. HandleCloseDialog's GUID check makes the extra calls no-ops
				// once the dialog is gone.
				parameters.DialogView.CloseDialogTriggered += (s, e) => {
					HandleCloseDialog(parameters.DialogView.GUID);
				};

			});
		}

		#endregion

		#region Floating Action Button

		/// <summary>
		/// Show the floating action button.
		/// </summary>
		/// <param name="icon">Icon.</param>
		/// <param name="pressed">Pressed.</param>
		/// <param name="diameter">Diameter.</param>
		protected void SetFloatingActionButton(ImageSource icon, Action pressed, Color? backgroundColor = null, int diameter = 50)
		{
			// Only one floating button exists; any previous one is detached before the new one is
			// built.
			RemoveFloatingActionButton();

			// The default color comes from the FABColor app resource if present; otherwise
			// PrimaryColor is cast directly and must exist as a Color.
			Color? color = backgroundColor ?? null;
			if (color == null) {
				// default color from PrimaryColor
				color = Xamarin.Forms.Application.Current.Resources.ContainsKey("FABColor") ? (Color)Xamarin.Forms.Application.Current.Resources["FABColor"] : (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
			}

			// For example, diameter 50 gives corner radius 25, which makes a circle, and a 25×25
			// icon.
			float cornerRadius = diameter / 2f;

			var button = new Frame
			{
				WidthRequest = diameter,
				HeightRequest = diameter,
				CornerRadius = cornerRadius,
				HasShadow = true,
				BackgroundColor = color.Value,
				Content = new Image
				{
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center,
					WidthRequest = (diameter/2),
					HeightRequest = (diameter / 2),
					Source = icon
				}
			};

			_floatingActionButton = button;

			var tap = new TapGestureRecognizer();
			tap.Tapped += (sender, e) => {
				pressed?.Invoke();
			};
			_floatingActionButton.GestureRecognizers.Add(tap);

			AbsoluteLayout.SetLayoutFlags(_floatingActionButton, AbsoluteLayoutFlags.PositionProportional);
			// Proportional position 0.96 places the button near the bottom-right corner; the size
			// is absolute in device units.
			AbsoluteLayout.SetLayoutBounds(_floatingActionButton, new Rectangle(0.96f, 0.96f, diameter, diameter));

			// Index 1 puts the button directly above the page content but below later overlays
			// such as snackbar, dialog and bottom view. This needs the content to be child 0.
			_anchorLayout.Children.Insert(1, _floatingActionButton);
		}

		/// <summary>
		/// Removes the floating action button
		/// </summary>
		protected void RemoveFloatingActionButton() {
			if (_floatingActionButton != null) {
				_floatingActionButton.GestureRecognizers.Clear();
				_anchorLayout.Children.Remove(_floatingActionButton);
				_floatingActionButton = null;
			}
		}

		/// <summary>
		/// Removes the current dialog if it was opened manually by the user.
		/// </summary>
		public void RemoveManualOpenedDialog()
		{
            // Only the head of the queue, which is the dialog on screen, is checked.
            if (DialogList != null && DialogList.Count > 0 && DialogList[0].IsManualOpenedByUser)
            {
                RemoveDialog(DialogList[0].DialogView.GUID); 
            }
        }

        private async void CloseDialogAfterTimespan(DialogView view)
        {
            // Fixed display time for auto-closing dialogs: 8000 ms.
            await Task.Delay(8000);
            HandleCloseDialog(view.GUID);
		}

		private void HandleCloseDialog(Guid guid)
		{
            // Ignores stale closes from timers or repeated handlers whose dialog has already been
            // replaced or removed.
            if (_dialog == null || !guid.Equals(_dialog.GUID)) {
                // dialog already removed
                return;
            }
            RemoveDialog(guid);
        }

		/// <summary>
		/// Removing the shown dialog pops the head of the queue and immediately shows the next
		/// entry, if there is one.
		/// </summary>
		private void RemoveDialog(Guid guid) {
            MainThreadHelper.InvokeOnMainThread(() => {
				if (_dialog != null)
				{
					TextToSpeechManager.Instance.CancelSpeech(_dialog.GUID);
					RemoveDialogFromLayout(guid);
					// The head is removed even if RemoveDialogFromLayout skipped removal because
					// the GUID did not match.
					if (DialogList.Count > 0)
					{
						DialogList.RemoveAt(0);
					}

					if (DialogList.Count > 0)
					{
						SetDialog(DialogList[0]);
					}
				}
			});
        }

		private void RemoveDialogFromLayout(Guid guid)
		{
            if(_dialog != null) {
				if (_dialog.GUID.Equals(guid))
				{
					EvletroLogger.v("Navigation: Removed dialog with guid: " + _dialog.GUID.ToString());
					try
					{
						_anchorLayout.Children.Remove(_dialog);
						_dialog = null;
					}
					catch(Exception ex) {
						EvletroLogger.e("Failed to remove dialog view: " + ex);
					}
				}
			}
		}

		private void InitiateVibration()
		{
			// Vibration only happens when the NavigationVibration app setting is the string "1".
			// Platform failures are logged and not rethrown, so the dialog still shows.
			if ("1".Equals(Profile.ProfileManager.Instance.GetAppSetting("NavigationVibration")))
			{
				try
				{
					Vibration.Vibrate(TimeSpan.FromSeconds(0.5));
				}
				catch (Exception ex)
				{
					EvletroLogger.e("Vibration Error: " + ex);
				}
			}
		}


		#endregion


		#region BottomView

		/// <summary>
		/// Sets the EvletroBottomView. The bottom could be set null.
		/// </summary>
		/// <param name="parameters">Bottom view parameters.</param>
		public void SetBottomView(BottomViewParameters parameters)
		{
			MainThreadHelper.CheckedInvokeOnMainThread(() => {

                // A previous bottom view is removed, but its event handlers are not unsubscribed
                // here.
                if (_bottomView != null)
                {
                    _anchorLayout.Children.Remove(_bottomView);
                }

				// A null parameter or a parameter without a Header clears the bottom view from the
				// layout. The _bottomView field keeps its old reference in that case.
				if (parameters != null && parameters.Header != null)
				{
					_bottomView = EvletroBottomView.CreateInstance(parameters);

					if(_bottomView != null) {
		                _bottomView.VisibleHeightChanged += OnBottomView_VisibleHeightChanged;
						_bottomView.HeaderSizeChanged += OnHeaderSizeChanged;

		                // The bottom view covers the whole layout, and as the last child added it
		                // lies above the content.
		                AbsoluteLayout.SetLayoutBounds(_bottomView, new Rectangle(0, 0, 1, 1));
		                AbsoluteLayout.SetLayoutFlags(_bottomView, AbsoluteLayoutFlags.All);

		                _anchorLayout.Children.Add(_bottomView);

		                _bottomView.PositionSet += OnBottomViewPositionSet;
					}

				}

                // The toolbar is refreshed in every case, including when the bottom view is
                // cleared.
                UpdateToolbar();
			});
		}

        /// <summary>
        /// Sets the bottom view position to the top position or, if no found position is the top position, the bottom position.
        /// 
        /// The top position will be the highest position which could be found regarding the geofence of the currently loaded map.
        /// </summary>
        public void SetBottomViewToTopOrBottomPosition() {
            _bottomView?.TranslateToBottomOrTopPosition();
        }

		/// <summary>
		/// Called if the header size changed.
		/// It could be overwritte.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		protected virtual void OnHeaderSizeChanged(object sender, double e)
		{

		}

		protected virtual void OnBottomView_VisibleHeightChanged(object sender, double e)
        {
            
        }

		protected virtual void OnBottomViewPositionSet(object sender, EventArgs e) {
			
		}

		/// <summary>
		/// Handle the map area change. AnchorBar position will change to bottom anchor point.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
        protected void mapHandler_OnOpAreaChanged(object sender, EventArgs e) {
            SetBottomViewToFixedPosition(CustomSwipeGrid.AnchorPointPosition.Bottom);
        }

		/// <summary>
		/// Returns the bottomview current anchor point position or null if it is not set.
		/// </summary>
		/// <returns>The bottom view position.</returns>
        protected CustomSwipeGrid.AnchorPointPosition? GetBottomViewCurrentAnchorPointPosition()
        {
            if (_bottomView == null) {
                return null;
            }

            return _bottomView.CurrentAnchorPointPosition;
        }

		/// <summary>
		/// Returns if the bottom view has a content or not.
		/// </summary>
		/// <value><c>true</c> if bottom view has content; otherwise, <c>false</c>.</value>
        protected bool BottomViewHasContent {
			get {
                // A view no longer in the layout still counts as having no content, even if the
                // field still holds it.
                var parent = _bottomView?.Parent;
                if (parent == null) {
                    return false;
                }
                return _bottomView?.HasContent ?? false;
            }
		}

		/// <summary>
		/// Triggers a recalculation of the bottom view size.
		/// </summary>
		public void ForceBottomViewHeightRecalculation() {
			_bottomView?.TriggerSizeChanged();
		}

		#endregion

		#region SnackBar

		/// <summary>
		/// Removes the snackbar from layout
		/// </summary>
		public void RemoveSnackbar()
		{
			MainThreadHelper.InvokeOnMainThread(() =>
			{
				// remove existing snackbar

				if (_snackBar != null)
				{
					try
					{
						// The remove runs right after the close animation is started, without
						// waiting for it to finish.
						_snackBar.CloseWithAnimation();
						_anchorLayout.Children.Remove(_snackBar);
					}
					catch(Exception ex) {
						EvletroLogger.e("Failed to remove snackbar: " + ex);
					}
				}
			});
		}

		#endregion

		#region Bottom View Position

		/// <summary>
		/// Sets the bottom view to fixed position.
		/// 
		/// The bottom view should be set before this method could trigger. 
		/// </summary>
		/// <param name="position">Position.</param>
		protected void SetBottomViewToFixedPosition(CustomSwipeGrid.AnchorPointPosition position)
		{
			if (_bottomView == null)
			{
				return;
			}

			_bottomView.SetPosition(position, true);
		}

		#endregion

		public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
		{
			base.OnNavigatedTo(mode, previousPageType);
		}

		public override void OnNavigatedFrom(NavigationMode mode)
		{
			base.OnNavigatedFrom(mode);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
        }
    }
}
