/*
 * One queued utterance: its text, a type, a Guid matched by cancellation, and a flag that makes
 * playback skip it.
 */
using System;

namespace Com.Evletro.Common.Util
{
    public class TextToSpeechParameter
    {

        public enum TextToSpeechType
        {
            Undefined, 
            Dialog
        }

        public bool IsCancelled { get; set; }

        public TextToSpeechType ParameterType { get; set; }

        public Guid GUID { get; set; }

        public string TextToSpeech { get; set; } = string.Empty;
    }
}
