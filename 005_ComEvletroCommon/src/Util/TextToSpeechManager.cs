/*
 * Queues text for spoken output through Xamarin.Essentials and plays the items one after another.
 * Items can be cancelled one at a time by Guid, or the whole queue can be dropped. Adding to an
 * empty queue starts a chain: each item is spoken and removed from the head, and then the next
 * head is started, so only one utterance runs at a time. The single CancellationTokenSource
 * belongs to the item at the head.
 */
using Com.Evletro.Common.Accessibility;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.Evletro.Common.Util
{
    public class TextToSpeechManager
    {
        private static TextToSpeechManager _instance;
        private CancellationTokenSource _cts;
        public static TextToSpeechManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TextToSpeechManager();
                }
                return _instance;
            }
        } 


        #region Properties

        /// <summary>
        /// The lock covers only getting or replacing the list reference. Add, RemoveAt, Clear and
        /// indexing on the returned list happen outside it.
        /// </summary>
        private List<TextToSpeechParameter> TextToSpeechList
        {
            get
            {
                lock (_lockObject)
                {
                    return _textToSpeechList;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _textToSpeechList = value;
                }
            }
        }
        private List<TextToSpeechParameter> _textToSpeechList = new List<TextToSpeechParameter>();

        private object _lockObject = new object();

        #endregion

        #region TextToSpeechMethods


        public void AddParamertersToQueue(TextToSpeechParameter parameter)
        {
            TextToSpeechList.Add(parameter);
            // A count of 1 means the queue was empty and no chain is running, so this item must
            // start one. With more items, the running chain reaches this item later. The call
            // returns before speech starts because InitTextToSpeech is async void.
            if (TextToSpeechList.Count == 1)
            {
                InitTextToSpeech(parameter);
            }
        }

        private async void InitTextToSpeech(TextToSpeechParameter parameter)
        {
            ReplaceStringsForBetterVoiceOutput(parameter);

            _cts = new CancellationTokenSource();           
            var locale = await GetLocaleAsync();

            var speechOptions = new SpeechOptions
            {
                Volume = 0.75f,
                Pitch = 1.0f
            };
            if (locale != null)
                speechOptions.Locale = locale;

            // Items marked cancelled are not spoken, but they still go through the removal below,
            // so the chain moves on to the next item.
            if (!parameter.IsCancelled)
            {
                try
                {
                    await TextToSpeech.SpeakAsync(parameter.TextToSpeech, speechOptions, _cts.Token);
                    _cts = null;
                }
                catch (Exception e)
                {
                    EvletroLogger.e("Navigation: Error in SpeakAsync: " + e);
                }
            }

            // CancelSpeechEntirely may have cleared the list while speaking, so the head is
            // removed only if it is still this item; otherwise another chain owns the queue.
            if (TextToSpeechList.Count == 0 || TextToSpeechList[0] != parameter)
                return;
            TextToSpeechList.RemoveAt(0);

            if (TextToSpeechList.Count > 0) // rest list is not empty --> process next item
            {
                InitTextToSpeech(TextToSpeechList[0]);
            }



        }
        

        private async Task<Locale> GetLocaleAsync()
        {
            var locales = await TextToSpeech.GetLocalesAsync();
            if (locales == null)
            {
                return null;
            }

            // Picks the first platform locale whose language equals the app language. A null
            // result leaves the platform's default voice in use.
            foreach (var l in locales)
            {
                if (l.Language.Equals(I18n.I18n.LANGUAGE))
                    return l;
            }

            return null;
        }


        public void CancelSpeech(Guid guid)
        {
            if (TextToSpeechList == null) return;
            if (TextToSpeechList.Count == 0) return;

            // Only the item now speaking has a live token, so only the head's token is cancelled.
            // Queued items with the same Guid are just flagged and skipped when their turn comes.
            if (TextToSpeechList[0].GUID.Equals(guid))
            {
                _cts?.Cancel();

            }

            try
            {
                // Loops over a copy so that changes the speaking chain makes to the list do not
                // break the loop.
                List<TextToSpeechParameter> copy = new List<TextToSpeechParameter>(TextToSpeechList);

                foreach (var p in copy)
                {
                    if (p.GUID.Equals(guid))
                        p.IsCancelled = true;
                    
                }
            }
            catch (Exception e)
            {
                EvletroLogger.e("Error in canceling speech: " + e);
            }

            

        }

        public void CancelSpeechEntirely()
        {
            // Clearing the list first means the running chain finds an empty list after its speech
            // ends, so it stops without removing or starting anything.
            TextToSpeechList?.Clear();
            _cts?.Cancel();
        }

        #endregion


        public void ReadText(string text)
        {
            TextToSpeechParameter p = new TextToSpeechParameter
            {
                TextToSpeech = text
            };

            Instance.AddParamertersToQueue(p);
        }

        /// <summary>
        /// Speaks the specified text automatically if iOS accessibility (VoiceOver) is enabled.
        /// </summary>
        /// <param name="text">Text message for automatic speech.</param>
        public void ReadTextForAccessibility(string text)
        {
            // TTS service of Android and VoiceOver on iOS are overlapping and cause echos on iOS
            if (Device.RuntimePlatform == "Android")
                return;

            if (DependencyService.Get<IAccessibilityUtils>().IsActivated())
                ReadText(text);
        }

        /// <summary>
        /// Rewrites the item's text in place before it is spoken. On iOS a standalone " m " becomes
        /// " meter ", and for German "Min." becomes "Minuten".
        /// </summary>
        private void ReplaceStringsForBetterVoiceOutput(TextToSpeechParameter parameter)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                parameter.TextToSpeech = parameter.TextToSpeech.Replace(" m ", " meter ");
            }
            if (I18n.I18n.LANGUAGE.Equals("de"))
            {
                parameter.TextToSpeech = parameter.TextToSpeech.Replace("Min.", "Minuten");
            }
        }
    }

}
