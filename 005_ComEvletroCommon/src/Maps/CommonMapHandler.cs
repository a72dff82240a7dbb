/*
 * Drives an IEvletroMapView from a selected map config and from device sensors. ChangeMapConfig
 * hands the config's backend, settings and points loader to the view. When settings are missing it
 * starts an asynchronous load and applies the config again once they arrive; it sets the initial
 * viewport only on the first call. A location manager and a compass push positions and headings
 * into the view, and both are started and stopped with the view through resume and pause.
 * Centering on the user needs a recent position, transformed from WGS84 into the map's system;
 * otherwise one fresh fix is requested first.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Maps.GIS;
using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Views;
using Mdv.CoordTrafo;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Point = Com.Evletro.Common.Util.Basic.Point;
using Rectangle = Com.Evletro.Common.Util.Basic.Rectangle;
using Size = Com.Evletro.Common.Util.Basic.Size;

namespace Com.Evletro.Common.Maps
{
	public class CommonMapHandler
	{

		public EvletroMapConfig CurrentMapConfig { get; protected set; }
		protected EvletroAnchorPage _anchorPage;
		public IEvletroMapView MapView
		{
			get; protected set;
		}

		public List<EvletroMapConfig> MapConfigs { get; set; }

		protected IEvletroCompass _compass;

		protected double _compassDegrees = 0;

		protected bool _isRotating;

        public static Boolean RotateFeatureEnabled = false;

        protected EvletroLocationManager _locationManager;
		protected bool _subscribedToLifeCycle;

		/// <summary>
		/// Raised only through InvokeBottomViewClosed, which lets subclasses fire it; nothing
		/// happens while no handler is attached.
		/// </summary>
		public event EventHandler OnBottomViewClosed;

		public event EventHandler OnOpAreaChanged;

		protected IEvletroSkiaMapLayer _snappedPointLayer;

		protected bool _centerToCurrentPositionOnStart = true;

		protected List<IEvletroSkiaMapLayer> _highlightedLayers = new List<IEvletroSkiaMapLayer>();
		protected List<IEvletroSkiaMapLayer> _oneTimeHighlightedLayers = new List<IEvletroSkiaMapLayer>();

		/// <summary>
		/// The constructor copies this list reference into MapConfigs, and UpdateGisConfig and
		/// CheckClearCachedDate iterate it directly, so it must be assigned before either of them
		/// runs.
		/// </summary>
		public static List<EvletroMapConfig> DefaultMapConfigs { get; set; }

		public CommonMapHandler(IEvletroMapView mapView, EvletroAnchorPage anchorPage, bool centerToCurrentPositionOnStart = true)
		{
			MapView = mapView;
			this._anchorPage = anchorPage;
			this._centerToCurrentPositionOnStart = centerToCurrentPositionOnStart;
            // MapView must be set before this call because InitLocationManager shows the current
            // location on it; a subclass override runs here, before that subclass's constructor
            // body.
            InitLocationManager();

			// CurrentMapConfig stays null until ChangeMapConfig is called, and methods that read
			// it, such as OnMapViewResume, need that call first.
			MapConfigs = DefaultMapConfigs;

			SubscribeToLifecyleEvents();
		}



		protected void ChangeMapConfig(EvletroMapConfig config)
		{
			CurrentMapConfig = config;

			// A zero center is taken as a view that has never been positioned.
			bool firstMapSettingsAssignment = MapView.Center.IsZero;

			MapView.DrawingBackend = CurrentMapConfig.DrawingBackend;
			MapView.MapSettings = CurrentMapConfig.EvletroMapSettings;
			MapView.SurroundingPointsLoader = CurrentMapConfig.SurroundingPointsLoader;

			// With no settings yet, the view receives null settings now. LoadCurrentMapSettings
			// re-enters this method once loading finishes, and that call takes the else branch.
			if (CurrentMapConfig.EvletroMapSettings == null)
			{
				LoadCurrentMapSettings();
			}
			else
			{
				// The handler is removed before it is added, so repeated calls keep a single
				// subscription; the caption check limits reloads to the config still shown.
				this.CurrentMapConfig.OnMapSettingsLoaded -= CurrentMapConfig_OnMapSettingsLoaded;
				this.CurrentMapConfig.OnMapSettingsLoaded += CurrentMapConfig_OnMapSettingsLoaded;
			}

			// InitMapViewport sets Center from CenterInit, so with a nonzero CenterInit every
			// later call, including the one after settings load, keeps the view's current position
			// and zoom.
			if (firstMapSettingsAssignment)
			{
				this.InitMapViewport();
			}
		}

		/// <summary>
		/// Casts the sender without checking, so the event must come from an EvletroMapConfig whose
		/// settings are loaded, and the view must already hold settings for the caption comparison.
		/// </summary>
		private void CurrentMapConfig_OnMapSettingsLoaded(object s, EventArgs e)
		{
			if (((EvletroMapConfig)s).EvletroMapSettings.Caption.Equals(this.MapView.MapSettings.Caption))
			{
				this.ChangeMapConfig((EvletroMapConfig)s);
			}
		}

		/// <summary>
		/// Applies the config's start zoom and center first, so the view has a viewport even when
		/// centering on the user returns early or waits for a fix. A position within 60 seconds is
		/// applied without animation. An older one goes through the animated path, which requests a
		/// fresh fix if CenterToCurrentPosition's own age check also fails.
		/// </summary>
		protected virtual void InitMapViewport()
		{
			MapView.Zoomlevel = CurrentMapConfig.ZoomlevelInit;
			MapView.Center = CurrentMapConfig.CenterInit;

			if (_centerToCurrentPositionOnStart)
			{
				if (EvletroLocationManager.HasPositionNotOlderThanSeconds(60))
				{
					CenterToCurrentPosition(false);
				}
				else
				{
					CenterToCurrentPosition(true);
				}
			}
		}

		private void LoadCurrentMapSettings()
		{

			// Removes itself before applying the config again, so it runs once. It also removes
			// itself in the catch, so a throwing ChangeMapConfig leaves no subscription; that
			// exception is swallowed.
			void handler(Object o, EventArgs i)
			{
				try
				{
					CurrentMapConfig.OnMapSettingsLoaded -= (handler);
					ChangeMapConfig(CurrentMapConfig);
				}
				catch
				{
					CurrentMapConfig.OnMapSettingsLoaded -= (handler);
				}
			};

			// Subscribing before starting the load means a load that completes and raises the
			// event synchronously is not missed.
			CurrentMapConfig.OnMapSettingsLoaded += handler;

			CurrentMapConfig.LoadMapSettings();
		}

		///<summary>
		/// Initializes a EvletroLocationManager with default settings. Inherited types should override this to use other locationproviders.
		/// </summary>
		protected virtual void InitLocationManager()
		{
			EvletroLocationManager lm = new EvletroLocationManager(new Util.Location.Providers.OfficialAndLEBeaconLocationProvider());
			InitLocationManager(lm);
		}

		/// <summary>
		/// Helper method for the InitLocationManager without params to set sub viewmodel specific fields
		/// </summary>
		protected void InitLocationManager(EvletroLocationManager locMgr)
		{
			_locationManager = locMgr;

			MapView.DisplayCurrentLocation = true;

			Util.Location.EvletroPosition lastPos = _locationManager.LastPosition;
			if (lastPos != null)
			{
				// Position updates pass double.MaxValue in the argument where OnHeadingChanged
				// passes compass degrees, while heading updates pass a null position.
				MapView.UpdateCurrentPosition(lastPos, double.MaxValue);
			}

			_locationManager.OnPositionAquired += LocationManager_OnPositionAquired;
			_locationManager.OnPositionError += LocationManager_OnPositionError;
			// Tracking starts at construction; OnMapViewPause stops it and OnMapViewResume starts
			// it again.
			_locationManager.StartLocationTracking(EvletroDesiredAccuracy.FINE);

			// NewInstance gives this handler its own compass object, which is started, with
			// OnHeadingChanged attached, only in OnMapViewResume.
			_compass = DependencyService.Get<IEvletroCompass>(DependencyFetchTarget.NewInstance);
		}

		protected virtual void LocationManager_OnPositionError(object sender, LocationManagerArgs e)
		{
		}

		protected virtual void LocationManager_OnPositionAquired(object sender, EvletroPosition e)
		{
			MapView.UpdateCurrentPosition(e, double.MaxValue);
		}

		/// <summary>
		/// Detaches itself before centering, so only the first fix after the GetLocationOnce
		/// request recenters the map; the permanent position handler still moves the marker.
		/// </summary>
		protected virtual void lm_OnPositionAquiredOnce(object sender, EvletroPosition e)
		{
			if (_locationManager != null)
			{
				_locationManager.OnPositionAquired -= lm_OnPositionAquiredOnce;
			}

			CenterToCurrentPosition(true);
		}

		public virtual void CenterToCurrentPosition(bool animate, double animationDuration = 400)
		{
			// Without any position the timestamp stays 0, so the age equals the current time and
			// the request branch is taken.
			long lastPositionTimestamp = 0;
			if (EvletroLocationManager.LastDeterminedPosition != null)
			{
				lastPositionTimestamp = EvletroLocationManager.LastDeterminedPosition.TimeStamp;
			}

			if (DateTimeHelper.Now() - lastPositionTimestamp < DateTimeHelper.MS_PER_MIN)
			{
				var currentPos = EvletroLocationManager.LastDeterminedPosition;

				// Without a map name there is no target system for the transformation, so the map
				// is left where it is.
				if (CurrentMapConfig.MapName == null)
				{
					return;
				}

				// Input order is longitude then latitude, x before y; on success coordOut[0] and
				// coordOut[1] are the map's x and y.
				double[] coordIn = { currentPos.Longitude, currentPos.Latitude };
				double[] coordOut = new double[2];

				bool ret = CoordTrafo.Instance.Transform("WGS84", coordIn, CurrentMapConfig.MapName, out coordOut);

				if (ret)
				{
					{

						// The level is set before the zoom is chosen, because level 0 selects
						// ZoomlevelInterchange and any other level selects
						// ZoomlevelInterchangeIndoor.
						this.MapView.Level = currentPos.Level;

						int zoomlevel = (MapView.Level == 0) ? CurrentMapConfig.ZoomlevelInterchange : CurrentMapConfig.ZoomlevelInterchangeIndoor;

						if (animate)
						{
							MapView.MoveTo(coordOut[0], coordOut[1], zoomlevel, animationDuration);
						}
						else
						{
							MapView.Zoomlevel = zoomlevel;
							MapView.Center = new Point(coordOut[0], coordOut[1]);
						}
					}
				}
				else
				{
					// On a failed transformation the view is not moved; only the library's last
					// error is logged.
					EvletroLogger.d(CoordTrafo.Instance.GetLastError() + "");
				}
			}
			else
			{
				// With a stale or missing position, one fix is requested with an 11 second
				// timeout, and lm_OnPositionAquiredOnce centers with animation when it arrives.
				if (_locationManager != null)
				{
					_locationManager.OnPositionAquired += (lm_OnPositionAquiredOnce);
					_locationManager.GetLocationOnce(EvletroDesiredAccuracy.FINE, TimeSpan.FromSeconds(11));
				}
			}
		}

		/// <summary>
		/// Reaches GIS backends either directly on a config or one level inside a combined backend;
		/// other backends are left unchanged.
		/// </summary>
		public static void UpdateGisConfig(EvletroGisObjectManagerConfiguration gisConfig)
		{
			foreach (EvletroMapConfig config in CommonMapHandler.DefaultMapConfigs)
			{
				if (config.DrawingBackend is EvletroCombinedDrawingBackend cb)
				{
					foreach (EvletroCombinedDrawingBackendConfig bkcbConfig in cb.Configs)
					{
						if (bkcbConfig.Backend is EvletroSkiaGisBackend gisBackend)
						{
							gisBackend.UpdateConfig(gisConfig);
						}
					}
				}
				else if (config.DrawingBackend is EvletroSkiaGisBackend gisBackend)
				{
					gisBackend.UpdateConfig(gisConfig);
				}
			}
		}

		public virtual void PutPointInCenter(Point center, bool useInterchangeLevel = false)
		{
			PutPointInCenter(center.X, center.Y, useInterchangeLevel);
		}

		public void PutPointInCenter(float x, float y, bool useInterchangeLevel = false)
		{
			PutPointInCenter((double)x, (double)y, useInterchangeLevel);
		}

		public void PutPointInCenter(double x, double y, bool useInterchangeLevel = false)
		{
			float? zoomLevel = null;
			if (useInterchangeLevel)
			{
				zoomLevel = CurrentInterchangeZoomlevel();
			}
			PutPointInCenter(x, y, zoomLevel);
		}

		/// <summary>
		/// For example, a view on level 0 yields ZoomlevelInterchange and a view on level 2 yields
		/// ZoomlevelInterchangeIndoor.
		/// </summary>
		public float CurrentInterchangeZoomlevel()
		{
			return (MapView.Level == 0) ? CurrentMapConfig.ZoomlevelInterchange : CurrentMapConfig.ZoomlevelInterchangeIndoor;
		}

		/// <summary>
		/// A null zoom level moves the center but keeps the current zoom.
		/// </summary>
		public void PutPointInCenter(double x, double y, float? zoomlevel)
		{
			MapView.Center = new Point(x, y);
			if (zoomlevel != null)
			{
				MapView.Zoomlevel = (float)zoomlevel;
			}
		}

		public void PutPointInCenter(float x, float y, float? zoomlevel)
		{
			PutPointInCenter((double)x, (double)y, zoomlevel);
		}

		/// <summary>
		/// Centers on the box's midpoint and zooms to fit its size into the render area. When the
		/// box cannot fit, the view recenters on start instead, unless start is zero, as it is with
		/// the overload that takes no start.
		/// </summary>
		public void CenterOnBoundingBox(Rectangle boundingBox, Point start)
		{
			if (MapView == null || MapView.MapSettings == null)
			{
				return;
			}
			else
			{
				MapView.Center = boundingBox.Mid;

				MapView.Zoomlevel = MapView.MapSettings.FittingZoomlevelForSize(boundingBox.Size, MapView.RenderSize, MapView.PointPixelRatio, out bool fitsOnMap);

				if (!fitsOnMap && !start.IsZero)
				{
					MapView.Center = start;
				}
			}
		}

		public void CenterOnBoundingBox(Rectangle boundingBox)
		{
			CenterOnBoundingBox(boundingBox, Point.Zero);
		}

		private void SubscribeToLifecyleEvents()
		{
			if (_subscribedToLifeCycle)
			{
				return;
			}

			// App sleep pauses with unregister false, so these subscriptions survive to receive
			// the resume message.
			MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, "OnAppSleep", (sender) =>
			{
				OnMapViewPause(false, true);
			});
			MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, "OnAppResume", (sender) =>
			{
				// Resume runs after 0.1 seconds, and the callback returns false so the timer fires
				// once.
				Device.StartTimer(TimeSpan.FromSeconds(0.1), () =>
				{
					OnMapViewResume(false);
					return false;
				});
			});

			this._subscribedToLifeCycle = true;
		}

		protected void UnSubscribeToLifecyleEvents()
		{
			if (!_subscribedToLifeCycle)
			{
				return;
			}

			MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(this, "OnAppSleep");
			MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(this, "OnAppResume");

			this._subscribedToLifeCycle = false;
		}

		protected void ToggleRotation()
		{
			if (!_isRotating)
			{
				Rotate();
			}
			else
			{
				StopRotation();
			}
		}

		/// <summary>
		/// Only sets the flag; the map turns in OnHeadingChanged, so it rotates only while the
		/// compass is running.
		/// </summary>
		protected void Rotate()
		{
			this._isRotating = true;
		}

		protected void StopRotation()
		{
			this._isRotating = false;
			MapView.Rotation = 0;
		}

		protected void OnHeadingChanged(object sender, double degrees)
		{
			this._compassDegrees = degrees;

			if (_isRotating)
			{
				// The heading is negated: a heading of 90 degrees sets RotationDeg to -90.
				MapView.RotationDeg = (float)-degrees;
			}

			MapView.UpdateCurrentPosition(null, degrees);
		}

		/// <summary>
		/// Needs CurrentMapConfig; when its settings are still missing, ChangeMapConfig starts
		/// loading them.
		/// </summary>
		public virtual void OnMapViewResume(bool register = true)
		{
			if (CurrentMapConfig.EvletroMapSettings == null)
			{
				ChangeMapConfig(CurrentMapConfig);
			}

			this.MapView.OnResume();

			if (register)
			{
				SubscribeToLifecyleEvents();
			}

			_locationManager?.StartLocationTracking(EvletroDesiredAccuracy.FINE);

			if (this._compass != null && _compass.IsSupported)
			{
				_compass.OnHeadingChanged += (OnHeadingChanged);
				_compass.Start();
			}
		}

		public virtual void OnMapViewPause(bool unregister = true, bool keepBottomView = false)
		{
            this.MapView.OnPause();

			if (unregister)
			{
				UnSubscribeToLifecyleEvents();
			}

			if (this._compass != null && _compass.IsSupported)
			{
				_compass.Stop();
				_compass.OnHeadingChanged -= OnHeadingChanged;
			}

			_locationManager?.StopLocationTracking();
		}

		public void SetAdditionalElementsBottomMargin(double bottomMargin)
		{
			// The additional elements get only the part of the margin the map view does not
			// already have: a map margin of 50 and a request of 80 give them 30.
			double oldMargin = MapView.GetView().Margin.Bottom;

			double marginMapView = bottomMargin - oldMargin;

			MapView.GetAdditionalElementsView().Margin = new Thickness(0, 0, 0, marginMapView);
		}
		
		public void SetMapViewBottomMargin(double bottomMargin)
		{
			MapView.GetView().Margin = new Thickness(0, 0, 0, bottomMargin);
		}

		protected void InvokeBottomViewClosed(object sender, EventArgs eventArgs)
		{
			OnBottomViewClosed?.Invoke(sender, eventArgs);
		}

		protected void InvokeOpAreaChanged(object sender, EventArgs eventArgs)
		{
			OnOpAreaChanged?.Invoke(sender, eventArgs);
		}

		/// <summary>
		/// Clears cached map data at most once per configured date. The date must be positive,
		/// already passed and later than the one stored in the profile, which defaults to 0.
		/// Storing it afterwards makes later calls return false until a later date is configured.
		/// Example: configured 1000, now 2000 and stored 0 clears and stores 1000; the next call
		/// fails because 1000 &lt; 1000 is false.
		/// </summary>
		public static bool CheckClearCachedDate()
		{
			if (AppConfig.Instance.Map_ClearCacheDate > 0 && DateTimeHelper.Now() > AppConfig.Instance.Map_ClearCacheDate
				&& long.Parse(ProfileManager.Instance.GetAppSetting("Map_ClearCacheDate", "0") as string) < AppConfig.Instance.Map_ClearCacheDate)
			{
				DefaultMapConfigs.ForEach(obj => obj.DrawingBackend.ClearCachedData());
				ProfileManager.Instance.AddAppSetting("Map_ClearCacheDate", AppConfig.Instance.Map_ClearCacheDate.ToString());
				return true;
			}
			return false;
		}
	}
}
