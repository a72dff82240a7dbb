/*
 * Shows a label and a picker side by side for choosing a disruption provider. The picker reads its
 * items, selection and display text from the inherited binding context. The selection is bound
 * two-way, so picks flow back to the context. After each selection change the picker's measure is
 * invalidated by reflection so its displayed text redraws.
 */
using System;
using System.Linq;
using System.Reflection;

using Xamarin.Forms;

using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;

namespace Evletro.Companion.Efa.Views.Disruption
{
    public class DisruptionProviderFilterView : Grid
    {
        private Label _title;
        private Picker _picker;
        protected string AppSettingKey { get; set; }


        public DisruptionProviderFilterView()
        {
            // The title keeps its natural width and the picker takes the rest of the single row.
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            Init();
        }


        private void Init()
        {
            _title = new Label() { Text = I18n.Get("Disruption_ProviderLabel"), Style = Application.Current.Resources["LabelMediumStyle"] as Style, TextColor = (Color)Application.Current.Resources["ToolbarElementColor"], HorizontalOptions = LayoutOptions.Start, VerticalTextAlignment = TextAlignment.Center };
            _title.SetAutomationProperties("DisruptionPage.Label." + this.AppSettingKey);

            _title.Margin = EvletroThickness.Thickness(5, 0, 0, 0);
            Children.Add(_title, 0, 0);

            _picker = new Picker()
            {
                Margin = new Thickness(5, 0, 5, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start,
                TextColor = (Color)Application.Current.Resources["ToolbarElementColor"]
            };

            _picker.SelectedIndexChanged += OnSelectedIndexChanged;
            // The binding context must expose Elements and SelectedIndex, and each element must
            // expose a Value property used as its display text.
            _picker.SetBinding(Picker.ItemsSourceProperty, "Elements");
            _picker.ItemDisplayBinding = new Binding("Value");
            _picker.SetBinding(Picker.SelectedIndexProperty, "SelectedIndex", BindingMode.TwoWay);
            _picker.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            Children.Add(_picker, 1, 0);
        }


        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            /* With the latest beacon timed reloading, sometimes when the picker is set via the binding,
             * the picker has the right value, but the dropdown item text is strange.
             * Therefore the picker is invalidated after each selected index change in the dropdown
             * and then everything shows up correctly.
             */
            var meth = typeof(VisualElement).GetTypeInfo().DeclaredMethods.FirstOrDefault(x => x.Name == "InvalidateMeasure");
            // If no such method is found, the change is left as is without a redraw.
            if(meth != null)
            {
                meth.Invoke(_picker, null);
            }
        }
    }
}
