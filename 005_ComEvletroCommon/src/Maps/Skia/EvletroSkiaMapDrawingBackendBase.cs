/*
 * Base class for Skia map drawing backends. It routes the explicitly implemented
 * IEvletroSkiaMapDrawingBackend and IEvletroSkiaMapDrawable members to protected abstract or
 * virtual members that subclasses supply. It holds the available zoom levels, a high-DPI flag, an
 * available-levels event raised on the main thread, and an update callback that subclasses trigger
 * through SetNeedsUpdate. By default it reports a rasterised backend with no cached data, and
 * line-object drawing does nothing.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Maps.Basic;

namespace Com.Evletro.Common.Maps.Skia
{
	public abstract class EvletroSkiaMapDrawingBackendBase : IEvletroSkiaMapDrawingBackend, IEvletroSkiaMapDrawable
	{
		private Action _setNeedsUpdateAction;

		protected          bool        _isHighDPI;

		protected List<int> _availableLevels = new List<int>(8);


		/// <summary>
		/// The event is raised on the main thread, so handlers run there; with no subscribers the
		/// call does nothing.
		/// </summary>
		protected void FireAvailableLevelsEvent (object sender, AvailableLevelsChangedEventArgs e)
		{
			MainThreadHelper.InvokeOnMainThread(() => _onAvailableLevelsChangedEvent?.Invoke(sender, e));
		}

        // IEvletroSkiaMapDrawingBackend
        #region IEvletroSkiaMapDrawingBackend
        public virtual IEnumerable<int> AvailableLevels
        { 
            // Returns the list itself, so callers see later changes subclasses make to it.
            get { return _availableLevels; }
        }

		public virtual bool IsRasterised
		{
			get { return true; }
		}

        public virtual bool IsHighDPI { get { return _isHighDPI; } }

		public virtual long CachedDataSize => 0;

		public virtual void ClearCachedData() { }

		protected event EventHandler<AvailableLevelsChangedEventArgs> _onAvailableLevelsChangedEvent;
		/// <summary>
		/// Subscriptions made through the interface land on the protected event, which subclasses
		/// raise through FireAvailableLevelsEvent.
		/// </summary>
		event EventHandler<AvailableLevelsChangedEventArgs> IEvletroSkiaMapDrawingBackend.OnAvailableLevelsChangedEvent
		{
			add { _onAvailableLevelsChangedEvent += value; }
			remove { _onAvailableLevelsChangedEvent -= value; }
		}

		bool IEvletroSkiaMapDrawingBackend.CanHandleZoomlevel (EvletroMapSettings mapSettings, float zoomlevel)
		{ 
			return CanHandleZoomlevel (mapSettings, zoomlevel);
		}

		protected abstract bool CanHandleZoomlevel (EvletroMapSettings mapSettings, float zoomlevel);
		protected abstract bool ContainsPoint		(double x, double y, double z,	EvletroMapSettings mapSettings);

		bool IEvletroSkiaMapDrawingBackend.ContainsPoint (double x, double y, double z, EvletroMapSettings mapSettings)
		{ 
			return ContainsPoint (x, y, z, mapSettings);
		}

		protected abstract int  MaxSupportedZoomlevel (EvletroMapSettings mapSettings);

		int IEvletroSkiaMapDrawingBackend.MaxSupportedZoomlevel (EvletroMapSettings mapSettings)
		{ 
			return MaxSupportedZoomlevel (mapSettings);
		}
		#endregion IEvletroSkiaMapDrawingBackend

		#region IEvletroSkiaMapDrawable
		void IEvletroSkiaMapDrawable.DrawObjects (EvletroMapDrawingContext context)
		{
			DrawObjects (context);
		}

		void IEvletroSkiaMapDrawable.DrawLineObjects (EvletroMapDrawingContext context)
		{ 
		}

		protected abstract void DrawObjects (EvletroMapDrawingContext context);
		#endregion IEvletroSkiaMapDrawable

		#region event handling
		/// <summary>
		/// Holds a single callback; a new call replaces the old one, and SetNeedsUpdate does
		/// nothing until one is set.
		/// </summary>
		public void SetUpdateAction (Action setNeedsUpdate)
		{
			_setNeedsUpdateAction = setNeedsUpdate;
		}

		public void SetNeedsUpdate ()
		{
			_setNeedsUpdateAction?.Invoke ();
		}
		#endregion event handling

		public virtual void OnPause ()
		{ 
		}

		public virtual void OnResume ()
		{ 
		}
	}
}
