/*
 * Opens a parking selection page for one of three parking kinds: the mode picks which
 * ParkingManager list is offered, and the key tells the page where to store the choice.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Views.Settings;
using Evletro.Companion.Template.Page;
using Evletro.Companion.Util;

namespace Evletro.Companion.Views.Settings
{
    /// <summary>
    /// Setting that chooses the preferred bike-and-ride, park-and-ride or car park; a tap opens
    /// the selection page for its kind, which stores the choice as "Id$Name" under the setting's
    /// key.
    /// </summary>
    public class SettingsParkingSelectionLabel : SettingsClickableLabel
    {
        public enum ParkingMode
        {
            BIKE, ParkRide, CAR
        }

        private readonly ParkingMode _mode;
        private readonly string _key;

        public SettingsParkingSelectionLabel(ParkingMode mode, string key, string title, string subtitle) : base(title, subtitle, true)
        {
            _mode = mode;
            _key = key;
        }

        public override ISettingsType Copy()
        {
            // Builds an independent instance with the same mode, key and text keys taken from the
            // base class.
            return new SettingsParkingSelectionLabel(_mode, _key, _textTitleKey, _textSubtitleKey);
        }

        protected override void OnTapped(object sender, EventArgs e)
        {
            // The base handler runs first; then the page is pushed with the list that matches the
            // mode.
            base.OnTapped(sender, e);
            NavigationManager.Instance.PushAsync(new SettingsParkingSelectionPage(_mode, _key, GetParkingObjects()), false, false);
        }

        private List<Odv> GetParkingObjects()
        {
            switch (_mode)
            {
                case ParkingMode.BIKE:
                    return ParkingManager.Instance.GetBikeRideObjects();
                case ParkingMode.ParkRide:
                    return ParkingManager.Instance.GetParkRideObjects();
                // This branch covers CAR and any other value cast to the enum, so an unexpected
                // mode still yields the car park list.
                default:
                    return ParkingManager.Instance.GetCarParkObjects();
            }
        }
    }
}
