/*
 * Draws each trip as a vertical column. A header box shows the most important ticket's fare and
 * the trip duration. Circles on white backdrops mark departure and arrival, and public transport
 * legs get a mode icon, a line label and status icons. Footpaths are drawn as dashed lines.
 * DrawTrip resets _lastLineDescriptionBottom before the base drawing, and the label code then uses
 * it to skip labels that would overlap the one drawn before. The header ticket box and the whole
 * column are added to HitLayers for tap detection.
 */
using System;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.TripGraphic;
using SkiaSharp;
using System.Collections.Generic;
using Com.Evletro.Common.Util;
using Xamarin.Forms;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Efa.Views;

namespace ElbeZa.Views {
	public class TELVILIATripGraphicTripDrawer : TripGraphicTripDrawer {
		//fields added to TripGraphicTripDrawer
		private SKPaint _ticketInfoPaint;
		private SKPaint _ticketInfoBackgroundPaint;

		/// <summary>
		/// Icon size for the current leg: _motIconSize, or less when the leg is too short for it.
		/// </summary>
		private float _customTELVILIAMotIconSize;
		/// <summary>
		/// Lowest y of the last drawn line label or status icon in the current trip; a new label
		/// must start more than 10 units below it.
		/// </summary>
		private float _lastLineDescriptionBottom = 0;

		private SKPaint _startAndEndCircle = new SKPaint {
			IsAntialias = true,
			Style = SKPaintStyle.Fill,
			Color = SKColor.Parse ("777777")
		};

		/// <summary>
		/// Fills a rectangle behind each end circle so the leg line does not show through next to
		/// it.
		/// </summary>
		private SKPaint _startAndEndCircleBackground = new SKPaint {
			IsAntialias = true,
			Style = SKPaintStyle.Fill,
			Color = SKColor.Parse ("ffffff")
		};

		public TELVILIATripGraphicTripDrawer(List<Trip> trips, TripGraphicHelper geometryHelper) : base(trips, geometryHelper)
		{
		}

		protected override void DrawTrip()
		{
			// Reset before the base drawing so the overlap check for labels starts fresh for each
			// trip instead of using the previous trip's bottom.
			_lastLineDescriptionBottom = 0;
			base.DrawTrip ();
		}

		protected override void InitValues()
		{
			base.InitValues ();
			_motIconSize = 30 * _geometryHelper.Scale;
			_textSize = 13 * _geometryHelper.Scale;

		}

		protected override void InitPaints()
		{
			base.InitPaints ();
			_ticketInfoPaint = new SKPaint() {
				IsAntialias = true,
				Style = SKPaintStyle.Fill,
				Color = SKColor.Parse("ffffff"),
				TextAlign = SKTextAlign.Center,
				TextSize = _textSize,
				Typeface = SKTypeface.FromFamilyName("sans-serif")
			};

			_ticketInfoBackgroundPaint = new SKPaint() {
				IsAntialias = true,
				Style = SKPaintStyle.Fill,
			};

			//set color of site paint background with color transparent blended
			Color secondaryColor = (Color) Application.Current.Resources ["SecondaryColor"];
			// Converts the Xamarin.Forms channels, which are 0 to 1 doubles, to a six-digit hex
			// string; e.g. R=1.0, G=0.5, B=0 gives FF7F00, since 127.5 truncates to 127. Alpha is
			// not included, so the parsed colour is opaque.
			string colorHex = string.Format ("{0:X2}{1:X2}{2:X2}", (int)(secondaryColor.R * 255), (int)(secondaryColor.G * 255), (int)(secondaryColor.B * 255));
			_ticketInfoBackgroundPaint.Color = SKColor.Parse(colorHex);
		}

		#region override

		protected override void DrawTripDepartureTime()
		{
			base.DrawTripDepartureTime ();

			float radius = GetCircleRadius();
			//draw circle
			float centerX = GetPartialTripCenterX ();
			float top = GetPartialTripYTop(GetFirstPartialTrip());
			// Covers 1.5 radii below the first leg's top, across the circle's width; with Scale 2
			// the radius is 8, giving a 16 by 12 rectangle behind the circle's lower half.
			SKRect background = new SKRect (
				                    centerX - radius,
				                    top,
				                    centerX + radius,
				                    top + (radius * 1.5f)
			                    );
			_canvas.DrawRect (background, _startAndEndCircleBackground);

			_canvas.DrawCircle (centerX, top, radius, _startAndEndCircle);

		}

		protected override void DrawTripArrivalTime()
		{
			base.DrawTripArrivalTime ();
			float radius = GetCircleRadius();
			//draw background
			float centerX = GetPartialTripCenterX ();
			float bottom = GetPartialTripYBottom(GetLastPartialTrip());
			// Mirror of the departure end: the backdrop reaches 1.5 radii up from the last leg's
			// bottom, and the circle is centred on that bottom.
			SKRect background = new SKRect (
				centerX - radius,
				bottom - (radius * 1.5f),
				centerX + radius,
				bottom
			);
			_canvas.DrawRect (background, _startAndEndCircleBackground);

			_canvas.DrawCircle (centerX, bottom, radius, _startAndEndCircle);

		}

