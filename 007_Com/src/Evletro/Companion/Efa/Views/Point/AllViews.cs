/*
 * Builds detail panels for a community report, an Odv and a Veloc, along with the grid that
 * renders a report and a small bottom content view. Every class exposes a static TEMPLATE_TYPE
 * that its CreateInstance passes to Activator, so a different type can be substituted if it has a
 * constructor matching the arguments passed. The three detail views pass a close command and an
 * optional layer to DetailView, stop early when given a null item, and otherwise run InitLayout
 * and then InitContent, which puts the base wrapper view in grid row 0. The report and Odv panels
 * add a second row of option buttons beneath it.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Efa.Views.Point;
using static Com.Evletro.Companion.Efa.Views.Point.OdvOptionView;
using Com.Evletro.Companion.ViewModels.Point;
using Evletro.Companion.ViewModels.Point;
using Xamarin.Forms;

namespace Evletro.Companion.Efa.Views.Point
{
    internal class BottomVelocContentView: BottomBaseContentView
    {
        public static Type TEMPLATE_TYPE = typeof(BottomVelocContentView);
        public static new BottomVelocContentView CreateInstance(Odv odv, Veloc veloc)
        {
            // Only the odv is handed to Activator, so a replacement type needs a constructor
            // taking a single Odv.
            return (BottomVelocContentView) Activator.CreateInstance(TEMPLATE_TYPE, odv);
        }

        /// <summary>
        /// InitLayout must run before InitContent, because InitContent adds its label to the
        /// _contentLayout that InitLayout creates.
        /// </summary>
        public BottomVelocContentView(Odv odv): base(odv)
        {
            InitLayout();
            InitContent();
        }

        private void InitLayout()
        {
            _contentLayout = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 10)
            };
        }

        private void InitContent()
        {
            Label filterMode = new Label();
            _contentLayout.Children.Add(filterMode);
        }
    }

    public class MobileCommunityMapDetailView : DetailView
    {
        /// <summary>
        /// CreateInstance builds whatever type this field holds, so a replacement type needs a
        /// constructor taking (Report, Command, IEvletroSkiaMapLayer) or creation fails at runtime.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(MobileCommunityMapDetailView);
        private Report _report;

        public static new MobileCommunityMapDetailView CreateInstance(Report report, Command closeCommand)
        {
            // Activator does not fill in optional parameters, so the layer is passed explicitly as
            // null to match the three-argument constructor.
            return (MobileCommunityMapDetailView) Activator.CreateInstance(TEMPLATE_TYPE, report, closeCommand, null);
        }

        /// <summary>
        /// With a null report, the constructor returns before any layout is built, which leaves the
        /// view with no content.
        /// </summary>
        public MobileCommunityMapDetailView(Report report, Command closeCommand, IEvletroSkiaMapLayer layer = null) : base(closeCommand, layer)
        {
            if (report == null)
            {
                return;
            }

            _report = report;
            InitLayout();
            InitContent();
        }

        /// <summary>
        /// Two auto-height rows are created: row 0 holds the detail wrapper and row 1 holds the
        /// option buttons.
        /// </summary>
        protected override void InitLayout()
        {
            _contentLayout = new Grid
            {
                BackgroundColor = Color.White
            };
            _contentLayout.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            _contentLayout.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            _contentLayout.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
        }
        
        protected override void InitContent()
        {
            // Content is assigned only after both rows are filled, so the finished grid is
            // attached in one step.
            var detailsView = GetWrapperView();
            _contentLayout.Children.Add(detailsView, 0, 0);

            var optionView = GetOdvOptionView();
            _contentLayout.Children.Add(optionView, 0, 1);
            Content = _contentLayout;
        }

        protected override View GetDetailView()
        {
            // Going through CreateInstance means a replaced MobileCommunityView type is honored;
            // the view is disabled so it does not take input inside this panel.
            MobileCommunityView detailsView = MobileCommunityView.CreateInstance();
            detailsView.IsEnabled = false;
            // MobileCommunityView binds IconSource, PointName, Description and AccessibilityName,
            // so those names must exist on this view model, or the bound fields stay empty.
            var viewModel = MobileCommunityViewModel.CreateInstance(_report);
            detailsView.BindingContext = viewModel;
            return detailsView;
        }

        private View GetOdvOptionView()
        {
            var odvOptions = new List<OdvOptionViewType>
            {
                OdvOptionViewType.FromHere,
                OdvOptionViewType.ToHere,
                OdvOptionViewType.Departures
            };
            // Via is offered only when trips allow at least one via point; for example, a setting
            // of 0 gives three options and a setting of 2 gives four.
            if (AppConfig.Instance.TripCalculation_NumberOfAllowedViaPoints > 0)
            {
                odvOptions.Add(OdvOptionViewType.Via);
            }

            // The first stop of the report is the point the options act on, so a report with an
            // empty Stops list throws here.
            return new OdvOptionView(odvOptions, _report.Stops[0]);
        }
    }    
    
    /// <summary>
    /// A two-column grid with an icon spanning both rows on the left, and the name and description
    /// stacked on the right. All content comes from bindings, so it shows nothing until a
    /// BindingContext is set.
    /// </summary>
    public class MobileCommunityView : Grid
    {
        public static Type TEMPLATE_TYPE = typeof(MobileCommunityView);
        
        public static MobileCommunityView CreateInstance()
        {
            return (MobileCommunityView) Activator.CreateInstance(TEMPLATE_TYPE);
        }
        
        public MobileCommunityView()
        {
            InitLayout();
            InitContent();
        }
     
        private void InitLayout()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;
            Padding = new Thickness(12);
            Style = Application.Current.Resources["Xamarin.Forms.Grid"] as Style;
            RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            // The auto-width column 0 sizes to the icon, and the star column 1 takes the remaining
            // width for the text.
            ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
            ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
            this.SetAutomationProperties("MobileCommunityView");
            this.SetAccessibilityNameBinding("AccessibilityName");
        }  
     
        private void InitContent()
        {
            var pointIconStaticMapImage = new Image
            {
                HeightRequest = 24,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(0, 0, 10, 0)
            };
            pointIconStaticMapImage.SetAutomationProperties("MobileCommunityView.Image.PointImage");
            pointIconStaticMapImage.SetValue(RowSpanProperty, 2);
            pointIconStaticMapImage.SetBinding(Image.SourceProperty, "IconSource");
            // Add(view, left, right, top, bottom) places the icon in column 0 across rows 0 and 1,
            // matching the RowSpan set just above.
            Children.Add(pointIconStaticMapImage, 0, 1, 0, 2);

            // PointName is virtual, so a subclass can supply its own name label for column 1, row
            // 0.
            Children.Add(PointName(), 1, 0);
            
            var placeName = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = EvletroThickness.Thickness(0,0,4,0),
                Style = Application.Current.Resources["LabelSmallStyle"] as Style
            };
            placeName.SetAutomationProperties("MobileCommunityView.Label.PlaceName");
            placeName.SetBinding(Label.TextProperty, "Description");
            Children.Add(placeName, 1, 1);
        }

        protected virtual Label PointName()
        {
            var lblName = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Margin = EvletroThickness.Thickness(0,0,4,0),
                LineBreakMode = LineBreakMode.WordWrap
            };
            lblName.SetAutomationProperties("MobileCommunityView.Label.PointName");
            lblName.SetBinding(Label.TextProperty, "PointName");
            return lblName;
        }
    }

    public class OdvMapDetailView : DetailView
    {
        protected Odv _odv;
        public static Type TEMPLATE_TYPE = typeof(OdvMapDetailView);
        /// <summary>
        /// Raised with this view's Odv only when the OpArea option is tapped.
        /// </summary>
        public event EventHandler<Odv> OpAreaDisplayChanged;

        /// <summary>
        /// The "new" modifier hides the base CreateInstance; with no layer given, null is passed so
        /// Activator matches the three-argument constructor.
        /// </summary>
        public static new OdvMapDetailView CreateInstance(Odv odv, Command closeCommand = null)
        {
            return (OdvMapDetailView) Activator.CreateInstance(TEMPLATE_TYPE, odv, closeCommand, null);
        }

        public static OdvMapDetailView CreateInstance(Odv odv, Command closeCommand, IEvletroSkiaMapLayer layer)
        {
            return (OdvMapDetailView) Activator.CreateInstance(TEMPLATE_TYPE, odv, closeCommand, layer);
        }

        /// <summary>
        /// With a null odv, the constructor returns before any layout is built, which leaves the
        /// view empty.
        /// </summary>
        public OdvMapDetailView(Odv odv, Command closeCommand, IEvletroSkiaMapLayer layer = null) : base(closeCommand, layer)
        {
            if (odv == null)
            {
                return;
            }

            _odv = odv;
            InitLayout();
            InitContent();
        }
        
        protected override void InitLayout()
        {
            _contentLayout = new Grid
            {
                BackgroundColor = Color.White
            };
            _contentLayout.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            _contentLayout.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            _contentLayout.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
        }

        protected override void InitContent()
        {
            var detailsView = GetWrapperView();
            _contentLayout.Children.Add(detailsView, 0, 0);

            var optionView = GetOdvOptionView();
            _contentLayout.Children.Add(optionView, 0, 1);
            Content = _contentLayout;
        }

        protected virtual View GetOdvOptionView()
        {
            var odvOptions = new List<OdvOptionViewType>
            {
                OdvOptionViewType.FromHere,
                OdvOptionViewType.ToHere,
                OdvOptionViewType.Departures
            };
            if (AppConfig.Instance.TripCalculation_NumberOfAllowedViaPoints > 0)
            {
                odvOptions.Add(OdvOptionViewType.Via);
            }
            // The null-conditional chain makes the test false when the area info or its geometry
            // is null, so OpArea is added only for a geometry with at least one entry.
            var odvOpAreaInfo = ModeSharingManager.Instance.GetOpArea(_odv);
            if (odvOpAreaInfo?.OperatingArea_Geometry?.Count > 0)
            {
                odvOptions.Add(OdvOptionViewType.OpArea);
            }

            var optionVw = new OdvOptionView(odvOptions, _odv);
            // Taps are routed to OnOdvOptionViewClicked, which turns an OpArea tap into the
            // OpAreaDisplayChanged event.
            optionVw.OdvOptionViewClicked += OnOdvOptionViewClicked;
            return optionVw;
        }

        protected void OnOdvOptionViewClicked(object sender, OdvOptionViewType e)
        {
            UpdateLayerHightlighting(false); // No point selected
            // Every option tap first passes false to UpdateLayerHightlighting; only OpArea also
            // raises OpAreaDisplayChanged.
            if (e == OdvOptionViewType.OpArea)
            {
                OpAreaDisplayChanged?.Invoke(this, _odv);
            }
        }

        private bool IsStop(Odv odv)
        {
            if (odv != null)
            {
                if ("stop".Equals(odv.Type) || "any_stop".Equals(odv.Type))
                {
                    return true;
                }
            }

            return false;
        }

        protected override View GetDetailView()
        {
            OdvView detailsView = OdvView.CreateInstance();
            detailsView.IsEnabled = false;
            var viewModel = OdvViewModel.CreateInstance();
            // The view model is fully configured before it becomes the BindingContext, so the
            // bindings read the final values when they are first applied.
            viewModel.Odv = _odv;
            viewModel.IsInBottomView = true;
            viewModel.ShowHorizontalSeparator = false;
            // An exception while applying the binding context is logged, and the view is still
            // returned, possibly with incomplete bindings.
            try
            {
                detailsView.BindingContext = viewModel;
            }
            catch (Exception e)
            {
                EvletroLogger.e(e);
            }

            return detailsView;
        }
    }    
    
    public class VelocMapDetailView : DetailView
    {
        private Veloc _veloc;
        public static Type TEMPLATE_TYPE = typeof(VelocMapDetailView);

        public static new VelocMapDetailView CreateInstance(Veloc veloc, Command closeCommand)
        {
            return (VelocMapDetailView) Activator.CreateInstance(TEMPLATE_TYPE, veloc, closeCommand, null);
        }

        public VelocMapDetailView(Veloc veloc, Command closeCommand, IEvletroSkiaMapLayer layer = null) : base(closeCommand, layer)
        {
            if (veloc == null)
            {
                return;
            }

            _veloc = veloc;
            InitLayout();
            InitContent();
        }

        /// <summary>
        /// A single auto-height row is created, because this panel shows only the detail wrapper
        /// and has no option buttons.
        /// </summary>
        protected override void InitLayout()
        {
            _contentLayout = new Grid
            {
                BackgroundColor = Color.White
            };
            _contentLayout.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            _contentLayout.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
        }

        protected override void InitContent()
        {
            var detailsView = GetWrapperView();
            _contentLayout.Children.Add(detailsView, 0, 0);
            Content = _contentLayout;
        }

        protected override View GetDetailView()
        {
            VelocView detailsView = VelocView.CreateInstance();
            detailsView.IsEnabled = false;
            var viewModel = VelocViewModel.CreateInstance(_veloc);
            detailsView.BindingContext = viewModel;
            return detailsView;
        }
    }
}
