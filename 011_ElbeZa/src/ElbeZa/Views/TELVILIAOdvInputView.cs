/*
 * Shows the entered value as a centred label bound to this view's Text, and resizes it from the
 * screen width whenever Text changes.
 */
using System;

using Evletro.Companion.Views;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace ElbeZa.Views
{
    public class TELVILIAOdvInputView : Com.Evletro.Companion.Views.OdvInputView
    {
        private EvletroUnscaleableLabel _inputLabel;
        /// <summary>
        /// Field initializers run before the base constructor, so this is available even if the
        /// base constructor calls Init.
        /// </summary>
        IDeviceAndAppInfo _appinfo = DependencyService.Get<IDeviceAndAppInfo>();

        public TELVILIAOdvInputView(OdvInputType type) : base(type)
        {
        }

        protected override void Init()
        {          
            InitLayout();
            SetHintText();
        }


        protected override void InitLayout()
        {

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OdvInputView_Tapped;
            GestureRecognizers.Add(tapGestureRecognizer);

            HorizontalOptions = LayoutOptions.Center;

            VerticalOptions = LayoutOptions.Start;


            _inputLabel = new EvletroUnscaleableLabel()
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.WordWrap
            };
            _inputLabel.BindingContext = this;
            _inputLabel.SetBinding(Label.TextProperty, "Text");

            Children.Add(_inputLabel);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName.Equals("Text"))
            {
                OnPropertyChanged("FontSize");
                SetFontSize();
            }
        }

        /// <summary>
        /// Size is 20% of screen width, or 10% from 768 units up. Example: width 400 gives 80, so
        /// the font is about 61.5 with no Odv (80/1.3) and about 22 once an Odv is set
        /// (80/3.636363). It returns early before the label exists.
        /// </summary>
        public void SetFontSize()
        {
            if (_inputLabel == null)
            {
                return;
            }

            var percent = 20;

            if (_appinfo.ScreenWidth_XF >= 768)
            {
                percent = 10;
            }

            if (Odv == null)
            {
                _inputLabel.FontSize = GetCircleSize(percent) / 1.3f;
                _inputLabel.TextColor = Color.Black;
            }
            else
            {
                _inputLabel.FontSize = GetCircleSize(percent) / 3.636363f;
                _inputLabel.TextColor = (Color)Application.Current.Resources["SecondaryColor"];
            }
        }

        //get percent of circle size
        public float GetCircleSize(int percent)
        {
            return (float)_appinfo.ScreenWidth_XF * percent / 100f;
        }


    }
}
