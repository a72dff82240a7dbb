/*
 * Text-entry rows for custom options whose starting text comes from the user's account data. The
 * abstract base builds the entry and reports every edit through the value-changed callback. On
 * InitValues it fills the entry from GetUserDataValue, which each of the two subclasses answers
 * with one field of the stored user data. A preset from SetPredefinedValue replaces that text and
 * locks the entry unless changes are allowed. Missing-information state tints the entry's
 * background.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views.CustomOptions
{
    /// <summary>
    /// Text input for an option that the user's account may already know; the known value is
    /// filled in at the start.
    /// </summary>
    public abstract class EvletroTicketingUserDataCustomOptionView : AbstractEvletroTicketingCustomOptionView
    {
        /// <summary>
        /// May be null; both subclasses read it with ?. so that a missing account yields null.
        /// </summary>
        protected readonly EvletroTicketingUserData _userData;
        /// <summary>
        /// Null until InitViews runs, so InitValues, SetPredefinedValue and the state methods
        /// depend on InitViews running first.
        /// </summary>
        protected EvletroEntry _entry;

        protected EvletroTicketingUserDataCustomOptionView(EvletroTicketingCustomOption customOption, EvletroTicketingUserData userData, EventHandler<EvletroTicketingCustomOptionViewArgs> onValueChangedHandler)
            : base(customOption, onValueChangedHandler)
        {
            _userData = userData;
        }

        /// <summary>
        /// The value the account holds for the option; null when unknown.
        /// </summary>
        protected abstract string GetUserDataValue();

        protected override void InitViews()
        {
            _entry = new EvletroEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(10, 5, 0, 5)
            };
            _entry.SetAutomationProperties("TicketingProductPage.OptionsLayout." + _customOption.Name + ".Entry.Value");
            // Empty text is reported as null, so clearing the field counts the same as never
            // filling it in.
            _entry.TextChanged += (sender, e) => InvokeValueChanged(_customOption.Name, string.IsNullOrEmpty(e.NewTextValue) ? null : e.NewTextValue);
            Children.Add(_entry);
        }

        internal override void InitValues()
        {
            // Setting Text raises TextChanged when the text differs, so the account value is
            // reported just like typed input; null leaves the entry empty.
            _entry.Text = GetUserDataValue();
        }

        public override void SetPredefinedValue(string value, Dictionary<string, string> additionalData, bool valueChangeAllowed = false)
        {
            // valueChangeAllowed defaults to false, so a preset value is read-only unless the
            // caller allows changes.
            _entry.IsEnabled = valueChangeAllowed;
            _entry.Text = value;
            // The explicit report covers a preset equal to the current text, where TextChanged
            // does not fire; the value is passed on exactly as given.
            InvokeValueChanged(_customOption.Name, value);
        }

        internal override void SetStateToMissingInformation()
        {
            // The alpha is 40 out of 255, about 16% opacity, so the background is a light red tint
            // rather than solid red.
            _entry.BackgroundColor = Color.FromRgba(255, 0, 0, 40);
        }

        internal override void SetStateToNormal()
        {
            // Transparent removes the tint completely.
            _entry.BackgroundColor = Color.Transparent;
        }
    }

    /// <summary>
    /// The licence plate of the car a parking ticket is for.
    /// </summary>
    public class EvletroTicketingLicensePlateCustomOptionView : EvletroTicketingUserDataCustomOptionView
    {
        public EvletroTicketingLicensePlateCustomOptionView(EvletroTicketingCustomOption customOption, EvletroTicketingUserData userData, EventHandler<EvletroTicketingCustomOptionViewArgs> onValueChangedHandler)
            : base(customOption, userData, onValueChangedHandler)
        {
        }

        protected override string GetUserDataValue()
        {
            // Null user data or an unknown plate leaves the entry empty.
            return _userData?.LicensePlateNumber;
        }
    }

    /// <summary>
    /// The ticket id assigned to the user's account, e.g. of a customer card.
    /// </summary>
    public class EvletroTicketingAssignedTicketIdCustomOptionView : EvletroTicketingUserDataCustomOptionView
    {
        public EvletroTicketingAssignedTicketIdCustomOptionView(EvletroTicketingCustomOption customOption, EvletroTicketingUserData userData, EventHandler<EvletroTicketingCustomOptionViewArgs> onValueChangedHandler)
            : base(customOption, userData, onValueChangedHandler)
        {
        }

        protected override string GetUserDataValue()
        {
            // Null user data or no assigned id leaves the entry empty.
            return _userData?.AssignedTicketId;
        }
    }
}
