/*
 * Records a navigation session as timed events, stores it as JSON in the "navigationrecordings"
 * folder, and replays it on a background task. StartRecording sets StartTime, AddEvent stamps each
 * event with the time elapsed since then, and StopRecording saves to "last_recording.json". The
 * file holds the keys "time", "dest", "trip" and an "events" array, and Load reads the same keys
 * back, keeping each event's stored offset. Play fires events in list order once their offset has
 * passed, sending positions to the fake location and LocationObserver and all other events to
 * Controller.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation.Observer;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Storage;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Com.Evletro.Common.Navigation.Recording
{
    public class NavigationRecording
    {
        /// <summary>
        /// Signature of the callback that Play invokes on its background task after the last event
        /// has fired.
        /// </summary>
        public delegate void OnPlaybackFinished();

        public NavigationController Controller { get; set; }
        public Odv Destination { get; set; }
        public Trip InitialTrip { get; set; }
        /// <summary>
        /// Set to true when playback starts and back to false after the callback has run; it is
        /// written from the playback task.
        /// </summary>
        public bool IsPlaying { get; private set; }
        public LocationObserver LocationObserver { get; set; }
        public DynamicRealtimeObserver RealtimeObserver { get; set; }
        /// <summary>
        /// Base timestamp for event offsets, set by StartRecording or read from the "time" key by
        /// Load.
        /// </summary>
        public long StartTime { get; set; }
        public TimeObserver TimeObserver { get; set; }
        public UserInputObserver UserInputObserver { get; set; }

        /// <summary>
        /// Play only checks the first remaining event, so an event whose offset is smaller than an
        /// earlier one's waits until that earlier event fires.
        /// </summary>
        private List<NavigationRecordingEvent> recordingEvents = new List<NavigationRecordingEvent>();

        #region SETUP
        public NavigationRecording(Odv destination, Trip initialTrip)
        {
            // A null argument throws here; use the parameterless constructor when Load will supply
            // these values.
            Destination = destination ?? throw new System.ArgumentException("Destination may not be null.");
            InitialTrip = initialTrip ?? throw new System.ArgumentException("Initial trip may not be null.");
        }

        public NavigationRecording()
        {
            Destination = null;
            InitialTrip = null;
        }
        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Example: with StartTime 1000 and Now 4500, TimeSinceStart becomes 3500. Passing setTime
        /// false keeps an offset the event already has.
        /// </summary>
        public void AddEvent(NavigationRecordingEvent recordingEvent, bool setTime = true)
        {
            if (setTime)
            {
                recordingEvent.TimeSinceStart = DateTimeHelper.Now() - StartTime;
            }

            recordingEvents.Add(recordingEvent);
            JObject jsonObject = recordingEvent.ToJSON();
            NavigationRecordingEvent recordedEvent = new NavigationRecordingEvent(this, jsonObject);
        }

        public bool Load(string filename)
        {
            try
            {
                // Existing events are discarded first, so the file's events replace them rather
                // than being appended.
                recordingEvents.Clear();
                DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFolders("navigationrecordings");
                StreamReader file = new StreamReader(DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForRead("navigationrecordings", filename));
                string jsonRaw = file.ReadToEnd();
                file.Dispose();

                JObject jsonObject = JObject.Parse(jsonRaw);
                EvletroLogger.v(jsonObject.ToString());

                // A missing key or wrong type throws, and the catch turns any such error into a
                // false result.
                StartTime = (long)jsonObject["time"];
                Destination = new Odv();
                NavigationRecordingEvent.FromJSON((JObject)jsonObject["dest"], Destination);
                InitialTrip = new Trip();
                NavigationRecordingEvent.FromJSON((JObject)jsonObject["trip"], InitialTrip);

                JArray array = (JArray)jsonObject["events"];
                foreach (JObject eventObject in array.Children())
                {
                    NavigationRecordingEvent currentEvent = new NavigationRecordingEvent(this, eventObject);
                    // Passing false keeps the offset stored in the file instead of restamping it
                    // with the current time.
                    AddEvent(currentEvent, false);
                }
            }
            catch (Exception exc)
            {
                EvletroLogger.e("Could not load navigation recording: " + exc.ToString());
                return false;
            }

            return true;
        }

        public void Play(OnPlaybackFinished onPlaybackFinished)
        {
            Task.Run(async () =>
            {
                // Clears a fake location left over from earlier use before the first event applies
                // its own.
                ProfileManager.Instance.RemoveFakeLocation();

                // Playback consumes a copy, so recordingEvents stays intact and the recording can
                // be played again.
                List<NavigationRecordingEvent> open = new List<NavigationRecordingEvent>();
                open.AddRange(recordingEvents);
                long startTime = DateTimeHelper.Now();
                long localTime = 0;

                EvletroLogger.i("Navigation recording: Starting playback...");
                IsPlaying = true;

                while (open.Count > 0)
                {
                    // Example: an event at offset 3500 fires on the first poll after more than
                    // 3500 ms have elapsed, which is within about 10 ms.
                    localTime = DateTimeHelper.Now() - startTime;
                    NavigationRecordingEvent currentEvent = open[0];
                    if (currentEvent.TimeSinceStart < localTime)
                    {
                        // Events with a NewPosition are location updates; every other event is
                        // passed to Controller, which must be set for playback to reach those
                        // events.
                        if (currentEvent.NewPosition != null)
                        {
                            EvletroLogger.i("Navigation recording: Playing event " + currentEvent.NewPosition);
                            ProfileManager.Instance.UpdateFakeLocation(currentEvent.NewPosition);
                            if (LocationObserver != null)
                            {
                                LocationObserver.FakeNewPosition(currentEvent.NewPosition);
                            }
                        }
                        else
                        {
                            EvletroLogger.i("Navigation recording: Playing event " + currentEvent.NavigationEventArgs);
                            Controller.OnNavigationEvent(currentEvent.NavigationEventArgs);
                        }
                        open.RemoveAt(0);
                    }

                    // The delay runs on every pass, so at most one event fires per poll, and
                    // events with equal offsets fire on successive polls.
                    await Task.Delay(10);
                }

                onPlaybackFinished?.Invoke();

                EvletroLogger.i("Navigation recording: Playback finished.");
                IsPlaying = false;
                // Removing the fake location lets the real location apply again once playback
                // ends.
                ProfileManager.Instance.RemoveFakeLocation();
            });
        }

        public void Save(string filename)
        {
            // These key names must match the ones Load reads.
            JObject fileObject = new JObject();
            fileObject.Add("time", StartTime);

            JObject destObject = new JObject();
            NavigationRecordingEvent.ToJSON(Destination, destObject);
            fileObject.Add("dest", destObject);

            JObject tripObject = new JObject();
            NavigationRecordingEvent.ToJSON(InitialTrip, tripObject);
            fileObject.Add("trip", tripObject);

            JArray array = new JArray();
            foreach (NavigationRecordingEvent recorded in recordingEvents)
            {
                JObject jsonObject = recorded.ToJSON();
                array.Add(jsonObject);
            }

            fileObject.Add("events", array);

            EvletroLogger.v("Saving navigation recording: \n" + fileObject.ToString());
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFolders("navigationrecordings");
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFile("navigationrecordings", filename, true);
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).WriteTextToFile("navigationrecordings", filename, fileObject.ToString());
        }

        public void StartRecording()
        {
            ProfileManager.Instance.RemoveFakeLocation();
            // Every later AddEvent measures its offset from this moment.
            StartTime = DateTimeHelper.Now();
        }

        public void StopRecording()
        {
            // Saving under a fixed name means Load("last_recording.json") reads back the latest
            // recording.
            Save("last_recording.json");
            ProfileManager.Instance.RemoveFakeLocation();
        }

        #endregion
    }
}
