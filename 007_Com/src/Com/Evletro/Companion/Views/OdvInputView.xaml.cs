/*
 * A tappable location input field. It shows either the full name of the chosen Odv or a hint
 * chosen by its OdvInputType, drawn over a rounded rectangle background, with an optional
 * current-position icon at its right end. The constructor sets the type, loads the XAML, binds the
 * view to itself and runs Init, which applies the style, builds the background, then the label and
 * icon, and finally sets the hint. Setting Odv rewrites Text, raises OnOdvChanged and switches
 * between the selected and unselected styles. The OnPropertyChanged override runs on every
 * property change: it refreshes the label's accessibility text and copies the background and
 * border colours onto the rectangle. Taps on the field and on the icon are forwarded as OnClick
 * and OnCurrentPositionClick.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Views.Geometry;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvletroThickness = Com.Evletro.Common.Views.EvletroThickness;

namespace Com.Evletro.Companion.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OdvInputView : Grid
    {

        /// <summary>
        /// Changes reach the background rectangle's stroke through the OnPropertyChanged override,
        /// not through a binding.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create("BorderColor", typeof(Color), typeof(OdvInputView), Color.Black, BindingMode.TwoWay);

        public static readonly BindableProperty HintTextProperty =
            BindableProperty.Create("HintText", typeof(string), typeof(OdvInputView), "", BindingMode.TwoWay);

        public static readonly BindableProperty InputBackgroundColorProperty =
            BindableProperty.Create("InputBackgroundColor", typeof(Color), typeof(OdvInputView), Xamarin.Forms.Color.Transparent, BindingMode.TwoWay);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create("TextColor", typeof(Color), typeof(OdvInputView), Color.Black, BindingMode.TwoWay);

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(OdvInputView), "", BindingMode.TwoWay);

        /// <summary>
        /// Registered under the name "CurrentPositionImageVisible" so the icon's IsVisible binding
        /// path and the OnPropertyChanged call use the same name as the CLR property.
        /// </summary>
        public static readonly BindableProperty CurrentPositionImageProperty =
            BindableProperty.Create("CurrentPositionImageVisible", typeof(bool), typeof(OdvInputView), false, BindingMode.TwoWay);

        /// <summary>
        /// Raised with this view as sender when the field itself is tapped.
        /// </summary>
        public event EventHandler OnClick;
        /// <summary>
        /// Raised only by taps on the icon container.
        /// </summary>
        public event EventHandler OnCurrentPositionClick;
        /// <summary>
        /// Raised after Text has been updated for a new Odv value, but before the style switch.
        /// </summary>
        public event EventHandler OnOdvChanged;

        /// <summary>
        /// _backgroundGeometry hosts _shape; _shape's bounds are reset from the view size on every
        /// SizeChanged.
        /// </summary>
        private EvletroGeometry _backgroundGeometry;
        private EvletroRectangle _shape;
        /// <summary>
        /// Applied to the rectangle once, at creation.
        /// </summary>
        private int _strokeWidth = 1;

        private Label _textLabel;

        private Image _currenPositionImage;

        private StackLayout _currentLocationImageContainer;

        /// <summary>
        /// Written only through the Odv setter, which keeps Text and Style in step with it.
        /// </summary>
        private Odv _odv;

        /// <summary>
        /// Selects the hint text and the accessibility label. StopRadar and None get no hint, and
        /// None also gets no accessibility text.
        /// </summary>
        public enum OdvInputType
        {
            Origin,
            Destination,
            Via,
            Departure,
            Navigation,
            StopRadar,
            None
        }

        public Odv Odv
        {
            get { return _odv; }
            set
            {
                // The field is assigned first because the branch below and UpdateStyle both read
                // it back through the Odv getter.
                _odv = value;
                if (Odv != null)
                {
                    // If the customizer returns an empty string, the Text setter substitutes
                    // HintText.
                    Text = AppConfig.Instance.OdvNamingCustomizer.GetFullName(Odv);
                }
                else
                {
                    SetHintText();
                }
                // Handlers run while the previous style is still applied.
                OnOdvChanged?.Invoke(this, EventArgs.Empty);
                UpdateStyle();
            }
        }

        public OdvInputType OdvType { get; set; }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set
            {
                SetValue(TextColorProperty, value);
                // The explicit call makes the override refresh the accessibility label even when
                // SetValue sees no change.
                OnPropertyChanged("TextColor");
            }
        }

        public bool CurrentPositionImageVisible
        {
            get => (bool)GetValue(CurrentPositionImageProperty);
            set
            {
                // The fields are null until InitLayout has run, so a value set earlier only stores
                // the flag. A right margin of 32 leaves room for the end-aligned icon; 5 is used
                // when the icon is hidden, and the icon container is exposed to screen readers
                // only while it is visible.
                if (value)
                {
                    if (_textLabel != null)
                        _textLabel.Margin = EvletroThickness.Thickness(10, 0, 32, 0);

                    if (_currentLocationImageContainer != null)
                        _currentLocationImageContainer.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                }
                else
                {
                    if (_textLabel != null)
                        _textLabel.Margin = EvletroThickness.Thickness(10, 0, 5, 0);

                    if (_currentLocationImageContainer != null)
                        _currentLocationImageContainer.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                }

                // The image's IsVisible is bound to this property, so storing the value shows or
                // hides the icon.
                SetValue(CurrentPositionImageProperty, value);
                OnPropertyChanged("CurrentPositionImageVisible");
            }
        }

        public Color InputBackgroundColor
        {
            get => (Color)GetValue(InputBackgroundColorProperty);
            set
            {
                SetValue(InputBackgroundColorProperty, value);
                OnPropertyChanged(InputBackgroundColorProperty.PropertyName);
            }
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set
            {
                SetValue(BorderColorProperty, value);
                OnPropertyChanged(BorderColorProperty.PropertyName);
            }
        }

        public string HintText
        {
            get => (string)GetValue(HintTextProperty);
            set => SetValue(HintTextProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                // An empty value is replaced by HintText; for example, Text = "" with HintText
                // "Search" stores "Search". A null value is not equal to "", so it is stored as
                // is.
                if ("".Equals(value))
                {
                    SetValue(TextProperty, HintText);
                }
                else
                {
                    SetValue(TextProperty, value);
                }
                OnPropertyChanged("Text");
                // AccessibilityName is computed from Text, so its change notice is raised
                // alongside Text's.
                OnPropertyChanged("AccessibilityName");
            }
        }

        public string AccessibilityName
        {
            get
            {
                // Read by the StopRadar label's accessibility-name binding. The prefix comes from
                // the same resource key for every type.
                return I18n.Get("OriginLabel") + " " + Text;
            }
        }

        /// <summary>
        /// OdvType is set before InitializeComponent and Init because InitLayout, SetHintText and
        /// the accessibility switch all read it. BindingContext = this lets bindings resolve
        /// against the view's own properties.
        /// </summary>
        public OdvInputView(OdvInputType type)
        {
            OdvType = type;
            InitializeComponent();
            BindingContext = this;
            Init();

            // The grid itself is hidden from screen readers so they reach the label and the icon
            // container as separate elements.
            SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
        }

        protected virtual void Init()
        {
            // Order matters. Odv is still null here, so the unselected style applies. The
            // background is added before InitLayout so it becomes the first grid child and sits
            // beneath the label and icon. SetHintText runs last because setting Text triggers
            // UpdateAccessibilityLabel, which needs _textLabel.
            UpdateStyle();
            InitBackground();
            InitLayout();
            SetHintText();

            SizeChanged += OdvInputViewSizeChanged;
        }

        protected virtual void InitLayout()
        {
            // Fixed height of 42 units; the background rectangle follows it through
            // OdvInputViewSizeChanged.
            HeightRequest = 42d;

            var viewClick = new TapGestureRecognizer();
            viewClick.Tapped += OdvInputView_Tapped;
            GestureRecognizers.Add(viewClick);

            // The label's text and colour are bound to this view's Text and TextColor, so setting
            // those updates the display.
            _textLabel = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = EvletroThickness.Thickness(10, 0, 5, 0),
                VerticalOptions = LayoutOptions.Center
            };

            _textLabel.BindingContext = this;
            _textLabel.SetBinding(Label.TextProperty, "Text");
            _textLabel.SetBinding(Label.TextColorProperty, "TextColor");

            // Text is not yet set to the hint here; the accessibility text is rebuilt once
            // SetHintText changes Text. Departure reuses the Origin automation id, and Navigation
            // and None get no automation properties.
            switch (OdvType)
            {
                case OdvInputType.StopRadar:
                    _textLabel.SetAccessibilityNameBinding("AccessibilityName");
                    break;
                case OdvInputType.Departure:
                    _textLabel.SetAutomationProperties("OdvInputView.View.OriginInput", I18n.Get("Accessibility_DepartureInput") + ", " + Text, I18n.Get("Accessibility_TapToChangeHint"));
                    break;
                case OdvInputType.Origin:
                    _textLabel.SetAutomationProperties("OdvInputView.View.OriginInput", I18n.Get("Accessibility_OriginInput") + ", " + Text, I18n.Get("Accessibility_TapToChangeHint"));
                    break;
                case OdvInputType.Destination:
                    _textLabel.SetAutomationProperties("OdvInputView.View.DestinationInput", I18n.Get("Accessibility_DestinationInput") + ", " + Text, I18n.Get("Accessibility_TapToChangeHint"));
                    break;
                case OdvInputType.Via:
                    _textLabel.SetAutomationProperties("OdvInputView.View.ViaInput", I18n.Get("Accessibility_ViaInput") + ", " + Text, I18n.Get("Accessibility_TapToChangeHint"));
                    break;
            }
            _textLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            _currenPositionImage = new Image { Source = ImageHelper.GetImageSource("current_position_bright", true) };
            // Both sizes are read from application resources and must be stored as doubles for
            // these casts to succeed.
            _currenPositionImage.HeightRequest = (double)Application.Current.Resources["CurrentPositionOdvInputIconSizeHeightRequest"];
            _currenPositionImage.WidthRequest = (double)Application.Current.Resources["CurrentPositionOdvInputIconSizeWidthRequest"];
            _currenPositionImage.Margin = EvletroThickness.Thickness(0, 0, 8, 0);
            _currenPositionImage.HorizontalOptions = LayoutOptions.End;
            _currenPositionImage.VerticalOptions = LayoutOptions.Center;

            _currenPositionImage.BindingContext = this;
            _currenPositionImage.SetBinding(IsVisibleProperty, "CurrentPositionImageVisible");

            // The recognizer sits on the container, so taps anywhere on it raise
            // OnCurrentPositionClick.
            var imageClick = new TapGestureRecognizer();
            imageClick.Tapped += CurrentPositionImage_Tapped;

            _currentLocationImageContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            _currentLocationImageContainer.GestureRecognizers.Add(imageClick);
            _currentLocationImageContainer.Children.Add(_currenPositionImage);

            _currentLocationImageContainer.SetAutomationProperties("OdvInputView.Stack.CurrentPosition", I18n.Get("Accessibility_CurrentPosition"));

            // Both children share the grid's single cell with the background; the container's End
            // alignment places the icon at the right edge.
            Children.Add(_textLabel);
            Children.Add(_currentLocationImageContainer);
        }

        /// <summary>
        /// Rebuilds the label's accessibility text from the current Text. It is called from every
        /// OnPropertyChanged and returns early until InitLayout has created the label.
        /// </summary>
        private void UpdateAccessibilityLabel()
        {
            if (_textLabel == null)
                return;

            switch (OdvType)
            {
                case OdvInputType.StopRadar:
                    // Marshalled to the main thread because property changes may arrive from other
                    // threads.
                    MainThreadHelper.CheckedInvokeOnMainThread(() => _textLabel.SetAccessibilityNameBinding("AccessibilityName"));
                    break;
                case OdvInputType.Departure:
                    _textLabel.SetAutomationProperties("OdvInputView.View.OriginInput", I18n.Get("Accessibility_DepartureInput") + ", " + Text, I18n.Get("Accessibility_TapToChangeHint"));
                    break;
                case OdvInputType.Origin:
                    _textLabel.SetAutomationProperties("OdvInputView.View.OriginInput", I18n.Get("Accessibility_OriginInput") + ", " + Text, I18n.Get("Accessibility_TapToChangeHint"));
                    break;
                case OdvInputType.Destination:
                    _textLabel.SetAutomationProperties("OdvInputView.View.DestinationInput", I18n.Get("Accessibility_DestinationInput") + ", " + Text, I18n.Get("Accessibility_TapToChangeHint"));
                    break;
                case OdvInputType.Via:
                    _textLabel.SetAutomationProperties("OdvInputView.View.ViaInput", I18n.Get("Accessibility_ViaInput") + ", " + Text, I18n.Get("Accessibility_TapToChangeHint"));
                    break;
            }
        }

        /// <summary>
        /// Only sets Text; Odv stays null. For StopRadar and None, Text is left unchanged.
        /// </summary>
        protected void SetHintText()
        {
            if (OdvType.Equals(OdvInputType.Origin))
            {
                Text = I18n.Get("Origin_Input_Hint");
            }
            else if (OdvType.Equals(OdvInputType.Destination))
            {
                Text = I18n.Get("Destination_Input_Hint");
            }
            else if (OdvType.Equals(OdvInputType.Via))
            {
                Text = I18n.Get("Via_Input_Hint");
            }
            else if (OdvType.Equals(OdvInputType.Departure))
            {
                Text = I18n.Get("DeparturePoint_Input_Hint");
            }
            else if (OdvType.Equals(OdvInputType.Navigation))
            {
                Text = I18n.Get("NavigationDestination_Input_Hint");
            }
        }

        /// <summary>
        /// Chooses the style by whether an Odv is set; the explicit notification also triggers the
        /// override's accessibility refresh.
        /// </summary>
        protected virtual void UpdateStyle()
        {
            if (Odv != null)
            {
                Style = Application.Current.Resources["OdvInputViewSelected"] as Style;
            }
            else
            {
                Style = Application.Current.Resources["OdvInputViewUnselected"] as Style;
            }
            OnPropertyChanged("Style");
        }

        /// <summary>
        /// Keeps the rectangle covering the whole view; for example, a 300 by 42 view gives Right
        /// 300 and Bottom 42, with Left and Top at 0.
        /// </summary>
        private void OdvInputViewSizeChanged(object sender, EventArgs e)
        {
            if (_shape != null)
            {
                _shape.Left = 0;
                _shape.Top = 0;
                _shape.Right = Width;
                _shape.Bottom = Height;
            }
        }

        private void InitBackground()
        {
            _backgroundGeometry = new EvletroGeometry
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // The rectangle starts at zero size until the first SizeChanged. Its colours are
            // copied here, and later changes arrive through OnPropertyChanged.
            _shape = new EvletroRectangle(_backgroundGeometry)
            {
                Bottom = 0,
                Left = 0,
                Top = 0,
                Right = 0,
                FillColor = InputBackgroundColor,
                StrokeColor = BorderColor,
                BorderRadius = 2,
                Stroke = _strokeWidth
            };
            _backgroundGeometry.AddGeometry(_shape);
            Children.Add(_backgroundGeometry);
        }

        /// <summary>
        /// Replaces the gesture's sender with this view so handlers receive the input field.
        /// </summary>
        protected void OdvInputView_Tapped(object sender, System.EventArgs e)
        {
            OnClick?.Invoke(this, e);
        }

        private void CurrentPositionImage_Tapped(object sender, EventArgs args)
        {
            OnCurrentPositionClick?.Invoke(this, args);
        }

        /// <summary>
        /// The _shape check skips colour updates for notifications raised before InitBackground,
        /// such as the one from UpdateStyle at the start of Init. For example, setting BorderColor
        /// raises "BorderColor", and the rectangle's StrokeColor is copied from it.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            UpdateAccessibilityLabel();

            if (_shape != null)
            {
                if (propertyName.Equals(InputBackgroundColorProperty.PropertyName))
                {
                    _shape.FillColor = InputBackgroundColor;
                }
                else if (propertyName.Equals(BorderColorProperty.PropertyName))
                {
                    _shape.StrokeColor = BorderColor;
                }
            }
        }

        /// <summary>
        /// Shows both children to screen readers without changing CurrentPositionImageVisible or
        /// the icon's visibility.
        /// </summary>
        public void AddViewsToAccessibilityTree()
        {
            if (_textLabel != null)
                _textLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            if (_currentLocationImageContainer != null)
                _currentLocationImageContainer.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
        }

        /// <summary>
        /// The counterpart of AddViewsToAccessibilityTree; it hides the label and the icon
        /// container from screen readers.
        /// </summary>
        public void RemoveViewsFromAccessibilityTree()
        {
            if (_textLabel != null)
                _textLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);

            if (_currentLocationImageContainer != null)
                _currentLocationImageContainer.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
        }
    }
}
