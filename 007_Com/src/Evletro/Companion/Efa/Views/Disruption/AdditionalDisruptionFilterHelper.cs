/*
 * Builds an optional header from the configured disruption filters: GetView asks GetOMCFilterView
 * for a row of filter views and wraps it in a padded single-row grid. Both methods return null
 * when there is nothing to show, so callers must handle a null view.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Com.Evletro.Common.Efa.Views.Disruption;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.UserEngagement;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Efa.Views.Disruption;
using Com.Evletro.Companion.Util;
namespace Evletro.Companion.Efa.Views.Disruption
{
	public class AdditionalDisruptionFilterHelper
	{
		public AdditionalDisruptionFilterHelper()
        {
		}

        public View GetView()
        {
			Grid resultContainer = new Grid();

			int index = 0;
			// Only one row is ever added here, so index reaches at most 1; a null filter view
			// makes GetView return null rather than an empty grid.
			Xamarin.Forms.Layout omcFilterView = GetOMCFilterView();
			if(omcFilterView != null)
            {
				omcFilterView.Padding = new Thickness(20,10,0,10);
				resultContainer.RowDefinitions.Add(new RowDefinition
				{
					Height = GridLength.Auto
				});
				resultContainer.Children.Add(omcFilterView, 0, index);
				index++;
			}

			if(omcFilterView == null)
            {
				return null;
			}

			return resultContainer;
		}

		private Xamarin.Forms.Layout GetOMCFilterView()
        {
			List<IDisruptionFilter> disruptionFilter = CompanionAppConfig.Instance.DisruptionFilter;
			if(disruptionFilter == null || disruptionFilter.Count == 0)
            {
				return null;
			}

			Grid filterContainer = new Grid
			{
				BackgroundColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"]
			};

			if (disruptionFilter.Count > 0)
			{
				int index = 0;
				foreach (IDisruptionFilter filter in disruptionFilter)
				{
					// Filters of other IDisruptionFilter types are skipped, and each OMC filter
					// gets its own column, so three such filters fill columns 0, 1 and 2 of row 0.
					if (filter is DisruptionOMCFilter)
					{
						filterContainer.Children.Add(((DisruptionOMCFilter)filter).GetView(), index, 0);
						index++;
					}
				}
			}


			// A non-empty config list that holds no OMC filter still ends up here and yields null.
			if (filterContainer.Children.Count == 0)
			{
				return null;
			}

			return filterContainer;
		}
	}
}
