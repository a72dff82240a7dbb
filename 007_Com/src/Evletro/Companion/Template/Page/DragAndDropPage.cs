/*
 * Drag-and-drop trip planner over a fixed grid of favourite places, where dragging one slot onto
 * another starts a trip search between the two. The slot list comes from ProfileManager and is
 * written back after each change; a first run is seeded with a current-position slot and 14 empty
 * dummy slots. A DragAndDropPageController resolves the device position and reports the location
 * state through PASS_MESSAGE commands, which switch the current-position icon and record why
 * location is off. The grid view is driven through the public EventHandler fields (data updated,
 * edit mode, info text, location check) and calls back into CalculateTrip, MoveOdv, RemovePoint
 * and EditPoint by slot index. App lifecycle handling is split by platform: Android relies on the
 * appearing and disappearing hooks, while the other platforms subscribe to the OnAppResume and
 * OnAppSleep messages.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views.Utils;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Template.Page;
using Evletro.Companion.Controller.Page;
using Xamarin.Forms;

namespace Evletro.Companion.Template.Page
{
	/******************************************************
	*
	*  Template Page.
	*  Drag And Drop Page.
	*
	******************************************************/
	public class DragAndDropPage : EvletroContentPage, PageControllerListener
	{
		/// <summary>
		/// Source of the resolved CurrentOdv that replaces the "current_position" placeholder when
		/// a trip is calculated.
		/// </summary>
		private DragAndDropPageController _dragAndDropPageController;
		public EventHandler OnDataUpdated;
		public EventHandler CheckLocationServices;
		public EventHandler OnEditModeChanged;
		public EventHandler OnInfoTextUpdated;
		
		/// <summary>
		/// Slot order is grid order; dummy entries mark free cells, and index 0 is checked by
		/// ShouldInfoTextBeVisible.
		/// </summary>
		public List<FavouriteOdv> DraggableOdvs;

		/// <summary>
		/// Stops a second registration with MessagingCenter, which would otherwise run each resume
		/// and sleep callback twice.
		/// </summary>
		private bool _subscribedToLifeCycle;
		
		public bool IsOnEditMode { get; set; }

		public bool IsGPSEnabled { get; set; }

		public PageController PageController { get; set; }

		public string TitleText { get; private set; }

		public LocationErrorType LocationErrorType { get; set; }
		
		public DragAndDropPage()
		{
			Title = I18n.Get("Sidebar_DragAndDrop");
			
			DraggableOdvs = ProfileManager.Instance.GetDraggableFavouriteOdvs();
			
			// Seeding happens only when the profile has no slots at all; IsGPSEnabled is still
			// false at this point, so the seeded icon is the disabled one.
			if (DraggableOdvs.Count == 0)
			{
				DraggableOdvs.Add(new FavouriteOdv
				{
					Name = I18n.Get("CurrentPosition"),
					Label = I18n.Get("CurrentPosition"),
					Type = "current_position",
					IconName = IsGPSEnabled ? "dragandrop_current_active" : "dragandrop_current_disabled"
				});
				
				for (var i=0;i<14;i++)
				{
					DraggableOdvs.Add(new FavouriteOdv(){IsDummy = true});
				}
			}
			
			// Saves the list, including any seeded slots, so later reads from ProfileManager
			// return the same layout.
			ProfileManager.Instance.UpdateDraggableFavouriteOdvs(DraggableOdvs);
			IsOnEditMode = false;
			
			// The current-position icon always starts as disabled and becomes active only after
			// the controller sends LOCATION_ACTIVE.
			foreach (var odv in DraggableOdvs)
			{
				if ("current_position".Equals(odv.Type))
				{
					odv.IconName = "dragandrop_current_disabled";
					break;
				}
			}
			_dragAndDropPageController = new DragAndDropPageController();
			_dragAndDropPageController.ControllerListener = this;
			// Subscribes on every platform at construction; on Android it is never undone, because
			// OnDisappearing only pauses the controller there.
			SubscribeToLifecyleEvents();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			if (Device.RuntimePlatform == Device.Android)
			{
				CheckLocationServices?.Invoke(this, EventArgs.Empty);
			}
			else
			{
				SubscribeToLifecyleEvents();
			}
			// The position is requested on each appearance, so that CurrentOdv is as fresh as
			// possible before a drag.
			ResolveCurrentEvletroPosition();
		}

		public void ResolveCurrentEvletroPosition()
		{
			_dragAndDropPageController.ResolveCurrentEvletroPosition();
		}
		
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			if (Device.RuntimePlatform == Device.Android)
			{
				_dragAndDropPageController.Pause();
			}
			else
			{
				UnSubscribeToLifecyleEvents();
			}
		}

		private void SubscribeToLifecyleEvents()
		{
			if (_subscribedToLifeCycle)
			{
				return;
			}
			
			// On resume the position is resolved again; on iOS the view is also asked to check
			// location services.
			MessagingCenter.Subscribe<Application>(this, "OnAppResume", (sender) =>
			{
				ResolveCurrentEvletroPosition();
				if (Device.RuntimePlatform == Device.iOS)
				{
					CheckLocationServices?.Invoke(this, EventArgs.Empty);
				}
			});
			
			MessagingCenter.Subscribe<Application>(this, "OnAppSleep", (Sender) =>
			{
				_dragAndDropPageController.Pause();
			});
			
			_subscribedToLifeCycle = true;
		}
		
		private void UnSubscribeToLifecyleEvents()
		{
			if (!_subscribedToLifeCycle)
			{
				return;
			}
			MessagingCenter.Unsubscribe<Application>(this, "OnAppSleep");
			MessagingCenter.Unsubscribe<Application>(this, "OnAppResume");
			_subscribedToLifeCycle = false;
		}

		public bool ShouldInfoTextBeVisible()
		{
			// True only when slot 0 is the current position and every other slot is a dummy, e.g.
			// [current, 14 dummies] gives true, while any real favourite gives false.
			var isInfoTextVisible = "current_position".Equals(DraggableOdvs[0].Type);
			if (isInfoTextVisible)
			{
				for (var i = 1; i < DraggableOdvs.Count; i++)
				{
					if (!DraggableOdvs[i].IsDummy)
					{
						isInfoTextVisible = false;
					}
				}
			}

			return isInfoTextVisible;
		}
		
		
		/// <summary>
		/// Both indexes are grid slots; a drag that touches the current-position slot needs GPS
		/// enabled and a resolved CurrentOdv, and otherwise a dialog is shown and no trip is
		/// started.
		/// </summary>
		public void CalculateTrip(int fromIndex, int toIndex)
		{
			Odv fromOdv = DraggableOdvs[fromIndex];
			Odv toOdv = DraggableOdvs[toIndex];

			if (!IsGPSEnabled)
			{
				if (toOdv.Type.Equals("current_position") || fromOdv.Type.Equals("current_position"))
				{
					ShowGPSDisabledDialog();
					return;
				}
			}

			if (toOdv.Type.Equals("current_position") || fromOdv.Type.Equals("current_position"))
			{
				if (_dragAndDropPageController.CurrentOdv == null)
				{
					ShowCurrentLocationNotFoundDialog();
					return;
				}
			}
			
			// The placeholder slot has no coordinates, so the controller's resolved position takes
			// its place before origin and destination are stored.
			if (_dragAndDropPageController.CurrentOdv != null && toOdv.Type.Equals("current_position"))
			{
				toOdv = _dragAndDropPageController.CurrentOdv;
			}
			else if (_dragAndDropPageController.CurrentOdv != null && fromOdv.Type.Equals("current_position"))
			{
				fromOdv = _dragAndDropPageController.CurrentOdv;
			}
			
			// The trip result page reads origin and destination from these global values, so both
			// must be stored before it is pushed.
			GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN, fromOdv);
			GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION, toOdv);

			NavigationManager.Instance.PushAsync(TripResultPage.CreateInstance(), false);
		}
		
		private void ShowCurrentLocationNotFoundDialog()
		{
			MainThreadHelper.InvokeOnMainThread(async () =>
			{
				await Application.Current.MainPage.DisplayAlert(I18n.Get("CurrentPosition"), I18n.Get("Error_CurrentPosition"), I18n.Get("Ok"));
			});
		}

		private void ShowGPSDisabledDialog()
		{
			if (Device.RuntimePlatform == Device.Android)
			{
				MainThreadHelper.InvokeOnMainThread(async () =>
				{
					// The dialog text and the settings screen that opens depend on
					// LocationErrorType: app permission settings for LocationDisabledInApp, system
					// GPS settings otherwise.
					bool accepted = await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"),  
						LocationErrorType == LocationErrorType.LocationDisabledInApp ? I18n.Get("Error_CurrentPosition_AppPermission") : I18n.Get("Error_CurrentPosition_Disabled"), 
						I18n.Get("SwitchToGPSSettings"), 
						I18n.Get("SwitchToGPSSettingsConfirm"));
					if (accepted)
					{
						if (LocationErrorType == LocationErrorType.LocationDisabledInApp)
						{
							DependencyService.Get<IPermissionManager>().OpenPermissionSettings();
						}
						else 
						{
							DependencyService.Get<IOpenGPSSettings>().OpenGPSSettings();
						}
					}
				});
			}
			else
			{
				// Platforms other than Android only get an OK notice, with no link to settings.
				MainThreadHelper.InvokeOnMainThread(() =>
				{
					Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Error_CurrentPosition_Disabled"), I18n.Get("Ok"));
				});
			}
		}

		public void MoveOdv(int fromIndex, int toIndex)
		{
			// The two slots trade places instead of shifting the others, e.g. moving 0 to 3 puts
			// the old slot 3 at 0.
			var tempOdv = DraggableOdvs[fromIndex];
			DraggableOdvs[fromIndex] = DraggableOdvs[toIndex];
			DraggableOdvs[toIndex] = tempOdv;
			
			OnDataUpdated.Invoke(this, EventArgs.Empty);
			ProfileManager.Instance.UpdateDraggableFavouriteOdvs(DraggableOdvs);
		}

		public void RemovePoint(int index)
		{
			// The profile is the owner of the list, so it is read back after removal instead of
			// being edited in place.
			ProfileManager.Instance.RemoveDraggableFavouriteOdv(index);
			DraggableOdvs = ProfileManager.Instance.GetDraggableFavouriteOdvs();
			OnDataUpdated.Invoke(this, EventArgs.Empty);
			UpdateToolbar();
		}

		public void EditPoint(int index)
		{
			// Passes the slot and its index so the stop finder can write the edited place back to
			// the same position.
			Navigation.PushAsync(new StopFinderPage(false, StopFinderPageController.USAGETYPE_DRAGGABLEPOINT_EDIT, DraggableOdvs[index], index), Device.RuntimePlatform == Device.iOS);
		}

		public class DraggableOdvGridEventArgs
		{
			public int FromIndex { get; set; }
			public int ToIndex { get; set; }
		}
		
		/// <summary>
		/// When the grid is full the add button is left out and only the edit toggle is shown.
		/// </summary>
		protected void UpdateToolbar(bool isGridFull)
		{
			var absoluteLayout = new List<EvletroToolbarItem>();
			
			
			if (!isGridFull)
			{
				var buttonAdd = new EvletroToolbarItem(
                    I18n.Get("Edit"),
					ImageHelper.GetIconPath("toolbar_add_via"),			
					() =>
					{					       
						Navigation.PushAsync(new StopFinderPage(false, StopFinderPageController.USAGETYPE_DRAGGABLEPOINT), Device.RuntimePlatform == Device.iOS);
					},
					ToolbarItemOrder.Primary);
				absoluteLayout.Add(buttonAdd);
			}
			
			var buttonEdit = new EvletroToolbarItem(I18n.Get("Edit"), ImageHelper.GetIconPath("toolbar_edit"), () =>
			{    
				// Flipping edit mode also switches the title, so the user can tell the grid is in
				// edit mode.
				IsOnEditMode = !IsOnEditMode;
				OnEditModeChanged?.Invoke(this, EventArgs.Empty);
				Title = IsOnEditMode ? I18n.Get("DraggablePointEdit") : I18n.Get("Sidebar_DragAndDrop");
			}, ToolbarItemOrder.Primary);
			absoluteLayout.Add(buttonEdit);
			
			ToolbarHelper.UpdateToolbar(this, absoluteLayout);
		}

		/// <summary>
		/// The parameterless form always shows the add button; OnNavigatedTo calls
		/// UpdateToolbar(true) when no dummy slot is left.
		/// </summary>
		protected override void UpdateToolbar()
		{
			UpdateToolbar(false);
		}
		
		public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
		{
			base.OnNavigatedTo(mode,previousPageType);
			// Coming back from the stop finder can change slots, so the list is reloaded from the
			// profile before the view is refreshed.
			if (mode.Equals(NavigationMode.Back))
			{
				DraggableOdvs = ProfileManager.Instance.GetDraggableFavouriteOdvs();
				OnDataUpdated?.Invoke(this, EventArgs.Empty);
			}
			
			OnInfoTextUpdated?.Invoke(this, EventArgs.Empty);
			
			// The grid is full when no dummy slot remains, e.g. 15 real places out of 15 slots.
			var isGridFull = true;
			foreach (var odv in DraggableOdvs)
			{
				if (odv.IsDummy)
				{
					isGridFull = false;
					break;
				}
			}

			if (isGridFull)
			{
				UpdateToolbar(true);
			}
			
			CheckLocationServices?.Invoke(this, EventArgs.Empty);
		}

		public void OnCommandTriggered(PageController source, EvletroCommand cmd)
		{
			if (cmd.CommandAction.Equals(EvletroCommandAction.PASS_MESSAGE))
			{
				var message = (string) cmd.GetParameter(EvletroCommandParameter.MESSAGE);
				// LOCATION_ACTIVE enables the current position, both disabled messages disable it,
				// and any other message is ignored.
				if (DragAndDropPageController.LOCATION_ACTIVE.Equals(message))
				{
					ChangeCurrentLocationViewMode(true, null);
				}
				else if (DragAndDropPageController.LOCATION_DISABLED_APP.Equals(message) || DragAndDropPageController.LOCATION_DISABLED_SYSTEM.Equals(message))
				{
					ChangeCurrentLocationViewMode(false, message);
				}
			}
		}
		
		public void ChangeCurrentLocationViewMode(bool isEnabled, string message)
		{
			IsGPSEnabled = isEnabled;
			if (isEnabled)
			{
				foreach (var odv in DraggableOdvs)
				{
					// Enabling switches every current-position slot whose icon shows disabled and
					// then raises a single data update.
					if (odv.Type.Equals("current_position") && odv.IconName.Equals("dragandrop_current_disabled"))
					{
						odv.IconName = "dragandrop_current_active";
					}					
				}
				OnDataUpdated?.Invoke(this, EventArgs.Empty);
			}
			else
			{
				// Disabling switches only the first active current-position slot and raises the
				// update only if one was found.
				foreach (var odv in DraggableOdvs)
				{
					if (odv.Type.Equals("current_position") && odv.IconName.Equals("dragandrop_current_active"))
					{
						odv.IconName = "dragandrop_current_disabled";
						OnDataUpdated?.Invoke(this, EventArgs.Empty);
						break;
					}					
				}

				// Any message other than LOCATION_DISABLED_APP, including null, is stored as a
				// system-level location error.
				LocationErrorType = DragAndDropPageController.LOCATION_DISABLED_APP.Equals(message) ? LocationErrorType.LocationDisabledInApp : LocationErrorType.LocationDisabledInSystem;
			}
		}
	}
}
