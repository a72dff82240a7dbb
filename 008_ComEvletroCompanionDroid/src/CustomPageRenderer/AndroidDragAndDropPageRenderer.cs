/*
 * Renders a drag-and-drop page of favourite tiles on Android. The page has an info text, a
 * three-column grid fed by OdvGridAdapter, and a hidden bar with delete and edit drop areas below
 * the grid. A touch on a non-dummy tile starts a platform drag, and its clip label carries the
 * tile's index as text. Each drop target here (tiles, delete area, edit area) parses that label
 * back into a position. The adapter's OnDragStart, OnDragDrop and OnDragStop events become bar
 * visibility changes and MoveOdv, CalculateTrip, RemovePoint or EditPoint calls on the shared
 * page, while the page's own events push list, edit-mode and info-text changes back into the
 * views.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Evletro.Companion.Controller.Page;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Profile;
using Com.Evletro.Companion.Droid.Views;
using Evletro.Companion.Template.Page;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Java.Lang;
using Java.Lang.Reflect;
using Exception = System.Exception;
using Color = Android.Graphics.Color;
using View = Android.Views.View;

namespace Com.Evletro.Companion.Droid.CustomPageRenderer
{
	/// <summary>
	/// Keeps the page and the views it builds in fields so that page events and drag callbacks,
	/// which arrive after OnElementChanged has returned, can still reach them.
	/// </summary>
	public class AndroidDragAndDropPageRenderer : PageRenderer
	{
		protected View NativeView;

		private global::Evletro.Companion.Template.Page.DragAndDropPage _rootPage;
		private ViewGroup _rootView;
		private CompanionActivity _activity;

		private View[] views;

		private View _removeArea, _editArea;

		private OdvGridAdapter _adapter;

		/// <summary>
		/// Horizontal bar holding the delete and edit drop areas; it is visible in edit mode or
		/// while a tile other than the current-position tile is being dragged.
		/// </summary>
		private View _bottomArea;

		private TextView _infoText;

		public AndroidDragAndDropPageRenderer(Context context) : base(context)
		{
		}

		/// <summary>
		/// Builds the page: the info text, the grid of tiles (three a row) and, below it, the areas a
		/// tile is dropped on to remove or edit it; then follows the page's and the tiles' events.
		/// </summary>
		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Page> e)
		{
			base.OnElementChanged(e);
			// A null new element means the renderer is being detached, so there is no page to
			// build views for.
			if (e.NewElement == null)
			{
				return;
			}

			_rootPage = (global::Evletro.Companion.Template.Page.DragAndDropPage) e.NewElement;
			_activity = Context as CompanionActivity;

			// Height in dp is pixels divided by density, e.g. 1024 px at density 2.0 gives 512 dp,
			// which is below 600 and cuts the list; this has to run before the adapter below is
			// given the list.
			var metrics = Resources.DisplayMetrics;
			UpdateUIElementsBasedOnHeight(metrics.HeightPixels / metrics.Density);

			_infoText = new TextView(Context) { Text = Com.Evletro.Common.I18n.I18n.Get("DragAndDrop_InfoText") };

			// The adapter is handed the page's list object itself, so both see the same entries
			// until OnDataUpdated assigns a new list.
			_adapter = new OdvGridAdapter(Context, _rootPage.DraggableOdvs);
			_adapter.OnDragStart += OnOdvDragStarted;
			// Ending a drag reuses the edit-mode handler, so after any drag the bar goes back to
			// matching the page's edit mode.
			_adapter.OnDragStop += OnEditModeToggled;
			_adapter.OnDragDrop += OnOdvDropped;
			var grid = new GridView(Context);
			grid.SetNumColumns(3);
			grid.Adapter = _adapter;

			_removeArea = new TextView(Context) { Text = Com.Evletro.Common.I18n.I18n.Get("Delete") };
			_removeArea.SetBackgroundColor(Color.Red);
			_removeArea.Drag += OnRemoveAreaDrag;
			_editArea = new TextView(Context) { Text = Com.Evletro.Common.I18n.I18n.Get("Edit") };
			_editArea.SetBackgroundColor(Color.Blue);
			_editArea.Drag += OnEditAreaDrag;
			// The drop bar starts Gone; edit mode or a drag start makes it visible.
			var bottomArea = new LinearLayout(Context) { Orientation = Orientation.Horizontal, Visibility = ViewStates.Gone };
			bottomArea.AddView(_removeArea);
			bottomArea.AddView(_editArea);
			_bottomArea = bottomArea;

			var rootView = new LinearLayout(Context) { Orientation = Orientation.Vertical };
			rootView.AddView(_infoText);
			rootView.AddView(grid);
			rootView.AddView(_bottomArea);
			_rootView = rootView;
			SetUpViews();
			NativeView = _rootView;
			// The layout becomes the renderer's only child; OnLayout sizes it to the renderer's
			// full bounds.
			AddView(NativeView);

			_rootPage.OnDataUpdated += OnDataUpdated;
			_rootPage.OnEditModeChanged += OnEditModeChanged;
			_rootPage.OnInfoTextUpdated += UpdateInfoTextVisibility;
			_rootPage.CheckLocationServices += CheckLocationServices;
			// Applies the page's current state once, since the info-text event only fires on later
			// changes.
			UpdateInfoTextVisibility(this, null);
		}

		/// <summary>
		/// Raised by the page; either reports which kind of location failure applies or, when
		/// location is usable, asks the page to resolve the current position.
		/// </summary>
		public void CheckLocationServices(object sender, System.EventArgs e)
		{
			bool appLocationPermission = true;

			// Runtime permissions exist only from API 23; below that a declared permission is
			// granted at install, so the flag stays true.
			if ((int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.M)
			{
				if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(_activity, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
				{
					//if we don't check this we get app crashes on first navigation to this page
					appLocationPermission = false;
					_rootPage.LocationErrorType = LocationErrorType.LocationDisabledInApp;
				}
				else
				{
					appLocationPermission = true;
				}
			}

			if (!appLocationPermission)
			{
				_rootPage.ChangeCurrentLocationViewMode(false, DragAndDropPageController.LOCATION_DISABLED_APP);
			}
			else
			{
				// LocationMode is 0 when the device-wide location switch is off, and the default 0
				// treats a missing setting as off too.
				bool locationSystemEnabled = Settings.Secure.GetInt(this._activity.ContentResolver, Settings.Secure.LocationMode, 0) != 0;

				_rootPage.ChangeCurrentLocationViewMode(locationSystemEnabled, DragAndDropPageController.LOCATION_DISABLED_SYSTEM);

				if (locationSystemEnabled)
				{
					_rootPage.ResolveCurrentEvletroPosition();
				}
			}
		}

		/// <summary>
		/// Every place that changes edit mode or drag state routes through here, so the info text
		/// is shown only outside edit mode and when the page allows it.
		/// </summary>
		private void UpdateInfoTextVisibility(object sender, System.EventArgs e)
		{
			if (!_rootPage.IsOnEditMode && _rootPage.ShouldInfoTextBeVisible())
			{
				_infoText.Visibility = ViewStates.Visible;
			}
			else
			{
				_infoText.Visibility = ViewStates.Gone;
			}
		}

		private void UpdateUIElementsBasedOnHeight(float dpHeight)
		{
			// Screens under 600 dp keep only the first 12 tiles (four rows of three), and the
			// trimmed list is handed to ProfileManager so the stored favourites match what is
			// shown.
			if (dpHeight < 600)
			{
				_rootPage.DraggableOdvs = _rootPage.DraggableOdvs.GetRange(0, 12);

				ProfileManager.Instance.UpdateDraggableFavouriteOdvs(_rootPage.DraggableOdvs);
			}
		}

		private void OnDataUpdated(object sender, System.EventArgs e)
		{
			// The page may have replaced its list, so the adapter's reference is refreshed before
			// the grid is told to redraw.
			_adapter.DraggableOdvs = _rootPage.DraggableOdvs;

			// A Handler created without a looper binds to the calling thread's looper, so the
			// notify runs on that same thread 5 ms later.
			Handler handler = new Handler();
			System.Action notifyDataSetChanged = delegate
			{
				_adapter.NotifyDataSetChanged();
			};

			//workaround to display the last item of the list
			handler.PostDelayed(notifyDataSetChanged, 5);
		}

		/// <summary>
		/// Shows or hides the drop bar, updates the info text and makes the adapter redraw every
		/// tile with the edit-mode or normal background.
		/// </summary>
		private void OnEditModeChanged(object sender, System.EventArgs e)
		{
			if (_rootPage.IsOnEditMode)
			{
				_bottomArea.Visibility = ViewStates.Visible;
			} else
			{
				_bottomArea.Visibility = ViewStates.Gone;
			}

			UpdateInfoTextVisibility(this, null);

			_adapter.UpdateEditMode(_rootPage.IsOnEditMode);
		}

		private Com.Evletro.Common.Profile.FavouriteOdv GetOdvFromClipData(DragEvent e)
		{
			int index = 0;

			if (int.TryParse(e.ClipDescription.Label, out index))
			{
				return _rootPage.DraggableOdvs[index];
			} else
			{
				return null;
			}
		}
		//Controlling the dragging behaviour
		private void ItemLongClicked(object sender, Android.Widget.AdapterView.ItemLongClickEventArgs e)
		{
			ClipData data = ClipData.NewPlainText(((AndroidDraggableOdvView)e.View).DraggableOdv.Index.ToString(), "");
			_bottomArea.Visibility = ViewStates.Visible;
			e.View.StartDrag(data, new View.DragShadowBuilder(e.View), null, 0);

		}

		private void SetUpViews()
		{
			views = new View[_rootView.ChildCount];

			for (int i = 0; i < _rootView.ChildCount; i++)
			{
				var child = _rootView.GetChildAt(i);

				views[i] = child;
			}
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			base.OnLayout(changed, l, t, r, b);
			if (NativeView != null)
			{
				int msw = View.MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
				int msh = View.MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);
				NativeView.Measure(msw, msh);
				NativeView.Layout(0, 0, r - l, b - t);
			}
		}


		/// <summary>
		/// The delete area darkens while a dragged tile hovers over it and turns back to red on
		/// exit or drop.
		/// </summary>
		private void OnRemoveAreaDrag(object v, View.DragEventArgs arguments)
		{
			var e = arguments.Event;
			switch (e.Action)
			{
				case DragAction.Started:

					break;

				case DragAction.Entered:
					((View)v).SetBackgroundColor(Color.DarkRed);
					break;

				case DragAction.Location:
					break;

				case DragAction.Exited:
					((View)v).SetBackgroundColor(Color.Red);
					break;

				case DragAction.Drop:
					int pos = -1;
					// The clip label holds the dragged tile's grid index as text, written by
					// OdvGridAdapter.OnTouch.
					int.TryParse(arguments?.Event?.ClipDescription?.Label, out pos);

					if (pos != -1)
					{
						_rootPage.RemovePoint(pos);
					}

					((View)v).SetBackgroundColor(Color.Red);
					break;

				case DragAction.Ended:
					break;
			}
		}

		/// <summary>
		/// Mirrors the delete area with blue colors, and a drop asks the page to edit that position
		/// instead of removing it.
		/// </summary>
		private void OnEditAreaDrag(object v, View.DragEventArgs arguments)
		{
			var e = arguments.Event;
			switch (e.Action)
			{
				case DragAction.Started:

					break;

				case DragAction.Entered:
					((View)v).SetBackgroundColor(Color.DarkBlue);
					break;

				case DragAction.Location:
					break;

				case DragAction.Exited:
					((View)v).SetBackgroundColor(Color.Blue);
					break;

				case DragAction.Drop:
					int pos = -1;
					int.TryParse(arguments?.Event?.ClipDescription?.Label, out pos);

					if (pos != -1)
					{
						_rootPage.EditPoint(pos);
					}

					((View)v).SetBackgroundColor(Color.Blue);
					break;

				case DragAction.Ended:
					break;
			}
		}
		/// <summary>
		/// Also runs as OnDragStop; since every tile receives the drag-ended event, it runs once
		/// per such tile, each time resetting the bar to the page's edit mode.
		/// </summary>
		private void OnEditModeToggled(object sender, System.EventArgs arguments)
		{
			if (!_rootPage.IsOnEditMode)
			{
				_bottomArea.Visibility = ViewStates.Gone;
			}
			else
			{
				_bottomArea.Visibility = ViewStates.Visible;
			}

			UpdateInfoTextVisibility(this, null);

			_adapter.UpdateEditMode(_rootPage.IsOnEditMode);
		}

		/// <summary>
		/// The adapter passes non-null arguments only for a "current_position" tile, which hides
		/// the bar so that tile can't reach the delete or edit area; any other tile passes null and
		/// shows the bar.
		/// </summary>
		private void OnOdvDragStarted(object sender, System.EventArgs arguments)
		{
			_infoText.Visibility = ViewStates.Gone;

			if (arguments != null)
			{
				_bottomArea.Visibility = ViewStates.Gone;
			}
			else
			{
				_bottomArea.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// In edit mode a drop reorders tiles; otherwise it starts a trip from the dragged tile to
		/// the target, e.g. dragging tile 2 onto tile 5 calls CalculateTrip(2, 5).
		/// </summary>
		private void OnOdvDropped(object sender, DragAndDropPage.DraggableOdvGridEventArgs arguments)
		{
			if (_rootPage.IsOnEditMode)
            {
				_rootPage.MoveOdv(arguments.FromIndex, arguments.ToIndex);
            }
			else
            {
				_rootPage.CalculateTrip(arguments.FromIndex, arguments.ToIndex);
            }
		}
	}

	/// <summary>
	/// Supplies one AndroidDraggableOdvView per list entry and acts as touch and drag listener of
	/// every tile, turning platform drag events into its three events.
	/// </summary>
	public class OdvGridAdapter : BaseAdapter, View.IOnDragListener, View.IOnTouchListener
	{
		/// <summary>
		/// These delegates are invoked without a null check, so each one needs a handler before the
		/// first touch or drag end.
		/// </summary>
		public System.EventHandler OnDragStart;
		public System.EventHandler OnDragStop;
		public System.EventHandler<DragAndDropPage.DraggableOdvGridEventArgs> OnDragDrop;

		private Context _context;
		public List<FavouriteOdv> DraggableOdvs;

		private bool _isOnEditMode;

		public OdvGridAdapter(Context context, List<FavouriteOdv> lastOdvs)
		{
			_context = context;
			this.DraggableOdvs = lastOdvs;
			_isOnEditMode = false;
		}

		public void UpdateEditMode(bool isOnEditMode) {
			_isOnEditMode = isOnEditMode;

			// Forces GetView to run again for visible tiles, so backgrounds switch to the new
			// mode.
			NotifyDataSetChanged();
		}

		public override int Count
		{
			get
			{
				return DraggableOdvs.Count;
			}
		}

		public override long GetItemId(int position)
		{
			return 0;
		}

		/// <summary>
		/// The slot is overwritten with an entry named "Empty" rather than removed, so Count and
		/// the other tiles' positions stay the same.
		/// </summary>
		public void RemoveItem(int pos)
		{
			DraggableOdvs[pos] = new Com.Evletro.Common.Profile.FavouriteOdv { Name = "Empty" };

		}
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A recycled view is reused; a new tile is built only when the grid has none to offer.
			if (convertView == null)
			{
				convertView = new AndroidDraggableOdvView(_context, new Common.Profile.DraggableFavouriteOdv(position, DraggableOdvs[position]), parent);
			}

			AndroidDraggableOdvView point = (AndroidDraggableOdvView)convertView;
			// Rebinds on every call because a recycled tile may still hold another position's
			// entry; the Index set here is what later goes into the clip label.
			point.DraggableOdv = new Common.Profile.DraggableFavouriteOdv(position, DraggableOdvs[position]);

			// A tile being dragged keeps its half-transparent icon; refreshing it would also clear
			// its Dragging flag.
			if (!point.Dragging)
			{
				point.SetUpPointInfo(_isOnEditMode);
			}

			point.SetOnTouchListener(this);
			point.SetOnDragListener(this);
			return convertView;
		}

		/// <summary>
		/// Starts the drag on finger-down, with no long press. A dummy tile consumes the touch but
		/// never drags, and events other than Down are left to other handlers.
		/// </summary>
		public bool OnTouch(View v, MotionEvent e)
		{
			if (e.Action == MotionEventActions.Down)
			{
                ClipData data = ClipData.NewPlainText(((AndroidDraggableOdvView)v).DraggableOdv.Index.ToString(), "");

                if (!((AndroidDraggableOdvView)v).DraggableOdv.Odv.IsDummy)
                {
                    if (((AndroidDraggableOdvView)v).DraggableOdv.Odv.Type == "current_position")
                    {
                        OnDragStart(v, new System.EventArgs());
                    }
                    else
                    {
                        OnDragStart(v, null);
                    }
                    
                    v.StartDrag(data, new View.DragShadowBuilder(v), null, 0);
                    ((AndroidDraggableOdvView)v).DragStart();
                }
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each tile is both drop target and watcher of the drag. Returning true on Started
		/// registers the tile for the rest of that drag's events.
		/// </summary>
		bool View.IOnDragListener.OnDrag(View v, DragEvent e)
		{
			// Handles each of the expected events
			AndroidDraggableOdvView vw = (AndroidDraggableOdvView)v;

			int pos = -1;
			int.TryParse(e?.ClipDescription?.Label, out pos);

			switch (e.Action)
			{
				case DragAction.Started:
					// Determines if this View can accept the dragged data
					return true;
				case DragAction.Entered:
					// The label's index is compared with this tile's own index so the tile being
					// dragged doesn't highlight itself.
					if (pos != -1 && vw.DraggableOdv.Index != pos)
					{
						vw.DragEntered(_isOnEditMode);
					}

					// return true to indicate that the View can accept the dragged data.
					return true;

				case DragAction.Location:
					// We're currently dragging over the View
					return true;

				case DragAction.Exited:
					// Removes the visual highlighting
					if (pos != -1 && vw.DraggableOdv.Index != pos)
					{
						vw.DragExited(_isOnEditMode);
					}
					return true;

				case DragAction.Drop:
					if (pos != -1 && vw.DraggableOdv.Index != pos)
					{
						// In edit mode nothing can be dropped onto the current-position tile, and
						// outside edit mode nothing can be dropped onto a dummy; returning false
						// reports the drop as refused.
						if ((_isOnEditMode && vw.DraggableOdv.Odv.Type == "current_position") ||
							(!_isOnEditMode && vw.DraggableOdv.Odv.IsDummy)) return false;

						vw.DragDrop();

						// E.g. dragging the tile at index 1 onto the tile at index 4 raises
						// FromIndex 1 and ToIndex 4.
						OnDragDrop(v, new DragAndDropPage.DraggableOdvGridEventArgs { ToIndex = vw.DraggableOdv.Index, FromIndex = pos });
					}
					return true;

				case DragAction.Ended:
					// Ended reaches every registered tile, so each one restores its own look and
					// raises OnDragStop.
					vw.DragStop();

					OnDragStop(v, null);

					return true;
				default:
					break;
			}

			return false;
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}
	}
}
