/*
 * A tile that resets every map filter. Tapping it asks for confirmation, then calls
 * SetGrouptoDefault on each group in AppConfig's filter list.
 */
using System;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Maps.Filter;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Evletro.Companion.Maps.Filter
{
    public class MapFilterResetLabel : MapFilterClickableLabel
    {
        public MapFilterResetLabel(MapFilterClickableLabel inputClickableLabel) : base(inputClickableLabel)
        { }
        
        /// <summary>
        /// Keys start out empty and are filled in by GetView just before the base class builds the
        /// view.
        /// </summary>
        public MapFilterResetLabel() : base("", "", false)
        { }

        public override View GetView()
        {
            _textTitleKey = "MapOptions_Reset_Title";
            _textSubtitleKey = "MapOptions_Reset_SubTitle";
            return base.GetView();
        }

        protected override void OnTapped(object sender, EventArgs e)
        {
            // The alert is awaited on the main thread. Cancel does nothing, and the base tap
            // handler is never called.
            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                bool doReset = await Application.Current.MainPage.DisplayAlert(I18n.Get("Settings_Reset_Title"),
                    I18n.Get("Settings_Reset_All"), I18n.Get("Confirm"), I18n.Get("Cancel"));

                if (doReset)
                {
                    foreach (MapFilterGroup filter in AppConfig.Instance.Map_FilterList)
                    {
                        filter.SetGrouptoDefault();
                    }
                }
            });
        }

        public override IMapFilter Copy()
        {
            return new MapFilterResetLabel(this);
        }
    }
}
