/*
 * Lets the buyer pick a date and time for one option and reports each pick through the base
 * class's value-changed callback. Tapping the label opens a modal picker page whose changes flow
 * into SetDateTime, which both updates the text and reports the value. InitValues and
 * SetPredefinedValue go through the same method, so every shown value is also reported. Values
 * travel as UTC in the ticketing system's format and are shown in local time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Evletro.Common.Efa.EvletroTicketing.Page;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views.CustomOptions
{
    /// <summary>
    /// Date and time option, e.g. the start of validity. "Now" is reported as "-1", any other
    /// choice in the shop's date time format as UTC.
    /// </summary>
    public class EvletroTicketingDateTimeCustomOptionView : AbstractEvletroTicketingCustomOptionView
    {
        /// <summary>
        /// The type that CreateInstance builds. It is public and settable, so a subtype set here is
        /// created instead, and it needs a constructor taking the child product, the option and the
        /// handler.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(EvletroTicketingDateTimeCustomOptionView);

        private ClickableLabel _clickableLabel;

        public static AbstractEvletroTicketingCustomOptionView CreateInstance(EvletroTicketingChildProduct childProduct, EvletroTicketingCustomOption customOption, EventHandler<EvletroTicketingCustomOptionViewArgs> onValueChangedHandler)
        {
            return (AbstractEvletroTicketingCustomOptionView)Activator.CreateInstance(TEMPLATE_TYPE, childProduct, customOption, onValueChangedHandler);
        }

        public EvletroTicketingDateTimeCustomOptionView(EvletroTicketingChildProduct childProduct, EvletroTicketingCustomOption customOption, EventHandler<EvletroTicketingCustomOptionViewArgs> onValueChangedHandler)
            : base(childProduct, customOption, onValueChangedHandler)
        {
        }

        protected override void InitViews()
        {
            Label label = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            label.SetAutomationProperties("TicketingProductPage.OptionsLayout." + _customOption.Name + ".Label.Value");
            _clickableLabel = new ClickableLabel(label)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(10, 5, 0, 5)
            };
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // The picker gets the current time and today's date, and every change it reports
                // goes straight into SetDateTime.
                EvletroTicketingDateTimePage page = new EvletroTicketingDateTimePage(DateTime.Now, true, DateTime.Today, null);
                page.OnDateTimeChanged += (s, value) => SetDateTime(value);
                NavigationManager.Instance.PushModalAsync(page);
            };
            _clickableLabel.GestureRecognizers.Add(tap);
            Children.Add(_clickableLabel);
        }

        internal override void InitValues()
        {
            SetDateTime(null);
        }

        public override void SetPredefinedValue(string value, Dictionary<string, string> additionalData, bool valueChangeAllowed = false)
        {
            // The label accepts taps only when a change is allowed, so by default a preset value
            // is locked.
            _clickableLabel.IsEnabled = valueChangeAllowed;
            // Null, "-1" and text that doesn't match the ticketing format all fall back to now. A
            // match is read as UTC and shown in local time.
            if (value == null || value == "-1"
                || !DateTime.TryParseExact(value, EvletroTicketingManager.GetTicketingSystemDateTimeFormat(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime utc))
            {
                SetDateTime(null);
                return;
            }
            SetDateTime(utc.ToLocalTime());
        }

        /// <summary>
        /// null stands for "now".
        /// </summary>
        private void SetDateTime(DateTime? local)
        {
            // Null shows the localized "now" text and reports "-1".
            if (local == null)
            {
                _clickableLabel.Text = I18n.I18n.Get("DateTime_Now");
                InvokeValueChanged(_customOption.Name, "-1");
                return;
            }
            // Shown in the app culture's short date and time pattern.
            _clickableLabel.Text = local.Value.ToString("g", I18n.I18n.CULTURE);
            // Reported as UTC, so a choice of 14:00 on a device two hours ahead of UTC goes out as
            // 12:00 in the shop's format.
            InvokeValueChanged(_customOption.Name, local.Value.ToUniversalTime().ToString(EvletroTicketingManager.GetTicketingSystemDateTimeFormat(), CultureInfo.InvariantCulture));
        }

        internal override void SetStateToMissingInformation()
        {
            // A red border marks the option as still missing.
            _clickableLabel.SetState(ClickableLabel.State.Border, Color.Red);
        }

        internal override void SetStateToNormal()
        {
            _clickableLabel.SetState(ClickableLabel.State.None, Color.Transparent);
        }
    }
}