		protected override void DrawTripHeader()
		{
			// Shown when the trip has no tickets or no ticket is chosen.
			string ticketInfo = I18n.Get("TicketInfo_NotAvailable");
			//search most important ticket
			if (_currentTrip.Tickets != null && _currentTrip.Tickets.Count > 0) {
				Ticket mostImportantTicket = null;
				// With a single-ticket identifier configured, the first ticket whose name matches
				// it or whose key is the artificial single-ticket key wins. Otherwise, or when
				// none matches, the customizer picks, and a null result keeps the not-available
				// text.
				if (AppConfig.Instance.Ticket_SingleTicketIdentifier != null) {
					//there is a single-ticket
					foreach (Ticket t in _currentTrip.Tickets) {
						if (t.Name.Equals (AppConfig.Instance.Ticket_SingleTicketIdentifier) || t.Key.Equals (TicketingCustomizer.ARTIFICIAL_SINGEL_TICKET_KEY)) {
							mostImportantTicket = t;
							break;
						}
					}
					if (mostImportantTicket == null) {
						mostImportantTicket = AppConfig.Instance.Ticketing_Customizer.GetMostImportantTicket (_currentTrip);
					}
				} else
					mostImportantTicket = AppConfig.Instance.Ticketing_Customizer.GetMostImportantTicket (_currentTrip);
				if (mostImportantTicket != null)
					ticketInfo = mostImportantTicket.FormattedFare;
			} 
		
			float centerX = GetPartialTripCenterX ();
			// The fare box sits at a fixed y of 50, and the duration box directly below it, offset
			// by the fare box's height.
			float bottomY = 50;
			string duration = DateTimeHelper.GetDurationStringFromDepartureToArrival (_currentTrip.RealtimeDepartureStamp, _currentTrip.RealtimeArrivalStamp);
			SKRect rect = DrawTextWithBackground (ticketInfo, centerX, bottomY, _geometryHelper.TripPaddingHorizontal, 50, 5, 5, _ticketInfoPaint, _ticketInfoBackgroundPaint);
			DrawTextWithBackground (duration, centerX, bottomY + rect.Height, _geometryHelper.TripPaddingHorizontal, 50, 5, 5, _tripTimeLabelPaint, _textBackgroundPaint);
			// Only the fare box becomes a ticket hit layer; the duration box is not tappable.
			TripGraphicHitLayer layer = new TripGraphicHitLayer (_currentTrip, rect);
			layer.Type = HitLayerType.TicketView;
			HitLayers.Add (layer);
		}

		protected override void DrawPublicTransportContent()
		{
			DrawMotIcon();
			DrawLineInfos();

		}

		private void DrawMotIcon()
		{
			
			// Keeps 5 scaled units of margin. Below 15 scaled units no icon is drawn, and between
			// that and _motIconSize the icon shrinks to fit; e.g. Scale 1 and leg height 25 give
			// available 20, so a 20-unit icon instead of 30.
			float availableHeight = GetPartialTripHeight(_currentPartialTrip) - 5 * _geometryHelper.Scale;
			if (availableHeight < 15 * _geometryHelper.Scale) {
				//do not draw icon
				return;
			}
			if (availableHeight < _motIconSize) {
				_customTELVILIAMotIconSize = availableHeight;
			} else {
				_customTELVILIAMotIconSize = _motIconSize;
			}
			SKImage icon = GetMotImageOfCurrentPT ();
			float motShiftVertical = GetVerticalMotShift ();

			if (icon != null) {
				float circleRadius = GetCircleRadius ();
				float left = GetPartialTripCenterX () - (_customTELVILIAMotIconSize / 2);
				// Centres the icon on the leg's midpoint shifted by half of GetVerticalMotShift,
				// which is the same centre as GetMotIconCenter, then subtracts half the icon size
				// to get its top.
				float top = ((GetPartialTripYTop (_currentPartialTrip) + GetPartialTripYBottom (_currentPartialTrip) + motShiftVertical) / 2) - (_customTELVILIAMotIconSize / 2);
				float right = left + _customTELVILIAMotIconSize;
				float bottom = top + _customTELVILIAMotIconSize;
				SKRect target = new SKRect (left, top, right, bottom);
				_canvas.DrawImage (icon, target, null);

			}
		}

