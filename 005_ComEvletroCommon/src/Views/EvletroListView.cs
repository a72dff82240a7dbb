/*
 * List view that hides the on-screen keyboard when scrolled away from the top while the keyboard
 * is up, then forwards the scroll to its own Scrolled event. OnScrolled must be called from
 * outside, and each call fetches a new keyboard helper instance.
 */
using System;
using Xamarin.Forms;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Views
{
    public class EvletroListView : ListView
    {

        /// <summary>
        /// Both constructors set this to true.
        /// </summary>
        public bool IsScrollEnabled { get; set; }

        internal ListViewCachingStrategy CachingStrategy { get; private set; }

        public EvletroListView() : base()
        {
            this.IsScrollEnabled = true;
        }

        public EvletroListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
            this.IsScrollEnabled = true;
            // Only this constructor sets an empty footer.
            this.Footer = "";
        }

        public event EventHandler<ScrolledEventArgs> Scrolled;
        public void OnScrolled(ScrolledEventArgs args)
        {
            var keyboardHelper = DependencyService.Get<IKeyboardHelper>(DependencyFetchTarget.NewInstance);
            var hide = keyboardHelper.KeyboardIsShown(); // Tastatur sichtbar?

            // A ScrollY of zero means the list sits at its top, so the keyboard is hidden only
            // once the list has moved down.
            if (args.ScrollY > 0 & hide)
           {
                // Tastatur ausblenden wenn sie sichtbar ist 
                // Termin in der Timeline anlegen -> Tastatur einblenden -> Timeline scrollen
                DependencyService.Get<IKeyboardHelper>(DependencyFetchTarget.NewInstance).HideKeyboard();
            }

            // Raised on every call, whether or not the keyboard was hidden.
            this.Scrolled?.Invoke(this, args);
        }
    }
}
