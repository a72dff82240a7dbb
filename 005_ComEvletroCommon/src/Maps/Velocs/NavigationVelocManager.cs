/*
 * Requests vehicles for the viewport, widened step by step, and shows only those matching a given
 * line. A failed, empty or non-matching result advances through the margins 0, 2000 and 5000.
 * Failures and empty results retry at once with the wider area, while a non-matching result waits
 * for the next loop tick. A match resets to the smallest margin, and running past the widest
 * margin wraps to it and raises NoVelocFound. A null Line shows every vehicle.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Veloc;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;
using Point = Com.Evletro.Common.Util.Basic.Point;

namespace Com.Evletro.Common.Maps.Velocs
{
    public class NavigationVelocManager : VelocManager
    {
        /// <summary>
        /// Margins added around the viewport bounds, indexed by _currentIntervalIndex.
        /// </summary>
        private List<int> _velocSearchIntervals = new List<int>() {0, 2000, 5000}; //meter
        private int _currentIntervalIndex = 0;

        public Line Line { get; set; }

        public NavigationVelocManager(Line line)
        {
            Line = line;
        }

        protected override void StartVelocRequest()
        {
            // An index past the end sends nothing.
            if (_velocSearchIntervals == null || _velocSearchIntervals.Count == 0 ||
                _velocSearchIntervals.Count - 1 < _currentIntervalIndex)
                return;

            var searchInterval = _velocSearchIntervals[_currentIntervalIndex];

            EvletroLogger.v("Increased search area for veloc to: " + searchInterval);

            // Example: viewport min (100, 200) with margin 2000 becomes (-1900, -1800); max is
            // widened the same way.
            Util.Basic.PointInt min = new Util.Basic.PointInt(_pointMin.X - searchInterval, _pointMin.Y - searchInterval);
            Util.Basic.PointInt max = new Util.Basic.PointInt(_pointMax.X + searchInterval, _pointMax.Y + searchInterval);
            _velocRequest = new VelocRequest(0, null, min, max, this);
            _velocRequest.Start();
        }

        protected override void StartLoop()
        {
            //If no veloc data available, there is no point in starting a loop!
            if (IsVelocConfigured() == false)
                return;

            //Always reset interval index
            _currentIntervalIndex = 0;
            base.StartLoop();
        }

        private bool IsVelocConfigured()
        {
            // Only the veloc URL of the Efa1 config decides; an empty or null URL keeps the loop
            // from starting.
            if (String.IsNullOrEmpty(AppConfig.Instance.EfaConfigs["Efa1"].VelocRequest_BaseUrl))
                return false;

            return true;
        }

        private void UpdateVelocSearchIntervalIndex()
        {
            // Example with three margins: the index goes 0, 1, 2, then from 2 back to 0 together
            // with NoVelocFound.
            if (_currentIntervalIndex == _velocSearchIntervals?.Count - 1)
            {
                _currentIntervalIndex = 0;
                InvokeNoVelocFound();
                return;
            }

            _currentIntervalIndex += 1;
        }

        protected override bool IsCurrentZoomlevelSuitableForVeloc()
        {
            //For now, no zoom level check
            return true;
        }

        private bool CheckIfVelocMatchesLine(Line line, Veloc veloc)
        {
            // A vehicle matches only if mode, line number and direction text all equal those of
            // the line; vehicles without line text or direction never match.
            if (veloc.Mot == line.MotTypeOrCode &&
                veloc.LineText != null && veloc.LineText.Equals(line.Number) &&
                veloc.Direction != null && veloc.Direction.Equals(line.DestinationText))
            {
                return true;
            }

            return false;
        }

        public override void OnAborted(HttpRequest request)
        {
            UpdateVelocSearchIntervalIndex();
            // An index of 0 after advancing means the widest margin just failed, so no immediate
            // retry follows.
            if (_currentIntervalIndex != 0)
            {
                if (_velocSearchIntervals?.Count > 0)
                {
                    StartVelocRequest();
                }
            }
        }

        public override void OnResponseReceived(HttpRequest request)
        {
            if (request == _velocRequest)
            {
                _velocs = ((VelocRequest) request).Vehicles;
                // The index is advanced only when no matching vehicle was found.
                if (_velocs == null || _velocs.Count == 0)
                {
                    UpdateVelocSearchIntervalIndex();
                    // Same retry rule as in OnAborted.
                    if (_currentIntervalIndex != 0)
                    {
                        if (_velocSearchIntervals?.Count > 0)
                        {
                            StartVelocRequest();
                        }
                    }

                    return;
                }

                Dictionary<string, VelocSkiaImageLayer> velocs = new Dictionary<string, VelocSkiaImageLayer>();

                IImageHelperUtils imageHelper = DependencyService.Get<IImageHelperUtils>(DependencyFetchTarget.NewInstance);
                IEvletroMapIconHelper iconHelper = EvletroMapIconHelper.DefaultImpl;
                foreach (var v in _velocs)
                {
                    if (Line == null || CheckIfVelocMatchesLine(Line, v))
                    {
                        // Unlike the default manager there is no map_veloc_default fallback, so a
                        // negative mode just yields map_veloc_ plus that number.
                        var iconName = "map_veloc_" + v.Mot + "_line_" + v.LineText?.ToLower();
                        if (!imageHelper.IconExists(iconName))
                        {
                            iconName = "map_veloc_" + v.Mot;
                        }

                        var skImage = iconHelper.ImageForFileName(iconName, imageHelper);
                        if (skImage != null)
                        {
                            var location = new Point(v.CurrentLocation.CoordX,
                                v.CurrentLocation.CoordY);
                            var iconSize = iconHelper.SizeForIcon(iconName);
                            var l = VelocSkiaImageLayer.CreateInstance(skImage, location, iconSize, v);
                            velocs.AddOrReplace(l.Veloc.Id, l);
                        }
                    }
                }

                // If vehicles arrived but none matched, the index is advanced without a new
                // request, so the next timer tick searches wider. The event is raised either way,
                // possibly with an empty dictionary.
                if (velocs?.Count > 0)
                {
                    _currentIntervalIndex = 0;
                }
                else
                {
                    UpdateVelocSearchIntervalIndex();
                }

                TriggerOnVelocLayerChanged(velocs);
            }
        }
    }
}