		private float GetVerticalMotShift()
		{
			float motShiftVertical = 0;
			// The first leg moves down 1.5 radii, away from the departure circle, and the last leg
			// moves up by the same amount. A single-leg trip matches only the first branch.
			if (_currentPartialTrip.Equals(GetFirstPartialTrip())) {
				motShiftVertical = GetCircleRadius () * 1.5f;
			} else if (_currentPartialTrip.Equals(GetLastPartialTrip())) {
				motShiftVertical = -GetCircleRadius () * 1.5f;
			}
			return motShiftVertical;
		}

		protected override void DrawFootwalk()
		{
			//draw like walking icon with draw line
			float top = GetPartialTripYTop (_currentPartialTrip);
			// The dashed line spans the gap between neighbouring legs rather than this leg's own
			// bounds. The first leg runs to the next leg's top, the last from the previous leg's
			// bottom, and a middle leg from its predecessor's bottom to its successor's top. A
			// single-leg trip keeps its own bounds.
			float bottom = GetPartialTripYBottom (_currentPartialTrip);
			//top & bottom - first and last partial trip need to change top and bottom cause they have on either top or bottom a departure/arrival time with circle
			if (_currentPartialTripIndex == 0) {
				//first partial trip
				if (_currentTrip.PartialTrips.Count - 1 > _currentPartialTripIndex) {
					//if there are more than one partial trips
					bottom = GetPartialTripYTop (_currentTrip.PartialTrips [_currentPartialTripIndex + 1]);
				}

			} else if (_currentPartialTripIndex == _currentTrip.PartialTrips.Count - 1) {
				//last partial trip
				if (_currentPartialTripIndex > 0) {
					top = GetPartialTripYBottom (_currentTrip.PartialTrips [_currentPartialTripIndex - 1]);
				}
				//else there are only 1 partial trip
			} else {
				top = GetPartialTripYBottom (GetPartialTripPredecessor ());
				bottom = GetPartialTripYTop (GetPartialTripSuccessor ());
			}
			float centerX = GetPartialTripCenterX ();
			// Dashes and gaps of 3 scaled units each, with phase 3. The effect is assigned to the
			// footpath paint, which DrawManualFootwalk also uses.
			SKPathEffect dash = SKPathEffect.CreateDash (new float[] { 3 * _geometryHelper.Scale , 3 * _geometryHelper.Scale }, 3 * _geometryHelper.Scale);
			_partialTripFootwalkLinePaint.PathEffect = dash;
			_canvas.DrawLine (centerX, top, centerX, bottom, _partialTripFootwalkLinePaint);
			DrawFootWalkWalkingAndWaiting (top, bottom);
		}

		/// <summary>
		/// Left empty, so footpaths show only the dashed line, with no walking or waiting
		/// decorations.
		/// </summary>
		protected override void DrawFootWalkWalkingAndWaiting (float top, float bottom)
		{
			//do not draw nothing
		}

		protected override void DrawManualFootwalk()
		{
			//Special case: draw only a vertical line between both partial trip
			float top = GetPartialTripYBottom (_currentPartialTrip);
			// Reads the following leg, so the current leg must not be the last one.
			float bottom = GetPartialTripYTop (_currentTrip.PartialTrips [_currentPartialTripIndex + 1]);
			float centerX = GetPartialTripCenterX ();
			_canvas.DrawLine (centerX, top, centerX, bottom, _partialTripFootwalkLinePaint);
		}

		#endregion

		#region CustomViewMethods


		private float GetCircleRadius()
		{
			// E.g. Scale 2 gives a radius of 8.
			return 4 * _geometryHelper.Scale;
		}

		private void DrawLineInfos()
		{
			// Falls back to the line name when the number is null or empty.
			string label = _currentPartialTrip.Line.Number;
			if (string.IsNullOrEmpty (label)) {
				//use name instead
				label = _currentPartialTrip.Line.Name;
			}
			SKRect labelBounds = new SKRect ();
			_partialTripLabelPaint.MeasureText (label, ref labelBounds);
			SKRect dotsBounds = new SKRect (); 
			_partialTripLabelPaint.MeasureText ("...", ref dotsBounds);
			// The width limit is TripWidth × 40, which is 60 × ScaleX with this view's helper. A
			// wider label first loses two characters, then one at a time until it plus "..." fits,
			// and then "..." is appended.
			if (labelBounds.Width > _geometryHelper.TripWidth * 40) {
				label = label.Substring (0, label.Length - 2);
				_partialTripLabelPaint.MeasureText (label, ref labelBounds);
				while (labelBounds.Width + dotsBounds.Width > _geometryHelper.TripWidth * 40) {
					label = label.Substring (0, label.Length - 1);
					_partialTripLabelPaint.MeasureText (label, ref labelBounds);
				}
				label = label + "...";
				_partialTripLabelPaint.MeasureText (label, ref labelBounds);

			}
			// x is the column centre plus half the nominal icon size, a 4-unit scaled gap and half
			// the label width. It uses _motIconSize even when the drawn icon was shrunk.
			float x = GetPartialTripCenterX () + _motIconSize / 2 + 4 * _geometryHelper.ScaleX + labelBounds.Width / 2;
			float y = GetMotIconCenter() + labelBounds.Height / 2;
			// A label whose top is not more than 10 units below the last drawn bottom is skipped,
			// and its status icons are skipped with it.
			if (y - labelBounds.Height > _lastLineDescriptionBottom + 10) {
				_lastLineDescriptionBottom = y;
				DrawTextWithBackground (label, x, y, _partialTripLabelPaint);
				DrawAdditionalInfos (y);
			}
		}

