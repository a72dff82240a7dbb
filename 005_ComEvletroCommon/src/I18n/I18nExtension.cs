using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.Evletro.Common.I18n
{
    /// <summary>
    /// XAML markup extension {i18n:I18n Text=Key}: the translated text of the key.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class I18nExtension : IMarkupExtension<string>
    {
        public string Text { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            return I18n.Get(Text);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
