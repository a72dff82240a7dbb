// Stand-in for Xamarin.Essentials.TextToSpeech, SpeechOptions and Locale: the stand-in device's
// voices are the languages .NET knows here, and it "speaks" by reporting the text with its language.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class TextToSpeech
    {
        public static Task<IEnumerable<Locale>> GetLocalesAsync()
        {
            IEnumerable<Locale> locales = CultureInfo.GetCultures(CultureTypes.NeutralCultures)
                .Where(c => !string.IsNullOrEmpty(c.Name))
                .Select(c => c.TwoLetterISOLanguageName)
                .Distinct()
                .Select(l => new Locale(l))
                .ToList();
            return Task.FromResult(locales);
        }

        public static Task SpeakAsync(string text, SpeechOptions options, CancellationToken cancelToken = default)
        {
            cancelToken.ThrowIfCancellationRequested();
            // Pitch and Volume are ignored here and nothing is spoken, so the task completes at
            // once, unlike Xamarin.Essentials, which completes it when speech ends.
            StandInDevice.Report(options?.Locale == null ? "speech" : "speech " + options.Locale.Language, text);
            return Task.CompletedTask;
        }
    }

    public class SpeechOptions
    {
        public Locale Locale { get; set; }

        public float? Pitch { get; set; }

        public float? Volume { get; set; }
    }

    public class Locale
    {
        internal Locale(string language)
        {
            Language = language;
        }

        public string Language { get; }
    }
}