		private void DrawAdditionalInfos(float y)
		{
			float iconSize = 8 * _geometryHelper.Scale;
			// The flag follows IsRealtimeMonitored, not whether the realtime image was found, so
			// on monitored legs the notes icon always takes the second slot. Icons are 8 scaled
			// units square, 4 scaled units below y; the second slot sits a further icon size plus
			// 4 units to the right.
			bool additionalInfoDrawn = _currentPartialTrip.IsRealtimeMonitored;
			if (additionalInfoDrawn) {
				SKImage realtimeImage = GetRealtimeImage ();
				if (realtimeImage != null) {
					float x = GetPartialTripCenterX () + _motIconSize / 2 + 4 * _geometryHelper.ScaleX;
					float y1 = y + 4 * _geometryHelper.ScaleY;
					float right = x + iconSize;
					float bottom = y1 + iconSize;
					SKRect target = new SKRect (x, y1, right, bottom);
					_canvas.DrawImage (realtimeImage, target, null);
					_lastLineDescriptionBottom = bottom;
				}
			}
			if (_currentPartialTrip.Notes.Count > 0) {
				//there are line annotations
				SKImage image = GetImage ("graphic_view_notify");
				if (image != null) {
					if (additionalInfoDrawn) {
						//there is already an image drawn left to this image
						float x = GetPartialTripCenterX () + _motIconSize / 2 + 8 * _geometryHelper.ScaleX + iconSize;
						float y1 = y + 4 * _geometryHelper.ScaleY;
						float right = x + iconSize;
						float bottom = y1 + iconSize;
						SKRect target = new SKRect (x, y1, right, bottom);
						_canvas.DrawImage (image, target, null);
						_lastLineDescriptionBottom = bottom;
					} else {
						//there is no image drawn left to this image
						float x = GetPartialTripCenterX () + _motIconSize / 2 + 4 * _geometryHelper.ScaleX;
						float y1 = y + 4 * _geometryHelper.ScaleY;
						float right = x + iconSize;
						float bottom = y1 + iconSize;
						SKRect target = new SKRect (x, y1, right, bottom);
						_canvas.DrawImage (image, target, null);
						_lastLineDescriptionBottom = bottom;
					}
				}
			}
		}

		private SKImage GetRealtimeImage()
		{
			long realtime = _currentPartialTrip.Destination.RealTime;
			long planned = _currentPartialTrip.Destination.PlannedTime;
			// Times of 0 or -1 count as missing and give no icon. A realtime later than planned
			// shows a delay; an equal or earlier one shows on time.
			if (realtime != 0 && realtime != -1 && planned != 0 && planned != -1) {
				if (realtime > planned) {
					//delay
					return GetImage ("realtime_delay");
				} else {
					//ontime
					return GetImage ("realtime_on_time");
				}
			}
			return null;
		}

		private float GetMotIconCenter()
		{
			// Same vertical centre as the mode icon, so the label lines up with it.
			return ((GetPartialTripYTop (_currentPartialTrip) + GetPartialTripYBottom (_currentPartialTrip) + GetVerticalMotShift())/2);
		}


		#endregion

		protected override void AddCurrentTripToHitLayerList()
		{
			// The rectangle extends TripPaddingHorizontal on each side of the column's starting x,
			// which is 100 × ScaleX wide with this view's helper. It runs from the first leg's top
			// to the last leg's bottom, so the header lies outside it.
			float hitLayerLeft = GetPartialTripStartingX() - _geometryHelper.TripPaddingHorizontal;
			float hitLayerRight = GetPartialTripStartingX() + _geometryHelper.TripPaddingHorizontal;
			float hitLayerTop = GetPartialTripYTop (GetFirstPartialTrip ());
			float hitLayerBottom = GetPartialTripYBottom (GetLastPartialTrip ());
			//can detect only rect -- should be a rect with left and top on first partial trip and right and bottom on last partial trip 
			SKRect rect = new SKRect (
				hitLayerLeft,
				hitLayerTop,
				hitLayerRight, 
				hitLayerBottom
			);
			TripGraphicHitLayer layer = new TripGraphicHitLayer (_currentTrip, rect);
			HitLayers.Add (layer);
		}
	}
}
