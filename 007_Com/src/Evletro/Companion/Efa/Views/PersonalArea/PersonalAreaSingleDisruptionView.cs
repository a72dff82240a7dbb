/*
 * Builds one compact row of a disruption summary: a transport icon, a bold line number and a count
 * text side by side, each bound by path to the inherited BindingContext. The constructor calls
 * InitLayout and then InitContent, and InitContent places the children at fixed column indices 0
 * to 2. InitLayout and GetCountView are virtual and are called from this constructor, so an
 * override runs before the derived class's constructor body and cannot rely on fields set there.
 * Two public methods toggle whether the whole row is one accessibility element.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views;

namespace Evletro.Companion.Efa.Views.PersonalArea
{
    public class PersonalAreaSingleDisruptionView : Grid
    {
        /// <summary>
        /// Mutable, like the other views' template type: CreateInstance instantiates whatever type
        /// is assigned here, and the cast fails if that type does not derive from this class.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(PersonalAreaSingleDisruptionView);

        public static PersonalAreaSingleDisruptionView CreateInstance()
        {
            return (PersonalAreaSingleDisruptionView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public PersonalAreaSingleDisruptionView()
        {
            // InitLayout must run first so that the columns exist when InitContent places children
            // at indices 0, 1 and 2.
            InitLayout();
            InitContent();
        }

        protected virtual void InitLayout()
        {
            ColumnSpacing = 0;

            // One auto row. The icon and line number get auto columns, and the count gets the star
            // column, so it takes the rest of the width and truncates.
            this.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            this.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            this.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            this.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

        }

        protected void InitContent()
        {
            Children.Add(GetMotIcon(), 0, 0);
            Children.Add(GetLineNumber(), 1, 0);
            Children.Add(GetCountView(), 2, 0);

        }

        private View GetMotIcon()
        {
            // Only the height is fixed at 16; with AspectFit, the width follows the image's own
            // aspect ratio.
            var image = new Image
            {
                Margin = EvletroThickness.Thickness(0, 3, 0, 3),
                HeightRequest = 16,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };

            image.SetAutomationProperties("PersonalAreaDisruption.View.DisruptionView.Image.MotIcon");

            image.SetBinding(Image.SourceProperty, "ImageSource");

            return image;

        }

        private View GetLineNumber()
        {
            var label = new Label
            {
                Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Xamarin.Forms.Style,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["PersonalAreaSecondaryTextColor"],
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(5, 0, 0, 0)
            };
            label.SetAutomationProperties("PersonalAreaDisruption.View.DisruptionView.Label.Number");
            label.SetBinding(Label.TextProperty, "LineNumber");
            return label;
        }

        /// <summary>
        /// Virtual so a derived row can supply its own count view. MaxLines 1 together with
        /// TailTruncation keeps the count on a single line.
        /// </summary>
        protected virtual View GetCountView()
        {
            var count = new Label
            {
                Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Xamarin.Forms.Style,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["PersonalAreaSecondaryTextColor"],
                MaxLines = 1,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(10, 0, 0, 0)
            };
            count.SetBinding(Label.TextProperty, "CountText");
            count.SetAutomationProperties("PersonalAreaDisruption.View.DisruptionView.Label.Count");
            return count;
        }

        /// <summary>
        /// These two methods differ only in writing false or true to IsInAccessibleTree, and both
        /// go through MainThreadHelper.CheckedInvokeOnMainThread instead of calling SetValue
        /// directly.
        /// </summary>
        public void RemoveFromAccessibilityTree() => MainThreadHelper.CheckedInvokeOnMainThread(() => SetValue(AutomationProperties.IsInAccessibleTreeProperty, false), false);

        public void AddToAccessibilityTree() => MainThreadHelper.CheckedInvokeOnMainThread(() => SetValue(AutomationProperties.IsInAccessibleTreeProperty, true), false);
    }
}
