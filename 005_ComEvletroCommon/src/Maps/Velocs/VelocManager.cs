/*
 * Base for managers that poll vehicle positions for the visible map area. UpdateState stores the
 * viewport and zoom, then starts a timer loop. Every 3 seconds the loop sends a new request
 * through the subclass's StartVelocRequest, unless one is still active. The loop ends when the
 * zoom drops below the configured minimum or Abort clears the running flag. Subclasses handle
 * responses and raise VelocLayerChanged or NoVelocFound.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Veloc;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Device = Xamarin.Forms.Device;
using Rectangle = Com.Evletro.Common.Util.Basic.Rectangle;

namespace Com.Evletro.Common.Maps.Velocs
{
	public abstract class VelocManager : IHttpListener
	{
		protected PointInt _pointMin = new PointInt(0, 0);
		protected PointInt _pointMax = new PointInt(0, 0);
		protected VelocRequest _velocRequest;
		protected List<Veloc> _velocs;
		/// <summary>
		/// Starts at -1 so the zoom check fails until UpdateState has set a real zoom, unless the
		/// configured minimum is below that.
		/// </summary>
		protected float _currentMapZoomlevel = -1f;
		protected bool _isLoopRunning;
		protected bool _restartOnResume;

		private object _lockObject = new object();

		public event EventHandler<Dictionary<string, VelocSkiaImageLayer>> VelocLayerChanged;

		public event EventHandler NoVelocFound;

		public VelocManager()
        {}

		public void UpdateState(Rectangle viewport, float zoomlevel)
		{
			// A viewport with any NaN edge is ignored, keeping the previous bounds and not
			// touching the loop.
			if (double.IsNaN(viewport.Left) || double.IsNaN(viewport.Right) || double.IsNaN(viewport.Bottom) || double.IsNaN(viewport.Top))
			{
				return;
			}
			// Bounds are truncated to ints: Left and Top form the minimum corner, Right and Bottom
			// the maximum.
			_pointMin = new Com.Evletro.Common.Util.Basic.PointInt((int) viewport.Left, (int) viewport.Top);
			_pointMax = new Com.Evletro.Common.Util.Basic.PointInt((int) viewport.Right, (int) viewport.Bottom);
			_currentMapZoomlevel = zoomlevel;
			StartVelocRequestLoop();
		}

		public void StartVelocRequestLoop()
		{
			// The lock keeps two callers from both seeing no loop and starting two timers.
			lock (_lockObject)
			{
				if (_isLoopRunning)
				{
					// loop already started
					return;
				}

				if (!IsCurrentZoomlevelSuitableForVeloc())
				{
					// min zoomlevel not reached
					return;
				}

				if(_velocRequest is { IsActive: true})
				{
					//A veloc data request is running, but isLoopRunning is false
					//Lets abort the running one and  start a new one
					_velocRequest.Abort();
				}

				StartLoop();
			}
		}

		protected virtual void StartLoop()
		{
			_isLoopRunning = true;
			// Device.StartTimer repeats while the callback returns true, so the first request goes
			// out after 3 seconds, not immediately.
			Device.StartTimer(TimeSpan.FromMilliseconds(3000), () => { return RunVelocRequestLoop(); });
		}

		private bool RunVelocRequestLoop()
		{
			// Set false by Abort; the timer stops at its next tick.
			if (!_isLoopRunning)
				return false;
			
			// Dropping below the minimum zoom level stops the timer and clears
			// _isLoopRunning.
			if (!IsCurrentZoomlevelSuitableForVeloc())
			{
				if(_velocRequest != null)
					_velocRequest.Abort();
				_isLoopRunning = false;
				return false;
			}

			// One request at a time: an active request makes the tick skip instead of queueing
			// another.
			if (_velocRequest is { IsActive: true })
			{
				//Veloc Request is currently running - wait for next loop
				return true;
			}
			
			EvletroLogger.v("Start new veloc request");
			StartVelocRequest();
			return true;
		}
		
		protected abstract void StartVelocRequest();
		
		public void Abort()
		{
			if (_velocRequest != null)
			{
				_velocRequest.Abort();
			}
			_isLoopRunning = false;
		}

		protected virtual bool IsCurrentZoomlevelSuitableForVeloc()
		{
			if (_currentMapZoomlevel >= AppConfig.Instance.Map_ShowVeloc_MinZoomlevel)
			{
				return true;
			}

			return false;
		}

		protected void TriggerOnVelocLayerChanged(Dictionary<string, VelocSkiaImageLayer> velocLayers)
		{
			if (VelocLayerChanged != null)
			{
				VelocLayerChanged(this, velocLayers);
			}
		}

		public void OnContentUpdate(HttpRequest request, object newParsedObject)
		{}

		public abstract void OnAborted(HttpRequest request);

		public abstract void OnResponseReceived(HttpRequest request);

		private const string VELOC_ICON_FALLBACK = "map_veloc_unknown";

		public void InvokeNoVelocFound()
		{
			NoVelocFound?.Invoke(this, EventArgs.Empty);
		}
	}
}
