/*
 * Tracks whether the app runs in the foreground or background through one lazily created shared
 * instance. That instance subscribes on MessagingCenter to 'OnAppSleep', 'OnAppResume' and
 * 'OnAppStart' sent by an Application, and each message sets Mode, which raises
 * RunningModeChanged. Sleep also saves the profile database.
 */
using System;
using Com.Evletro.Common.Profile;
using Xamarin.Forms;

namespace Com.Evletro.Common.Util
{
    public class Lifecycle
    {
        public enum RunningMode
        {
            Foreground,
            Background
        }

        private static Lifecycle _current = null;
        RunningMode _mode = RunningMode.Background;

        public event EventHandler<RunningMode> RunningModeChanged; 
        
        public static Lifecycle Current
        {
            get
            {
                if (_current == null)
                {
                    Lifecycle.Setup();
                }
                return _current;
            }
        }

        /// <summary>
        /// Only the first call has any effect, including the call Current makes with the default
        /// Background. Call this with Foreground before anything reads Current for a foreground
        /// start.
        /// </summary>
        public static void Setup(RunningMode mode = RunningMode.Background)
        {
            if (_current != null) { return; }
            _current = new Lifecycle();
            // The instance was just created, so no handler is attached yet and this first
            // assignment notifies no one.
            _current.Mode = mode;
        }

        public RunningMode Mode {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
                // Fires on every assignment, even when the value is unchanged.
                RunningModeChanged?.Invoke(this, value);
            }
        }

        public bool IsInForeground { get { return _mode == RunningMode.Foreground; } }
        public bool IsInBackground { get { return _mode == RunningMode.Background; } }
      

        Lifecycle()
        {
            MessagingCenter.Subscribe<Application>(this, "OnAppSleep", (obj) =>
            {
                // Set before the save, so RunningModeChanged handlers run before the database is
                // written.
                this.Mode = RunningMode.Background;
                ProfileManager.Instance.SaveDatabase();
            });
            MessagingCenter.Subscribe<Application>(this, "OnAppResume", (obj) =>
            {
                this.Mode = RunningMode.Foreground;
            });
            MessagingCenter.Subscribe<Application>(this, "OnAppStart", (obj) =>
            {
                this.Mode = RunningMode.Foreground;
            });
        }
    }
}
