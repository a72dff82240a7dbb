/*
 * Builds a Xamarin.Forms card for the personal area that shows a wait text, an error text, or the
 * disruption notes that concern the user's favourite lines. GetView creates the controls through
 * InitLayout and then fills them through SetContent on the main thread. For the disruptions case,
 * notes from AddInfoManager are filtered by a day window taken from AppConfig and matched against
 * the favourite lines from ProfileManager. Each matching line gets its own single-disruption view
 * and view model, up to a configured maximum, and a "more" hint appears beyond that. Subclasses
 * can replace the layout pieces through the protected virtual methods.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Profile;
using I18n = Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Evletro.Companion.Efa.Views.PersonalArea;
using Evletro.Companion.ViewModels.PersonalAreaManagement;

namespace Com.Evletro.Companion.Efa.Views.PersonalArea
{
	public class PersonalAreaDisruption
    {
		/// <summary>
		/// This field is public, static and can be reassigned, and CreateInstance builds whatever
		/// type it holds. Assigning a derived type here makes later CreateInstance calls return
		/// that subclass, which needs a public parameterless constructor for Activator.
		/// </summary>
		public static Type TEMPLATE_TYPE = typeof(PersonalAreaDisruption);

		protected Grid _wrapperLayout;
		protected Grid _disruptionDetailWrapper;
		protected Label _hintLabel;

		public enum EvletroDisruptionShowType{
			ShowPleaseWait, 
			ShowDisruptions,
			ShowError
		};

		public static PersonalAreaDisruption CreateInstance()
        {
			// The cast throws InvalidCastException unless TEMPLATE_TYPE is this class or derives
			// from it.
			return (PersonalAreaDisruption)Activator.CreateInstance(TEMPLATE_TYPE);
		}

		/// <summary>
		/// Each call rebuilds every control and repoints the fields at the new grid, so a view
		/// returned by an earlier call is not updated. The content is filled on the main thread and
		/// may appear after this method returns.
		/// </summary>
		public Grid GetView(EvletroDisruptionShowType showType)
        {
			InitLayout();
			SetContent(showType);

			return _wrapperLayout;
		}

		protected virtual void InitLayout()
        {
			_wrapperLayout = new Grid
			{
				RowSpacing = 0,
				Margin = EvletroThickness.Thickness(10,10,10,0)
			};
			_wrapperLayout.SetAutomationProperties("MasterPage.PersonalArea.View.PersonalAreaDisruption");

			// The four auto rows hold the title, the separator, the content, and the optional
			// "more" hint that AddDisruptionsToLayout places in row 3.
			_wrapperLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			_wrapperLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			_wrapperLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			_wrapperLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			// Both content controls must exist before they are added below, and the Handle methods
			// rely on these fields being set.
			InitDisruptionDetailView();
			InitHintLabel();

			_wrapperLayout.Children.Add(GetTitle(), 0, 0);
			_wrapperLayout.Children.Add(GetSeparatorView(), 0, 1);
			_wrapperLayout.Children.Add(_disruptionDetailWrapper, 0, 2);
			// The hint label shares row 2 with the detail wrapper, and the Handle methods toggle
			// IsVisible so that only one of them shows at a time.
			_wrapperLayout.Children.Add(_hintLabel, 0, 2);
		}

		Xamarin.Forms.View GetSeparatorView()
		{
			return new BoxView
			{
				HeightRequest = 1,
				BackgroundColor = (Color)Application.Current.Resources["PersonalAreaPrimaryTextColor"]
			};
		}

		protected virtual void InitHintLabel()
        {
			_hintLabel = new Label
			{
				Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				TextColor = (Color)Application.Current.Resources["PersonalAreaSecondaryTextColor"],
				Margin = EvletroThickness.Thickness(0, 5, 0, 10)
			};
			_hintLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			_hintLabel.SetAutomationProperties(accessibilityLabel: _hintLabel.Text);
		}

		protected virtual void InitDisruptionDetailView()
        {
			_disruptionDetailWrapper = new Grid
			{
				Margin = EvletroThickness.Thickness(0,5,0,10)
			};
			_disruptionDetailWrapper.SetAutomationProperties("PersonalAreaDisruption.View.DisruptionView");
		}

		/// <summary>
		/// Returns view for the title of the personal area disruption page
		/// </summary>
		protected virtual View GetTitle()
        {
			var titleLabel = new Label
			{
				Text = I18n.I18n.Get("PersonalArea_DisruptionTitle"),
				Style = Application.Current.Resources["LabelMediumStyle"] as Style,
				TextColor = (Color)Application.Current.Resources["PersonalAreaPrimaryTextColor"]
			};
			titleLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			titleLabel.SetAutomationProperties(accessibilityLabel: titleLabel.Text);

			return titleLabel;
		}

		/// <summary>
		/// Sets the content for the disruption view with respect to show type.
		/// If an error occured, the hint label will show an error text; while waiting
		/// a please wait text is displayed; otherwise the disruptions are shown.
		/// </summary>
		void SetContent(EvletroDisruptionShowType showType)
        {
			MainThreadHelper.InvokeOnMainThread(() => {
				// ShowError is tested on its own, then the if/else chain handles the other two
				// values, so each enum value reaches exactly one handler.
				if (showType.Equals(EvletroDisruptionShowType.ShowError)) HandleShowError();
				if (showType.Equals(EvletroDisruptionShowType.ShowPleaseWait)) HandleShowPleaseWait();
				else if (showType.Equals(EvletroDisruptionShowType.ShowDisruptions)) HandleShowDisruptions();
			});                          
        }

		void HandleShowError(){
			// This returns early when GetView has not yet built the controls.
			if (_hintLabel == null) return;
			_hintLabel.Text = I18n.I18n.Get("PersonalArea_GetDisruptionsError");
			_hintLabel.IsVisible = true;
            _disruptionDetailWrapper.IsVisible = false;
		}

		void HandleShowPleaseWait(){
			if (_hintLabel == null) return;
			_hintLabel.Text = I18n.I18n.Get("PleaseWait");
			_hintLabel.IsVisible = true;
			_disruptionDetailWrapper.IsVisible = false;
		}

		void HandleShowDisruptions()
        {
			if (_disruptionDetailWrapper == null) return;

			var notes = AddInfoManager.Instance.GetAllNotes();
			var favouriteLines = ProfileManager.Instance.GetFavouriteDisruptionLines().OrderBy(item => item.MotTypeOrCode).ThenBy(item => item.Number).ToList();

			var favouriteLinesWithDisruptions = new Dictionary<Line, List<Note>>();

			// A missing or empty notes list shows the "no disruptions at all" text and returns
			// before the favourite lines are examined. The no-favourite text below can therefore
			// appear only when notes exist.
			if (notes != null && notes.Count > 0){
				_disruptionDetailWrapper.Children.Clear();
			}else{
				_hintLabel.Text = I18n.I18n.Get("PersonalArea_NoDisruptionsAtAll");
				_hintLabel.IsVisible = true;
				_disruptionDetailWrapper.IsVisible = false;
				return;
			}

			if (favouriteLines == null) return;
			// Both bounds are whole days from midnight today, converted to milliseconds so they
			// compare directly with ValidFrom and ValidUntil. Example: a min offset of -1 and a
			// max offset of 2 give a window from yesterday 00:00 up to, but not including,
			// the day after tomorrow 00:00.
			var currentDateFilterMin = DateTime.Today.AddDays(AppConfig.Instance.DisruptionDateTimeFilterMin[0]).Ticks/TimeSpan.TicksPerMillisecond;
			// Only the first entry of each configured filter array is used.
			var currentDateFilterMax = DateTime.Today.AddDays(AppConfig.Instance.DisruptionDateTimeFilterMax[0]).Ticks/TimeSpan.TicksPerMillisecond;

			foreach (var favouriteLine in favouriteLines)
            {
				var disruptions = new List<Note>();
				foreach (var disruption in notes)
				{
					// A note counts only if it starts before the window ends and has not ended before
					// the window starts.
					if (disruption.ValidFrom < currentDateFilterMax && disruption.ValidUntil >= currentDateFilterMin)
					{
						// The break stops at the first matching concerned line, so a note is added
						// at most once per favourite line even if it lists that line several
						// times.
						foreach (var line in disruption.ConcernedLines)
						{
							if (AppConfig.Instance.AreDisrutpionLinesEqual(favouriteLine, line))
							{
								disruptions.Add(disruption);
								break;
							}
						}                                
					}
				}
				// Lines with no matching note are left out, so the dictionary holds only lines
				// that have at least one disruption.
				if (disruptions.Count > 0)
					favouriteLinesWithDisruptions.AddOrReplace(favouriteLine, disruptions);
			}

			// Clearing the rows lets AddDisruptionsToLayout add one auto row per shown line,
			// starting again at row 0, after the children were cleared above.
			_disruptionDetailWrapper.RowDefinitions.Clear();

			// The order of these checks matters: having no favourites at all produces a different
			// text than having favourites with no disruptions in the window.
			if (favouriteLines.Count == 0)
			{
				_hintLabel.Text = I18n.I18n.Get("PersonalArea_DisruptionNoFavourite");
				_hintLabel.IsVisible = true;
				_disruptionDetailWrapper.IsVisible = false;
			}
			else if (favouriteLinesWithDisruptions.Count == 0)
			{
				_hintLabel.Text = I18n.I18n.Get("PersonalArea_NoDisruptions");
				_hintLabel.IsVisible = true;
				_disruptionDetailWrapper.IsVisible = false;
			}else{
				AddDisruptionsToLayout(favouriteLinesWithDisruptions);
				_hintLabel.IsVisible = false;
				_disruptionDetailWrapper.IsVisible = true;
			}

		}

		protected virtual void AddDisruptionsToLayout(Dictionary<Line, List<Note>> favouriteLineWithDisruption){
			if (favouriteLineWithDisruption == null) return;
			
			// For example, with a maximum of 3 and five lines that have disruptions, endCount is
			// 3. Three rows are shown, and the "more" label follows because 5 exceeds 3.
			var endCount = Math.Min(AppConfig.Instance.PersonalArea_MaxNumberOfLinesWithDisruptions, favouriteLineWithDisruption.Count);
			for (int i = 0; i < endCount; i++)
            {
				var line = favouriteLineWithDisruption.ElementAt(i);

				_disruptionDetailWrapper.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				var view = PersonalAreaSingleDisruptionView.CreateInstance();
				// Each view gets its own view model built from the line and its notes, and its
				// accessibility label is read from that model.
				var viewModel = PersonalAreaSingleDisruptionViewModel.CreateInstance(line.Key, line.Value);
				view.BindingContext = viewModel;
				_disruptionDetailWrapper.Children.Add(view, 0, i);
				view?.AddToAccessibilityTree();
				view?.SetAutomationProperties(accessibilityLabel: viewModel.GetAccessibilityText());
            }

			if (favouriteLineWithDisruption.Count > AppConfig.Instance.PersonalArea_MaxNumberOfLinesWithDisruptions)
            {
				var moreInfoLabel = new Label
				{
					Text = I18n.I18n.Get("PersonalArea_DisruptionMore"),
					Style = Application.Current.Resources["LabelSmallStyle"] as Style,
					TextColor = (Color)Application.Current.Resources["PersonalAreaSecondaryTextColor"],
					VerticalOptions = LayoutOptions.Center
				};
				moreInfoLabel.SetAutomationProperties("PersonalAreaDisruption.View.DisruptionView.Label.MoreHint");
				// The label goes into row 3 of the outer grid, below the content row, and not into
				// the detail wrapper.
				_wrapperLayout.Children.Add(moreInfoLabel, 0, 3);
				moreInfoLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
				moreInfoLabel.SetAutomationProperties(accessibilityLabel: moreInfoLabel.Text + "," + I18n.I18n.Get("Accessibility_Role_Button"));
            }
		}

		/// <summary>
		/// Makes the view not focusable in the accessibility tree
		/// </summary>
		public void RemoveFromAccessibilityTree(){
			// Unlike AddToAccessibilityTree, which sets the property on the calling thread, this
			// goes through the main thread. Both methods need GetView to have run first, or
			// _wrapperLayout is null.
			MainThreadHelper.CheckedInvokeOnMainThread(() => {
				_wrapperLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
			});
		}

		/// <summary>
		/// Makes the view focusable in the accessibility tree
		/// </summary>
		public void AddToAccessibilityTree()
        {
			_wrapperLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
		}
	}
}
