/*
 * Shows one selectable relation key as a tappable label and passes the chosen key to the base
 * class's value-changed mechanism. Candidate keys arrive through SetPredefinedValue, either as a
 * list or as a ';'-separated string, and a single candidate is selected automatically. Each setter
 * and InitValues ends in UpdateCurrentSelectedValue, which sets visibility and label text and then
 * reports the value. Tapping the label opens a page, resolved by name at run time, that receives
 * the candidate list and the current selection. InitViews must run before any setter, because the
 * setters write to the clickable label without a null check.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views.CustomOptions
{
    public class EvletroTicketingRelationIdCustomOptionView : AbstractEvletroTicketingCustomOptionView
    {
        protected ClickableLabel _clickableLabel;
        /// <summary>
        /// Candidate keys. This stays null until SetPredefinedValue runs and is then a new list
        /// holding the given keys, so later changes to the caller's list do not reach it.
        /// </summary>
        protected List<RelationKey> _relKeyValues;
        /// <summary>
        /// Current choice, where null means nothing is chosen. Setting a new candidate list does
        /// not clear it, so an earlier choice survives unless it is replaced.
        /// </summary>
        protected RelationKey _selectedValue;
        public RelationKey SelectedValue => _selectedValue;

        public EvletroTicketingRelationIdCustomOptionView(EvletroTicketingCustomOption customOption, EventHandler<EvletroTicketingCustomOptionViewArgs> onValueChangedHandler = null) : base(customOption, onValueChangedHandler) { }
        public EvletroTicketingRelationIdCustomOptionView(EvletroTicketingChildProduct childProduct, EvletroTicketingCustomOption customOption, EventHandler<EvletroTicketingCustomOptionViewArgs> onValueChangedHandler = null) : base(childProduct, customOption, onValueChangedHandler) { }

        [Obsolete("Use SetPredefinedValue(List<RelationKey> relationKeys)")]
        public override void SetPredefinedValue(string value, Dictionary<string, string> additionalData, bool valueChangeAllowed = false)
        {
            // Each ';'-separated piece becomes one key filled from additionalData, so "A;B" gives
            // two keys and neither is auto-selected. A null value gives an empty list, which hides
            // the view.
            List<RelationKey> relationKeys = new List<RelationKey>();
            if (value != null)
            {
                RelationKey key = null;
                string[] strArray = value.Split(';');
                foreach (string str in strArray)
                {
                    key = RelationKey.FromEvletroTicketingValueString(str);
                    key.FillFromGenericAdditionalData(additionalData);
                    relationKeys.Add(key);
                }
            }
            SetPredefinedValue(relationKeys);
        }

        public void SetPredefinedValue(List<RelationKey> relationKeys)
        {
            // relationKeys must not be null, because AddRange throws on null.
            _relKeyValues = new List<RelationKey>();
            _relKeyValues.AddRange(relationKeys);
            // Only a list of exactly one key selects that key automatically. With two or more keys
            // the previous selection, or none, is kept, and the label then shows the select
            // prompt.
            if (_relKeyValues.Count == 1)
            {
                _selectedValue = _relKeyValues[0];
            }
            UpdateCurrentSelectedValue();
        }

        public void SetSelectedValue(string value)
        {
            // The parsed key is swapped for the equal instance from the candidate list when one
            // exists, so the stored selection carries whatever the list's instance holds rather
            // than only what the string held.
            _selectedValue = RelationKey.FromEvletroTicketingValueString(value);
            if (_relKeyValues != null)
            {
                foreach (RelationKey key in _relKeyValues)
                {
                    if (key.Equals(_selectedValue))
                    {
                        _selectedValue = key;
                        break;
                    }
                }
            }
            UpdateCurrentSelectedValue();
        }

        public override View GetLabelView()
        {
            // Copies this view's visibility to the caption, so an option with no candidates hides
            // its label too.
            View labelView = base.GetLabelView();
            labelView.IsVisible = IsVisible;
            return labelView;
        }

        protected void UpdateCurrentSelectedValue()
        {
            // There are three cases. A chosen key shows its Name, or its ID when Name is null. No
            // candidates hides the view and its label. Candidates without a choice show the
            // localized select prompt.
            string name = "";
            if (_selectedValue != null)
            {
                name = _selectedValue.Name ?? _selectedValue.ID;
                IsVisible = true;
                if (_label != null)
                {
                    _label.IsVisible = true;
                }
                _clickableLabel.IsVisible = true;
            }
            else if (_relKeyValues == null || _relKeyValues.Count == 0)
            {
                IsVisible = false;
                if (_label != null)
                {
                    _label.IsVisible = false;
                }
                _clickableLabel.IsVisible = true;
            }
            else
            {
                name = I18n.I18n.Get("EvletroTicketing_relationId_Select");
                IsVisible = true;
                if (_label != null)
                {
                    _label.IsVisible = true;
                }
                _clickableLabel.IsVisible = true;
            }
            _clickableLabel.Label.Text = name;
            // Reports on every refresh, even when the selection did not change. The value is the
            // key's ToString(), or null when nothing is chosen.
            NewValueFound(_customOption.Name, _selectedValue != null ? _selectedValue.ToString() : null);
        }

        /// <summary>
        /// Subclasses can override this to change how a new selection is reported. The default
        /// forwards it with a null third argument.
        /// </summary>
        protected virtual void NewValueFound(string name, string value)
        {
            InvokeValueChanged(name, value, null);
        }

        protected override void InitViews()
        {
            Label l = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style,
            };
            l.SetAutomationProperties("TicketingProductPage.OptionsLayout." + _customOption.Name + ".Label.Value", null, null);

            _clickableLabel = new ClickableLabel(l)
            {
                Margin = EvletroThickness.Thickness(10, 5, 0, 5)
            };
            TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += Button_Clicked;
            _clickableLabel.GestureRecognizers.Add(gestureRecognizer);
            Children.Add(_clickableLabel);

            // The whole view carries the double-tap hint and takes its accessible name from the
            // value label.
            this.SetAutomationProperties(null, null, I18n.I18n.Get("Accessibility_DoubleTapToSelect"));
            this.SetValue(AutomationProperties.LabeledByProperty, l);
        }

        internal override void InitValues()
        {
            // Repeats the single-candidate auto-select and then refreshes, so keys set before this
            // call produce the right display and report.
            if (_relKeyValues != null && _relKeyValues.Count == 1)
            {
                _selectedValue = _relKeyValues[0];
            }
            UpdateCurrentSelectedValue();
        }

        internal override void SetStateToMissingInformation()
        {
            _clickableLabel.SetState(ClickableLabel.State.Border, Color.Red);
        }

        internal override void SetStateToNormal()
        {
            _clickableLabel.SetState(ClickableLabel.State.None, Color.Transparent);
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            if (_relKeyValues != null)
            {
                // The page type is resolved by its assembly-qualified name at run time. Its
                // constructor must accept the candidate list and the current selection, which may
                // be null. Nothing opens while no candidates are set.
                Type pageType = Type.GetType("Com.Evletro.Companion.Template.Page.MapDetailPage, Evletro.Companion");
                NavigationManager.Instance.PushAsync((EvletroContentPage)Activator.CreateInstance(pageType, new object[] { _relKeyValues, _selectedValue }), false, false);
            }
        }
    }
}
