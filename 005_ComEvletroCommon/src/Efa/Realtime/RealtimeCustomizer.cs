using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Config;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.Realtime
{
    /// <summary>
    /// How a delay in whole minutes is shown: "+3" in the delay colour, "-2" in the early colour
    /// (or the delay colour when early departures count as delays), on time in the on-time colour.
    /// Colours come from the departures' realtime display config. Brands may override.
    /// </summary>
    public class RealtimeCustomizer
    {
        /// <summary>
        /// "+n" for a delay, "-n" for an early departure, "+0" (translated digits) when on time.
        /// </summary>
        public virtual string GetRealtimeString(int delayMinutes)
        {
            string text = delayMinutes < 0 ? delayMinutes.ToString() : "+" + delayMinutes;
            return I18n.I18n.TranslateNumbers(text);
        }

        public virtual Color GetRealtimeColor(int delayMinutes)
        {
            DeparturesRealtimeDisplayConfig config = AppConfig.Instance.Departures_RealtimeDisplayConfig;
            if (delayMinutes > 0)
            {
                return config.DelayColorDelayed;
            }
            if (delayMinutes < 0)
            {
                return config.DelayColorEarly;
            }
            return config.DelayColorOnTime;
        }

        /// <summary>
        /// A small label with the delay text in its colour.
        /// </summary>
        public virtual Label GetRealtimeLabel(int delayMinutes)
        {
            return new Label
            {
                Text = GetRealtimeString(delayMinutes),
                TextColor = GetRealtimeColor(delayMinutes),
                Style = Application.Current?.Resources.TryGetValue("LabelSmallStyle", out object style) == true ? style as Style : null,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };
        }
    }
}
