/*
 * Builds a white panel that shows a title and the chosen relation key, and lets the user pick
 * another key when more than one exists. With several keys, tapping anywhere on the panel focuses
 * a hidden Picker whose items follow the order of the given list. The choice is committed when the
 * picker loses focus, which updates the label and raises OnRelationIDSelected. With one key or
 * none, only a plain label is shown. The displayed key text comes from GetRelationKeyDetail, which
 * subclasses can override.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.Views
{
	public class TicketRelationIDSelectionView : StackLayout
	{
		/// <summary>
		/// Activator builds this type, so any subclass assigned here must offer a public
		/// constructor taking the same list and key arguments.
		/// </summary>
		public static Type TEMPLATE_TYPE = typeof(TicketRelationIDSelectionView);
		protected RelationKey _selectedRelKey;

		public static TicketRelationIDSelectionView CreateInstance(List<RelationKey> relKeys, RelationKey selectedRelKey)
		{
			return (TicketRelationIDSelectionView)Activator.CreateInstance(TEMPLATE_TYPE, relKeys, selectedRelKey);
		}

		public event EventHandler<RelationKey> OnRelationIDSelected;

		public TicketRelationIDSelectionView(List<RelationKey> relKeys, RelationKey selectedRelKey)
		{
			_selectedRelKey = selectedRelKey;

			// background
			BackgroundColor = Color.White;

			// For Accessibility
			this.SetAutomationProperties("MapDetailPage.View.RelationIdSelect");

			// Selected Value Label
			Label selectedValueLabel = new Label
			{
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = I18n.I18n.Get("EvletroTicketing_relationId_Select")
			};

			// For Accessibility
			selectedValueLabel.SetAutomationProperties("MapDetailPage.RelationIdSelect.Label.SelectedItem");

			// Title
			Label titleLabel = new Label
			{
				Style = Application.Current.Resources["LabelMediumStyle"] as Style,
				Margin = EvletroThickness.Thickness(12.0, 10.0, 0.0, 0.0),
				Text = I18n.I18n.Get("EvletroTicketing_relationId_Label")
			};

			// For Accessibility
			titleLabel.SetAutomationProperties("SettingsPage.RelationIdSelect.Label.Title");
			Children.Add(titleLabel);

			if (relKeys.Count > 1)
			{
				ClickableLabel relationIdLabel = new ClickableLabel(selectedValueLabel, false)
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Margin = EvletroThickness.Thickness(12.0, 5.0, 5.0, 12.0)
				};
				Children.Add(relationIdLabel);

				Picker picker = new Picker { IsVisible = false };
				// For Accessibility
				picker.SetAutomationProperties("MapDetailPage.Picker.RelationIdSelect");

				foreach (RelationKey relKey in relKeys)
				{
					// Items are added in list order, so a picker index maps straight back to
					// relKeys; a key without a name shows its ID.
					picker.Items.Add(relKey.Name != null ? relKey.Name : relKey.ID);
				}
				Children.Add(picker);

				picker.Unfocused += (sender, e) =>
				{
					// SelectedIndex is -1 when nothing was chosen, and then closing the picker
					// leaves the current key and label unchanged.
					if (picker.SelectedIndex > -1)
					{
						_selectedRelKey = relKeys[picker.SelectedIndex];
						relationIdLabel.Label.Text = GetRelationKeyDetail(_selectedRelKey);
						OnRelationIDSelected?.Invoke(this, relKeys[picker.SelectedIndex]);
					}
				};

				TapGestureRecognizer relationIdGesture = new TapGestureRecognizer();
				relationIdGesture.Tapped += (s, e) =>
				{
					MainThreadHelper.InvokeOnMainThread(() =>
					{
						// Focusing the invisible picker opens its selection UI, and the call is
						// sent to the main thread because it acts on a view.
						picker.Focus();
					});
				};
				GestureRecognizers.Add(relationIdGesture);
			}
			else
			{
				selectedValueLabel.Margin = EvletroThickness.Thickness(12.0, 5.0, 5.0, 12.0);
				Children.Add(selectedValueLabel);
			}

			if (selectedRelKey != null)
			{
				selectedValueLabel.Text = GetRelationKeyDetail(selectedRelKey);
				OnRelationIDSelected?.Invoke(this, selectedRelKey);
			}
		}

		protected virtual string GetRelationKeyDetail(RelationKey relKey)
		{
			return relKey.ID;
		}
	}
}
