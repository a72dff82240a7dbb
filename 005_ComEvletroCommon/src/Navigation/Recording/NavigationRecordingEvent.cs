/*
 * Turns recorded navigation events into Newtonsoft JSON objects and back. Each
 * NavigationRecordingEvent holds an elapsed time plus either a position fix or one navigation
 * event args object. ToJSON picks a writer by checking which of the two is set and then the args'
 * runtime type, and FromJSON(JObject) reverses this using the eventClass and sourceType keys. The
 * static ToJSON/FromJSON overload pairs walk the nested model: trips to partial trips, then to
 * stops, lines, notes and turn instructions, and trip events down to their children. Each writer
 * adds short keys to a caller-supplied JObject, and each reader fills a caller-supplied object.
 * Rebuilding an event needs the owning recording set first, because its observers become the event
 * source.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation.Events;

namespace Com.Evletro.Common.Navigation.Recording
{
    /// <summary>
    /// Recorded navigation events
    /// </summary>
    public class NavigationRecordingEvent
    {
        /// <summary>
        /// Stored under timeSinceStart. The JSON constructor is the only one that sets it, so for
        /// live entries the caller assigns it after construction.
        /// </summary>
        public long TimeSinceStart { get; set; }
        public EvletroPosition NewPosition { get; set; }
        /// <summary>
        /// Assigned only by the event constructor or by FromJSON, and null for position entries.
        /// ToJSON and ToString test NewPosition first, so if both were set the position would win.
        /// </summary>
        public NavigationEventArgs NavigationEventArgs { get; private set; }
        /// <summary>
        /// Supplies the LocationObserver, RealtimeObserver, TimeObserver and UserInputObserver that
        /// rebuilt event args receive as their source.
        /// </summary>
        public NavigationRecording Recording { get; set; }

        /// <summary>
        /// Wraps a live navigation event. NewPosition stays null, so ToJSON serializes the args
        /// according to their runtime type.
        /// </summary>
        public NavigationRecordingEvent(NavigationRecording recording, NavigationEventArgs eventArgs)
        {
            this.Recording = recording;
            NavigationEventArgs = eventArgs;
        }

        /// <summary>
        /// Builds a position-fix event. NavigationEventArgs stays null, so ToJSON writes the
        /// position fields and tags the entry with eventClass "EvletroPosition".
        /// </summary>
        public NavigationRecordingEvent(NavigationRecording recording, EvletroPosition pos)
        {
            this.Recording = recording;
            NewPosition = pos;
        }

        /// <summary>
        /// Recording is assigned before FromJSON runs because reading a non-position entry with a
        /// known sourceType dereferences Recording to fetch an observer. Reversing the two lines
        /// would hit a null Recording.
        /// </summary>
        public NavigationRecordingEvent(NavigationRecording recording, JObject json)
        {
            this.Recording = recording;
            this.FromJSON(json);
        }

        /// <summary>
        /// Always writes timeSinceStart, then either the flat position fields or the common keys
        /// time, eventClass and sourceType followed by type-specific keys. With neither part set,
        /// the result holds only timeSinceStart, which FromJSON cannot read back because it
        /// requires eventClass.
        /// </summary>
        public JObject ToJSON()
        {
            JObject json = new JObject();

            json.Add("timeSinceStart", new JValue(TimeSinceStart));
            if (NewPosition != null)
            {
                ToJSON(NewPosition, json);
            }
            else if(NavigationEventArgs != null)
            {
                json.Add("time", new JValue(NavigationEventArgs.Time));
                // GetType().ToString() gives the namespace-qualified type name without an
                // assembly, and FromJSON later resolves that name with Type.GetType.
                json.Add("eventClass", new JValue(NavigationEventArgs.GetType().ToString()));
                json.Add("sourceType", new JValue(NavigationEventArgs.SourceType.ToString()));

                // The is-checks also match subclasses, and the first matching branch wins. This
                // order therefore decides which writer handles a type derived from another listed
                // type, and FromJSON tests the trip event types in a different order.
                if (NavigationEventArgs is LocationStatusEventArgs)
                {
                    ToJSON((LocationStatusEventArgs)NavigationEventArgs, json);
                }
                else if (NavigationEventArgs is RealtimeStatusEventArgs)
                {
                    ToJSON((RealtimeStatusEventArgs)NavigationEventArgs, json);
                }
                else if (NavigationEventArgs is TripNeedsChangesEventArgs)
                {
                    ToJSON((TripNeedsChangesEventArgs)NavigationEventArgs, json);
                }
                else if (NavigationEventArgs is TripReplacedByBetterTripEventArgs)
                {
                    ToJSON((TripReplacedByBetterTripEventArgs)NavigationEventArgs, json);
                }
                else if (NavigationEventArgs is TripNotFeasibleAnymoreEventArgs)
                {
                    ToJSON((TripNotFeasibleAnymoreEventArgs)NavigationEventArgs, json);
                }
                else if (NavigationEventArgs is UpdateOnCurrentTripEventArgs)
                {
                    ToJSON((UpdateOnCurrentTripEventArgs)NavigationEventArgs, json);
                }
                else if (NavigationEventArgs is EmptyUpdateEventArgs)
                {
                    // NOTE: EmptyUpdateEventArgs does not contain any information.
                }
                else
                {
                    // An unlisted args type keeps only the common keys. FromJSON can still rebuild
                    // it if the type has a constructor taking one source argument.
                    EvletroLogger.e("Unknown event type found!");
                }
            }

            return json;
        }


        /// <summary>
        /// ToJSON stores a JSON boolean, and casting that token to string gives True or False,
        /// which Boolean.Parse accepts. A missing key yields null, and Parse then throws.
        /// </summary>
        public static void FromJSON(JObject json, LocationStatusEventArgs args)
        {
            args.LocationAvailable = Boolean.Parse((string)json["isLocationAvailable"]);
        }

        public static void ToJSON(LocationStatusEventArgs args, JObject json)
        {
            json.Add("isLocationAvailable", new JValue(args.LocationAvailable));
        }

        public static void FromJSON(JObject json, RealtimeStatusEventArgs args)
        {
            args.RealtimeAvailable = Boolean.Parse((string)json["isRealtimeAvailable"]);
        }

        public static void ToJSON(RealtimeStatusEventArgs args, JObject json)
        {
            json.Add("isRealtimeAvailable", new JValue(args.RealtimeAvailable));
        }

        /// <summary>
        /// Each nested trip and partial trip is built fresh and filled by its reader before being
        /// attached. All four keys must be present, since a null object reaching a reader fails on
        /// its first key access.
        /// </summary>
        public static void FromJSON(JObject json, TripNotFeasibleAnymoreEventArgs args)
        {
            Trip currentTrip = new Trip();
            FromJSON((JObject)json["currentTrip"], currentTrip);
            args.CurrentTrip = currentTrip;

            PartialTrip currentPT = new PartialTrip();
            FromJSON((JObject)json["currentPT"], currentPT);
            args.CurrentStatePartialTrip = currentPT;

            PartialTrip impossiblePT = new PartialTrip();
            FromJSON((JObject)json["impossiblePT"], impossiblePT);
            args.ImpossiblePartialTrip = impossiblePT;

            PartialTrip blamedPT = new PartialTrip();
            FromJSON((JObject)json["blamedPT"], blamedPT);
            args.PartialTripToBlame = blamedPT;

            // interchangeDur goes through a long cast, so the key must exist.
            args.InterchangeDuration = (long)json["interchangeDur"];
        }

        /// <summary>
        /// Writes the current trip, the three partial trips and the interchange duration, each
        /// under its own key, in the shape the reader above expects.
        /// </summary>
        public static void ToJSON(TripNotFeasibleAnymoreEventArgs args, JObject json)
        {
            JObject currentTrip = new JObject();
            ToJSON(args.CurrentTrip, currentTrip);
            json.Add("currentTrip", currentTrip);

            JObject currentPT = new JObject();
            ToJSON(args.CurrentStatePartialTrip, currentPT);
            json.Add("currentPT", currentPT);

            JObject impossiblePT = new JObject();
            ToJSON(args.ImpossiblePartialTrip, impossiblePT);
            json.Add("impossiblePT", impossiblePT);

            JObject blamedPT = new JObject();
            ToJSON(args.PartialTripToBlame, blamedPT);
            json.Add("blamedPT", blamedPT);

            json.Add("interchangeDur", args.InterchangeDuration);
        }

        /// <summary>
        /// Reads the same keys as the trip-replacement reader. Both trips are rebuilt from their
        /// partialTrips arrays, while the index and calculation mode are plain values.
        /// </summary>
        public static void FromJSON(JObject json, TripNeedsChangesEventArgs args)
        {
            Trip currentTrip = new Trip();
            FromJSON((JObject)json["currentTrip"], currentTrip);
            args.CurrentTrip = currentTrip;

            Trip newTrip = new Trip();
            FromJSON((JObject)json["newTrip"], newTrip);
            args.NewTrip = newTrip;

            // A missing changedPTIndex makes the int cast throw, whereas a missing calcMode just
            // becomes null.
            args.IndexOfFirstPartialTripThatChanged = (int)json["changedPTIndex"];
            args.TripAlternativeCalculationMode = (string)json["calcMode"];
        }

        public static void ToJSON(TripNeedsChangesEventArgs args, JObject json)
        {
            JObject currentTrip = new JObject();
            ToJSON(args.CurrentTrip, currentTrip);
            json.Add("currentTrip", currentTrip);

            JObject newTrip = new JObject();
            ToJSON(args.NewTrip, newTrip);
            json.Add("newTrip", newTrip);

            json.Add("changedPTIndex", args.IndexOfFirstPartialTripThatChanged);
            json.Add("calcMode", args.TripAlternativeCalculationMode);
        }

        public static void FromJSON(JObject json, TripReplacedByBetterTripEventArgs args)
        {
            Trip currentTrip = new Trip();
            FromJSON((JObject)json["currentTrip"], currentTrip);
            args.CurrentTrip = currentTrip;

            Trip newTrip = new Trip();
            FromJSON((JObject)json["newTrip"], newTrip);
            args.NewTrip = newTrip;

            args.IndexOfFirstPartialTripThatChanged = (int)json["changedPTIndex"];
            args.TripAlternativeCalculationMode = (string)json["calcMode"];
        }

        public static void ToJSON(TripReplacedByBetterTripEventArgs args, JObject json)
        {
            JObject currentTrip = new JObject();
            ToJSON(args.CurrentTrip, currentTrip);
            json.Add("currentTrip", currentTrip);

            JObject newTrip = new JObject();
            ToJSON(args.NewTrip, newTrip);
            json.Add("newTrip", newTrip);

            json.Add("changedPTIndex", args.IndexOfFirstPartialTripThatChanged);
            json.Add("calcMode", args.TripAlternativeCalculationMode);
        }


        /// <summary>
        /// The result of Enum.TryParse is ignored. Unknown or missing type text leaves type at the
        /// enum's default value instead of failing.
        /// </summary>
        public static void FromJSON(JObject json, UpdateOnCurrentTripEventArgs args)
        {
            UpdateOnCurrentTripEventArgs.TripEventSuggestionType type;
            Enum.TryParse<UpdateOnCurrentTripEventArgs.TripEventSuggestionType>((string)json["type"], out type);

            args.Type = type;

            // The trip event, including its whole child tree, is filled before it is assigned.
            // childIndex must be present for the int cast.
            TripEvent currentEvent = new TripEvent(null);
            FromJSON((JObject)json["tripEvent"], currentEvent);

            args.ChildEventIndex = (int)json["childIndex"];
            args.TripEvent = currentEvent;
        }

        public static void ToJSON(UpdateOnCurrentTripEventArgs args, JObject json)
        {
            // The enum is stored by member name and read back by name, so renaming a member makes
            // older recordings fall back to the default value.
            json.Add("type", args.Type.ToString());

            JObject currentEvent = new JObject();
            ToJSON(args.TripEvent, currentEvent);
            json.Add("tripEvent", currentEvent);

            json.Add("childIndex", args.ChildEventIndex);
        }


        /// <summary>
        /// Partial trips are appended through AddPartialTrip in array order. The partialTrips key
        /// must exist, since a missing one leaves the cast null and the loop fails.
        /// </summary>
        public static void FromJSON(JObject json, Trip trip)
        {
            JArray partialTrips = (JArray)json["partialTrips"];
            foreach (JObject jpt in partialTrips.Children())
            {
                PartialTrip pt = new PartialTrip();
                FromJSON(jpt, pt);
                trip.AddPartialTrip(pt);
            }
        }

        /// <summary>
        /// Only the partial trips are written; every other Trip property is absent and stays at its
        /// default after reading.
        /// </summary>
        public static void ToJSON(Trip trip, JObject json)
        {
            JArray partialTrips = new JArray();
            foreach (PartialTrip pt in trip.PartialTrips)
            {
                JObject jpt = new JObject();
                ToJSON(pt, jpt);
                partialTrips.Add(jpt);
            }
            json.Add("partialTrips", partialTrips);
        }

        /// <summary>
        /// Rebuilds a trip event tree recursively. Each entry in children becomes its own
        /// TripEvent, is added to ChildEvents, points back to this event as parent and is chained
        /// to its previous sibling.
        /// </summary>
        public static void FromJSON(JObject json, TripEvent tripEvent)
        {
            TripEvent.Action action;
            // As with the suggestion type, an unknown action name silently yields the enum
            // default.
            Enum.TryParse<TripEvent.Action>((string)json["action"], out action);
            tripEvent.CurrentAction = action;

            tripEvent.ActionDescription = (string)json["actionDesc"];
            tripEvent.AdditionalText = (string)json["addText"];


            // attr is optional because ToJSON writes it only when Attributes is non-null. Each
            // value comes back as its token's text.
            if(json.GetValue("attr") != null)
            {
                foreach (JProperty p in ((JObject)json["attr"]).Properties())
                {
                    tripEvent.Attributes.Add(p.Name, p.Value.ToString());
                }
            }


            // children is required here. ToJSON always writes it, possibly as an empty array.
            JArray childEvents = (JArray)json["children"];
            TripEvent predecessor = null;
            foreach (JObject jChild in childEvents)
            {
                TripEvent child = new TripEvent(null);
                FromJSON(jChild, child);
                tripEvent.ChildEvents.Add(child);
                child.ParentEvent = tripEvent;

                // Sibling links follow array order. With children A, B and C: A has no
                // Predecessor, A.Successor is B, B.Predecessor is A, B.Successor is C, and C has
                // no Successor.
                if (predecessor != null)
                {
                    predecessor.Successor = child;
                    child.Predecessor = predecessor;
                }
                predecessor = child;
            }
            

            tripEvent.Distance = (int)json["dist"];
            tripEvent.Duration = (long)json["dur"];

            // Line and Location are filled in place on the objects the TripEvent already holds
            // rather than replaced, so both must be non-null after construction.
            FromJSON((JObject)json["line"], tripEvent.Line);
            FromJSON((JObject)json["loc"], tripEvent.Location);


            if (json["notes"] != null)
            {
                // Logs the whole trip event JSON at verbose level before the notes are read.
                EvletroLogger.v(json.ToString());
                JArray notes = (JArray)json["notes"];
                foreach (JObject jn in notes)
                {
                    Note note = new Note();
                    FromJSON(jn, note);
                    tripEvent.Notes.Add(note);
                }
            }


            // These value-typed casts need every key present; a missing key makes the conversion
            // throw. towards may be absent and then becomes null.
            tripEvent.PartialTripIndex = (int)json["ptIndex"];
            tripEvent.PlannedTime = (long)json["plannedTime"];
            tripEvent.Time = (long)json["time"];
            tripEvent.IsRealtimeMonitored = (bool)json["hasRealtime"];
            tripEvent.TowardsText = (string)json["towards"];
        }

        /// <summary>
        /// Mirror of the reader above. Recursing through ToJSON(child) writes the subtree
        /// depth-first, so the JSON nests exactly as deep as the event tree.
        /// </summary>
        public static void ToJSON(TripEvent tripEvent, JObject json)
        {
            json.Add("action", tripEvent.CurrentAction.ToString());
            json.Add("actionDesc", tripEvent.ActionDescription);
            json.Add("addText", tripEvent.AdditionalText);


            if (tripEvent.Attributes != null)
            {
                JObject attr = new JObject();
                foreach (string key in tripEvent.Attributes.Keys)
                {
                    attr.Add(key, tripEvent.Attributes[key]);
                }
                json.Add("attr", attr);
            }
            

            // Always written, even when there are no children, because the reader enumerates it
            // unconditionally.
            JArray children = new JArray();
            foreach (TripEvent child in tripEvent.ChildEvents)
            {
                JObject jsonChild = new JObject();
                ToJSON(child, jsonChild);
                children.Add(jsonChild);
            }
            json.Add("children", children);
            

            json.Add("dist", tripEvent.Distance);
            json.Add("dur", tripEvent.Duration);


            // Line and Location are written unconditionally, so both must be non-null when
            // serializing.
            JObject line = new JObject();
            ToJSON(tripEvent.Line, line);
            json.Add("line", line);

            JObject loc = new JObject();
            ToJSON(tripEvent.Location, loc);
            json.Add("loc", loc);


            // notes appears only for a non-null list, and the reader treats a missing key as no
            // notes.
            if (tripEvent.Notes != null)
            {
                JArray notes = new JArray();
                foreach (Note note in tripEvent.Notes)
                {
                    JObject jnote = new JObject();
                    ToJSON(note, jnote);
                    notes.Add(jnote);
                }
                json.Add("notes", notes);
            }
            


            json.Add("ptIndex", tripEvent.PartialTripIndex);
            json.Add("plannedTime", tripEvent.PlannedTime);
            json.Add("time", tripEvent.Time);
            json.Add("hasRealtime", tripEvent.IsRealtimeMonitored);
            json.Add("towards", tripEvent.TowardsText);
        }

        /// <summary>
        /// code and type must be present for the int casts, while a missing string key simply
        /// becomes null.
        /// </summary>
        public static void FromJSON(JObject json, Line line)
        {
            line.Branch = (string)json["branch"];
            line.Description = (string)json["desc"];
            line.DestinationText = (string)json["dest"];
            line.Direction = (string)json["dir"];
            line.Extension = (string)json["ext"];
            line.Number = (string)json["num"];
            line.Project = (string)json["proj"];
            line.Id = (string)json["id"];
            line.MotCode = (int)json["code"];
            line.MotType = (int)json["type"];
            line.Name = (string)json["name"];
            line.Valid = (string)json["valid"];
        }

        /// <summary>
        /// Key names here must stay in step with FromJSON(Line), which reads them back by the same
        /// strings.
        /// </summary>
        public static void ToJSON(Line line, JObject json)
        {
            json.Add("branch", line.Branch);
            json.Add("desc", line.Description);
            json.Add("dest", line.DestinationText);
            json.Add("dir", line.Direction);
            json.Add("ext", line.Extension);
            json.Add("num", line.Number);
            json.Add("proj", line.Project);
            json.Add("id", line.Id);
            json.Add("code", line.MotCode);
            json.Add("type", line.MotType);
            json.Add("name", line.Name);
            json.Add("net", line.Net);
            json.Add("valid", line.Valid);
        }


        /// <summary>
        /// Position fields sit flat in the event object, so this reader is handed the whole entry.
        /// Here time is the position timestamp, not an event time.
        /// </summary>
        public static void FromJSON(JObject json, EvletroPosition pos)
        {
            pos.AccuracyInMeters = (double)json["accuracy"];
            pos.Latitude = (double)json["lat"];
            pos.Longitude = (double)json["lon"];
            pos.Level = (int)json["level"];

            EvletroPostionSource source;
            // An unrecognized source name leaves the default enum value.
            Enum.TryParse<EvletroPostionSource>((string)json["source"], out source);
            pos.PositionSource = source;

            // sourceData is required. Each property becomes one PositionSourceData entry holding
            // the value's text.
            JObject sourceData = (JObject)json["sourceData"];
            foreach (JToken token in sourceData.Children())
            {
                JProperty prop = (JProperty)token;
                pos.PositionSourceData.Add(prop.Name, prop.Value.ToString());
            }

            pos.TimeStamp = (long)json["time"];
        }

        /// <summary>
        /// Writes the eventClass marker itself; FromJSON(JObject) checks for it before anything
        /// else to take the position path.
        /// </summary>
        public static void ToJSON(EvletroPosition pos, JObject json)
        {
            json.Add("eventClass", "EvletroPosition");
            json.Add("accuracy", pos.AccuracyInMeters);
            json.Add("lat", pos.Latitude);
            json.Add("lon", pos.Longitude);
            json.Add("level", pos.Level);
            json.Add("source", pos.PositionSource.ToString());

            JObject jsonSourceData = new JObject();
            foreach (string key in pos.PositionSourceData.Keys)
            {
                // Values are cast to string, so source data is always stored as JSON strings.
                jsonSourceData.Add(key, (string)pos.PositionSourceData[key]);
            }
            json.Add("sourceData", jsonSourceData);

            json.Add("time", pos.TimeStamp);
        }


        /// <summary>
        /// The value-typed fields (contentType through a byte cast, and the three times) need their
        /// keys. String fields may be absent.
        /// </summary>
        public static void FromJSON(JObject json, Note note)
        {
            note.Appearance = (string)json["appearance"];
            note.ContentType = (byte)json["contentType"];
            note.CreationTime = (long)json["createdAt"];
            note.ValidFrom = (long)json["validFrom"];
            note.ValidUntil = (long)json["validUntil"];
            note.Id = (string)json["id"];
            note.SequenceID = (string)json["seqId"];
            note.Header = (string)json["header"];
            note.Text = (string)json["text"];
            note.Priority = (string)json["prio"];
            note.Provider = (string)json["prov"];
            note.Subject = (string)json["subj"];
            note.Subtype = (string)json["subType"];
            note.Type = (string)json["type"];
        }

        public static void ToJSON(Note note, JObject json)
        {
            json.Add("appearance", note.Appearance);
            json.Add("contentType", note.ContentType);
            json.Add("createdAt", note.CreationTime);
            json.Add("validFrom", note.ValidFrom);
            json.Add("validUntil", note.ValidUntil);
            json.Add("id", note.Id);
            json.Add("seqId", note.SequenceID);
            json.Add("header", note.Header);
            json.Add("text", note.Text);
            json.Add("prio", note.Priority);
            json.Add("prov", note.Provider);
            json.Add("subj", note.Subject);
            json.Add("subType", note.Subtype);
            json.Add("type", note.Type);
        }
        
        /// <summary>
        /// Origin, destination and line are built fresh and must be present. attr, notes, passed
        /// and turnInstructions are optional and only append entries when they exist.
        /// </summary>
        public static void FromJSON(JObject json, PartialTrip pt)
        {
            Odv origin = new Odv();
            FromJSON((JObject)json["origin"], origin);
            pt.Origin = origin;
            Odv destination = new Odv();
            FromJSON((JObject)json["dest"], destination);
            pt.Destination = destination;

            Line line = new Line();
            FromJSON((JObject)json["line"], line);
            pt.Line = line;

            if (json["attr"] != null)
            {
                foreach (JProperty p in ((JObject)json["attr"]).Properties())
                {
                    // Generic attribute values come back as each token's text.
                    pt.GenericAttributes.Add(p.Name, p.Value.ToString());
                }
            }
            
            pt.IsRealtimeMonitored = (bool)json["hasRealtime"];


            if (json["notes"] != null)
            {
                EvletroLogger.v(json.ToString());
                JArray notes = (JArray)json["notes"];
                foreach (JObject jn in notes)
                {
                    Note note = new Note();
                    FromJSON(jn, note);
                    pt.Notes.Add(note);
                }
            }
            

            if (json["passed"] != null)
            {
                // Passed stops use the same Odv reader as origin and destination and keep their
                // array order.
                JArray passed = (JArray)json["passed"];
                foreach (JObject jp in passed)
                {
                    Odv stop = new Odv();
                    FromJSON(jp, stop);
                    pt.PassedStops.Add(stop);
                }
            }

            // The route is stored as a single string made by Route.CreateRouteString and parsed
            // back into a fresh Route. When the key is missing the string is null, and pt.Route is
            // replaced either way.
            string route = (string)json["route"];
            pt.Route = new Route();
            Route.ParseRoute(pt.Route, route, 0);

            pt.TripCode = (string)json["tripCode"];
            

            if (json["turnInstructions"] != null)
            {
                JArray turnInstructions = (JArray)json["turnInstructions"];
                foreach (JObject jTi in turnInstructions)
                {
                    TurnInstruction ti = new TurnInstruction();
                    FromJSON(jTi, ti);
                    pt.TurnInstructions.Add(ti);
                }
            }
        }

        /// <summary>
        /// Origin, destination and line are written unconditionally. The optional collections are
        /// written only when non-null, matching the presence checks in the reader.
        /// </summary>
        public static void ToJSON(PartialTrip pt, JObject json)
        {
            JObject origin = new JObject();
            ToJSON(pt.Origin, origin);
            json.Add("origin", origin);
            JObject dest = new JObject();
            ToJSON(pt.Destination, dest);
            json.Add("dest", dest);
            JObject line = new JObject();
            ToJSON(pt.Line, line);
            json.Add("line", line);


            if (pt.GenericAttributes != null)
            {
                JObject attr = new JObject();
                // The empty attr object is attached before it is filled. json keeps a reference to
                // it, so keys added in the loop still appear in the output.
                json.Add("attr", attr);
                foreach (string key in pt.GenericAttributes.Keys)
                {
                    attr.Add(key, pt.GenericAttributes[key]);
                }
            }
            
            // hasRealtime is always written because the reader's bool cast requires it.
            json.Add("hasRealtime", pt.IsRealtimeMonitored);

            if (pt.Notes != null)
            {
                JArray notes = new JArray();
                foreach (Note note in pt.Notes)
                {
                    JObject jNote = new JObject();
                    ToJSON(note, jNote);
                    notes.Add(jNote);
                }
                json.Add("notes", notes);
            }
            

            if (pt.PassedStops != null)
            {
                JArray passedStops = new JArray();
                foreach (Odv stop in pt.PassedStops)
                {
                    JObject jStop = new JObject();
                    ToJSON(stop, jStop);
                    passedStops.Add(jStop);
                }
                json.Add("passed", passedStops);
            }

            if (pt.Route != null)
            {
                string routeStr = Route.CreateRouteString(pt.Route);
                json.Add("route", routeStr);
            }

            json.Add("tripCode", pt.TripCode);

            if (pt.TurnInstructions != null)
            {
                JArray turnInstructions = new JArray();
                foreach (TurnInstruction ti in pt.TurnInstructions)
                {
                    JObject jTi = new JObject();
                    ToJSON(ti, jTi);
                    turnInstructions.Add(jTi);
                }
                json.Add("turnInstructions", turnInstructions);
            }
        }

        /// <summary>
        /// Distance, X and Y travel as floats, and level and the two elevation values as ints; all
        /// of them must be present.
        /// </summary>
        protected static void FromJSON(JObject json, TurnInstruction ti)
        {
            ti.Action = (string)json["action"];
            ti.Distance = (float)json["dist"];
            ti.ElevDown = (int)json["elevDown"];
            ti.ElevUp = (int)json["elevUp"];
            ti.ImageURL = (string)json["imgUrl"];
            ti.Level = (int) json["level"];
            ti.LocationName = (string)json["name"];
            ti.ManAction = (string)json["manAction"];
            ti.X = (float)json["x"];
            ti.Y = (float)json["y"];

            if (json["attr"] != null)
            {
                foreach (JProperty p in ((JObject)json["attr"]).Properties())
                {
                    // Attributes are added through AddAttribute, while ToJSON reads them back from
                    // the Attributes dictionary.
                    ti.AddAttribute(p.Name, p.Value.ToString());
                }
            }

            if (json["signs"] != null)
            {
                JArray signs = (JArray)json["signs"];
                foreach (JObject jSign in signs)
                {
                    Sign sign = new Sign();
                    FromJSON(jSign, sign);
                    ti.Signs.Add(sign);
                }
            }
        }

        protected static void ToJSON(TurnInstruction ti, JObject json)
        {
            json.Add("action", ti.Action);
            json.Add("dist", ti.Distance);
            json.Add("elevDown", ti.ElevDown);
            json.Add("elevUp", ti.ElevUp);
            json.Add("imgUrl", ti.ImageURL);
            json.Add("level", ti.Level);
            json.Add("name", ti.LocationName);
            json.Add("manAction", ti.ManAction);
            json.Add("x", ti.X);
            json.Add("y", ti.Y);

            if (ti.Attributes != null)
            {
                JObject attr = new JObject();
                json.Add("attr", attr);
                foreach (string key in ti.Attributes.Keys)
                {
                    attr.Add(key, ti.Attributes[key]);
                }
            }

            if (ti.Signs != null)
            {
                JArray signs = new JArray();
                foreach (Sign sign in ti.Signs)
                {
                    JObject jSign = new JObject();
                    ToJSON(sign, jSign);
                    signs.Add(jSign);
                }
                json.Add("signs", signs);
            }
        }

        protected static void FromJSON(JObject json, Sign sign)
        {
            // JSON Parsing currently not required
        }

        protected static void ToJSON(Sign sign, JObject json)
        {
            // JSON Parsing currently not required
        }


        /// <summary>
        /// Restores one entry. It reads timeSinceStart, then uses eventClass to choose between a
        /// position and a navigation event. For an event, it maps sourceType to an observer,
        /// creates the args by reflection with that observer as the sole constructor argument, sets
        /// Time and then fills type-specific fields.
        /// </summary>
        public void FromJSON(JObject json)
        {
            TimeSinceStart = (long)json["timeSinceStart"];

            // eventClass must exist; if it is missing the indexer returns null and the ToString
            // call throws.
            string eventClass = json["eventClass"].ToString();

            // Parse position
            if (eventClass.Equals("EvletroPosition"))
            {
                NewPosition = new EvletroPosition();
                FromJSON(json, NewPosition);
                return;
            }

            // Select corresponding observer
            string sourceType = json["sourceType"].ToString();
            // These names must equal the text SourceType.ToString() produced when the entry was
            // written. Any other value leaves source null, and the args are created with a null
            // source.
            object source = null;
            if (sourceType.Equals("LocationObserver"))
            {
                source = Recording.LocationObserver;
            }
            else if (sourceType.Equals("RealtimeObserver"))
            {
                source = Recording.RealtimeObserver;
            }
            else if (sourceType.Equals("TimeObserver"))
            {
                source = Recording.TimeObserver;
            }
            else if (sourceType.Equals("UserInputObserver"))
            {
                source = Recording.UserInputObserver;
            }

            // Type.GetType with a name that has no assembly searches only the calling assembly and
            // the core library, so an args type defined elsewhere resolves to null and is
            // rejected. Abstract types and types not derived from NavigationEventArgs are refused
            // before any instance is created.
            Type eventType = Type.GetType(eventClass);
            if (eventType == null || eventType.IsAbstract || !typeof(NavigationEventArgs).IsAssignableFrom(eventType))
            {
                throw new ArgumentException("Unknown navigation event class: " + eventClass);
            }

            // The args type needs a public constructor taking a single argument that accepts the
            // source object; otherwise Activator throws.
            NavigationEventArgs = (NavigationEventArgs) System.Activator.CreateInstance(
                eventType,
                new Object[] { source }
            );
            // time is read by parsing the token's text, so a missing key throws here.
            NavigationEventArgs.Time = long.Parse(json["time"].ToString());


            // EmptyUpdateEventArgs carries nothing beyond Time, as on the writing side. Because is
            // also matches subclasses, the first matching branch below decides which reader a
            // derived args type gets.
            if (NavigationEventArgs is EmptyUpdateEventArgs)
            {
                // Do nothing
            }
            else if (NavigationEventArgs is LocationStatusEventArgs)
            {
                FromJSON(json, (LocationStatusEventArgs)NavigationEventArgs);
            }
            else if(NavigationEventArgs is RealtimeStatusEventArgs)
            {
                FromJSON(json, (RealtimeStatusEventArgs)NavigationEventArgs);
            }
            else if(NavigationEventArgs is UpdateOnCurrentTripEventArgs)
            {
                FromJSON(json, (UpdateOnCurrentTripEventArgs)NavigationEventArgs);
            } 
            else if(NavigationEventArgs is TripNotFeasibleAnymoreEventArgs)
            {
                FromJSON(json, (TripNotFeasibleAnymoreEventArgs)NavigationEventArgs);
            }
            else if (NavigationEventArgs is TripReplacedByBetterTripEventArgs)
            {
                FromJSON(json, (TripReplacedByBetterTripEventArgs)NavigationEventArgs);
            }
            else if (NavigationEventArgs is TripNeedsChangesEventArgs)
            {
                FromJSON(json, (TripNeedsChangesEventArgs)NavigationEventArgs);
            }

            // Logs the rebuilt args at verbose level using their own ToString.
            EvletroLogger.v("Navigation event args parsed: " + NavigationEventArgs);
        }

        /// <summary>
        /// Scalar fields are always written. The AdditionalStopInfo keys, the two MOT arrays, zones
        /// and attr are written only when their source is non-null, which the reader's presence
        /// checks rely on.
        /// </summary>
        public static void ToJSON(Odv odv, JObject json)
        {
            json.Add("accuracy", new JValue(odv.Accuracy));
            json.Add("addName", new JValue(odv.AdditionalName));
            json.Add("area", new JValue(odv.Area));
            json.Add("x", new JValue(odv.CoordX));
            json.Add("y", new JValue(odv.CoordY));
            json.Add("elev", new JValue(odv.Elevation));
            json.Add("desc", new JValue(odv.Description));
            json.Add("divaPlat", new JValue(odv.DIVAPlatform));
            json.Add("fkey", new JValue(odv.ForeignKey));
            json.Add("id", new JValue(odv.Id));
            json.Add("hasRealtime", new JValue(odv.IsRealtimeMonitored));
            json.Add("level", new JValue(odv.Level));
            json.Add("mot", new JValue(odv.MajorMot));
            json.Add("map", new JValue(odv.MapName));
            json.Add("name", new JValue(odv.Name));
            json.Add("omc", new JValue(odv.Omc));
            json.Add("place", new JValue(odv.PlaceName));
            json.Add("placeID", new JValue(odv.PlaceID));
            json.Add("plannedTime", new JValue(odv.PlannedTime));
            json.Add("plate", new JValue(odv.PlateCode));
            json.Add("platform", new JValue(odv.PlatformString));
            json.Add("realTime", new JValue(odv.RealTime));
            json.Add("stateless", new JValue(odv.StatelessID));
            json.Add("type", new JValue(odv.Type));

            if (odv.AdditionalStopInfo != null)
            {
                json.Add("arrPlannedTime", new JValue(odv.AdditionalStopInfo.ArrivalPlannedTime));
                json.Add("arrRealTime", new JValue(odv.AdditionalStopInfo.ArrivalRealTime));
                json.Add("depPlannedTime", new JValue(odv.AdditionalStopInfo.DeparturePlannedTime));
                json.Add("depRealTime", new JValue(odv.AdditionalStopInfo.DepartureRealTime));
                json.Add("globalID", new JValue(odv.AdditionalStopInfo.GlobalId));
                json.Add("pointGlobalID", new JValue(odv.AdditionalStopInfo.PointGlobalId));
            }

            if (odv.AvailableMots != null)
            {
                // JArray adds each element of the collection as its own item, so the reader can
                // enumerate the array as ints.
                json.Add("mots", new JArray(odv.AvailableMots));
            }

            if (odv.AvailableMotsOfAssignedStops != null)
            {
                json.Add("motsAssigned", new JArray(odv.AvailableMotsOfAssignedStops));
            }

            if (odv.TariffZones != null)
            {
                json.Add("zones", new JArray(odv.TariffZones));
            }

            if (odv.Attributes != null)
            {
                JObject attr = new JObject();
                json.Add("attr", attr);
                foreach (string key in odv.Attributes.Keys)
                {
                    attr.Add(key, odv.Attributes[key]);
                }
            }
        }

        /// <summary>
        /// AdditionalStopInfo is rebuilt only when its keys are present. If ToJSON left it out
        /// because it was null, it is not rebuilt.
        /// </summary>
        public static void FromJSON(JObject json, Odv odv)
        {
            // Every value-typed field needs its key; a missing accuracy, x, y, elev, hasRealtime,
            // level, mot, omc, placeID, plannedTime or realTime makes its cast throw. String
            // fields may be absent.
            odv.Type                  = (string)json["type"];
            odv.Accuracy              = (double)json["accuracy"];
            odv.AdditionalName        = (string)json["addName"];
            odv.Area                  = (string)json["area"];
            odv.CoordX                = (double)json["x"];
            odv.CoordY                = (double)json["y"];
            odv.Elevation             = (double)json["elev"];
            odv.Description           = (string)json["desc"];
            odv.DIVAPlatform          = (string)json["divaPlat"];
            odv.ForeignKey            = (string)json["fkey"];
            odv.Id                    = (string)json["id"];
            odv.IsRealtimeMonitored   = (bool)json["hasRealtime"];
            odv.Level                 = (int)json["level"];
            odv.MajorMot              = (int)json["mot"];
            odv.MapName               = (string)json["map"];
            odv.Name                  = (string)json["name"];
            odv.Omc                   = (int)json["omc"];
            odv.PlaceName             = (string)json["place"];
            odv.PlaceID               = (int)json["placeID"];
            odv.PlannedTime           = (long)json["plannedTime"];
            odv.PlateCode             = (string)json["plate"];
            odv.PlatformString        = (string)json["platform"];
            odv.RealTime              = (long)json["realTime"];
            odv.StatelessID           = (string)json["stateless"];

            // arrPlannedTime alone gates the whole block, so once it is present the other four
            // time keys must exist as well.
            if (json["arrPlannedTime"] != null)
            {
            odv.AdditionalStopInfo = new Odv.AdditionalStopInformation();
            odv.AdditionalStopInfo.ArrivalPlannedTime   = (long)json["arrPlannedTime"];
            // Delays are derived as real time minus planned time. For example, arrPlannedTime 1000
            // and arrRealTime 1090 give an ArrivalDelay of 90, and equal values give 0.
            odv.AdditionalStopInfo.ArrivalDelay         = (long)json["arrRealTime"] -  odv.AdditionalStopInfo.ArrivalPlannedTime;
            odv.AdditionalStopInfo.DeparturePlannedTime = (long)json["depPlannedTime"];
            odv.AdditionalStopInfo.DepartureDelay       = (long)json["depRealTime"] - odv.AdditionalStopInfo.DeparturePlannedTime;
            odv.AdditionalStopInfo.GlobalId             = (string)json["globalID"];
            odv.AdditionalStopInfo.PointGlobalId        = (string)json["pointGlobalID"];
            }

            // Each MOT is appended through AddAvailableMot in array order. Assigned MOTs and zones
            // work the same way with their own add methods.
            if (json["mots"] != null)
            {
                foreach (int mot in (JArray)json["mots"])
                {
                    odv.AddAvailableMot(mot);
                }
            }

            if (json["motsAssigned"] != null)
            {
                foreach (int motAssigned in (JArray)json["motsAssigned"])
                {
                    odv.AddAvailableMotOfAssignedStop(motAssigned);
                }
            }

            if(json["zones"] != null)
            {
                foreach (string zone in (JArray)json["zones"])
                {
                    odv.AddTariffZone(zone);
                }
            }


            if(json["attr"] != null)
            {
                // Attribute values come back as each token's text, whatever JSON type they were
                // written as.
                foreach (JProperty p in ((JObject)json["attr"]).Properties())
                {
                    odv.Attributes.Add(p.Name, p.Value.ToString());
                }
            }

        }


        /// <summary>
        /// Gives the elapsed time, a colon and then the position or args text. For example, an
        /// elapsed time of 1500 yields "1500: " followed by that text, or just "1500: " when
        /// neither part is set.
        /// </summary>
        public override string ToString()
        {
            string str = "";

            str += TimeSinceStart.ToString() + ": ";

            if (NewPosition != null)
            {
                str += NewPosition.ToString();
            }
            else if (NavigationEventArgs != null)
            {
                str += NavigationEventArgs.ToString();
            }

            return str;
        }
    }
}
