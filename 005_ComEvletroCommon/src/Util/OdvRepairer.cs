using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Point;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;

namespace Com.Evletro.Common.Util
{
    /// <summary>
    /// This OdvRepairer is instantiated by the code which has detected that 
    /// an Odv exists which is not public available anymore. To find out whether
    /// this Odv can be repaired or not, it runs a StopFinderRequest for every 
    /// idefective/invalid Odv i.e. 
    /// - if the StopfinderRequest finds any Odv that perfectly matches this
    ///   invalid Odv it then replaces the invalid Odv by the newly found Odv in the 
    ///   TripHistory e.g.
    /// - If no such Odv can be found the OdvRepairer then removes any occurrence of 
    ///   this Odv from the TripHistory.
    /// The OdvRepairer then notifies each object that has subscribed to its event
    /// when it has finished repairing the TripHistory. 
    /// </summary>
    public class OdvRepairer : IHttpListener
    {

        private Odv _currentInvalidOdv;
        private List<Odv> _invalidOdvs;
        private List<KeyValuePair<Odv, Odv>> _repairedOdvs;
        private bool _isRepaired;

        public event EventHandler<List<KeyValuePair<Odv, Odv>>> OdvRepairingFinished;

        /// <summary>
        /// Wraps a single stop into a one-element list so both overloads share the same sequential
        /// request chain.
        /// </summary>
        public void TryToRepairOdv(Odv invalidOdv)
        {
            List<Odv> invalidOdvs = new List<Odv>();
            invalidOdvs.Add(invalidOdv);
            TryToRepairOdv(invalidOdvs);
        }

        /// <summary>
        /// Starts an asynchronous repair run. A null or empty list returns at once, and
        /// OdvRepairingFinished is then never raised.
        /// </summary>
        public void TryToRepairOdv(List<Odv> invalidOdvs)
        {
            if (invalidOdvs == null || invalidOdvs.Count == 0)
            {
                return;
            }
            // Copies the caller's list because entries are removed from the front as each request
            // finishes, and the caller's list must stay intact.
            _invalidOdvs = new List<Odv>(invalidOdvs);
            _repairedOdvs = new List<KeyValuePair<Odv, Odv>>();
            StartStopFinderRequest();
        }


        /// <summary>
        /// Starts a StopFinderRequest for the Odv that is at the top of the list _invalidOdvs
        /// </summary>
        
        private void StartStopFinderRequest()
        {
            // Resets the per-request flag so a match from the previous stop cannot mark this one
            // as repaired.
            _isRepaired = false;
            // Once every stop has been queried, the collected pairs are applied and the event is
            // raised.
            if (_invalidOdvs.Count == 0)
            {
                HandleRepairing();
                return;
            }

            _currentInvalidOdv = _invalidOdvs[0];
            // Searches by "name place" text. The result only counts if IsPerfectMatchForOdvRepair
            // agrees on name, place and type.
            StopFinderRequest request = new StopFinderRequest(_currentInvalidOdv.Name + " " + _currentInvalidOdv.PlaceName, this);
            request.Start();
        }



        /// <summary>
        /// Callback, is called when the StopFinderRequest has received an answer and has parsed 
        /// the received content. This method analyzes the answer of the StopFinderRequest
        /// and sees whether we found the odv again or not. The invalidOdv is repaired if both
        /// have the same name, place and type.
        /// </summary>
        
        public void OnContentUpdate(HttpRequest request, Object newParsedObject)
        {
            // May be called several times for one request. Any single perfect match sets the flag,
            // so one stop can receive more than one pair.
            Odv newOdv = (Odv)newParsedObject;
            if (IsPerfectMatchForOdvRepair(_currentInvalidOdv, newOdv))
            {
                _repairedOdvs.Add(new KeyValuePair<Odv, Odv>(_currentInvalidOdv, newOdv));
                _isRepaired = true;
            }
        }

        /// <summary>
        /// Success and abort both advance the queue. Without this, a failed request would stall the
        /// chain and the event would never fire.
        /// </summary>
        public void OnResponseReceived(HttpRequest request)
        {
            HandleRequestFinished();
        }

        public void OnAborted(HttpRequest request)
        {
            HandleRequestFinished();
        }

        

        /// <summary>
        /// This method is called when a StopFinderRequest for an Odv is finished.
        /// We now fill a KeyValuePair and add it to the _repairedOdvs list. 
        /// If the list is empty then all Odvs are repaired and we can go to 
        /// do actual repairing. Otherwise we start a new stopFinderRequest for 
        /// the next invalid Odv in the list invalidOdvs.
        /// </summary>

        private void HandleRequestFinished()
        {
            // A stop with no match is still recorded, with a null replacement, so listeners get
            // one outcome per queried stop.
            if (!_isRepaired)
            {
                _repairedOdvs.Add(new KeyValuePair<Odv, Odv>(_currentInvalidOdv, null));
            }
            if (_invalidOdvs.Count > 0)
            {
                // Removes the stop just handled before querying the next one.
                // StartStopFinderRequest finishes the run once the list is empty.
                _invalidOdvs.RemoveAt(0);
                StartStopFinderRequest();
            }
            else
            {
                HandleRepairing();
            }
        }




        /// <summary>
        /// This method handles the actual Repairing of the invalid Odvs both in the
        /// LastOdvEntries as well as in the TripHistory. We do this by looping through
        /// all the repaired entries. If we find one that could be replaced by an actual 
        /// odv we replace the old one by the new one and update the existing entry.
        /// In addition to this we notify the ProfileManager by calling the Update method again.
        /// Finally after the ProfileManager has been notified we call the OdvReparingFinished event
        /// so that all subscribed listeners are aware of the altered LastOdv entry.
        /// </summary>
        
        private void HandleRepairing()
        {
            // Trip history is repaired before stop history. Both finish before listeners are
            // notified, so handlers see the updated profile.
            RepairTripHistoryEntries(_repairedOdvs);
            RepairDepartureHistoryEntries(_repairedOdvs);
            OdvRepairingFinished?.Invoke(this, _repairedOdvs);
        }


        /// <summary>
        /// Replaces each favourite and recent stop that has a non-null repair. Pairs with a null
        /// value are skipped and left for the Clean methods.
        /// </summary>
        private void RepairDepartureHistoryEntries(List<KeyValuePair<Odv, Odv>> repairedOdvs)
        {
            if (repairedOdvs.Count > 0)
            {
                List<FavouriteOdv> favouriteOdvs = ProfileManager.Instance.GetFavouriteOdvs();
                bool isModified = false;
                for (int entryIndex = 0; entryIndex < favouriteOdvs.Count; entryIndex++)
                {
                    foreach (KeyValuePair<Odv, Odv> entry in repairedOdvs)
                    {
                        if (entry.Value != null && favouriteOdvs[entryIndex].EqualsForEFA(entry.Key))
                        {
                            // A new FavouriteOdv is built from the repaired stop, so the user's
                            // pin state and label are copied over by hand. Otherwise they would be
                            // lost.
                            bool wasPinned = favouriteOdvs[entryIndex].IsPinned;
                            string label = favouriteOdvs[entryIndex].Label;

                            favouriteOdvs[entryIndex] = new FavouriteOdv(entry.Value);
                            favouriteOdvs[entryIndex].IsPinned = wasPinned;
                            favouriteOdvs[entryIndex].Label = label;
                            isModified = true;
                        }
                    }
                }
                // The profile is written only when something changed, to avoid needless saves.
                if (isModified)
                {
                    ProfileManager.Instance.UpdateFavouriteOdvs(favouriteOdvs);
                }

                List<FavouriteOdv> lastOdvs = ProfileManager.Instance.GetLastOdvs();
                isModified = false;

                for(int entryIndex = 0; entryIndex < lastOdvs.Count; entryIndex++)
                {
                    foreach(KeyValuePair<Odv, Odv> entry in repairedOdvs)
                    {
                        if(entry.Value != null && lastOdvs[entryIndex].EqualsForEFA(entry.Key))
                        {
                            bool wasPinned = lastOdvs[entryIndex].IsPinned;
                            string label = lastOdvs[entryIndex].Label;

                            lastOdvs[entryIndex] = new FavouriteOdv(entry.Value);
                            lastOdvs[entryIndex].IsPinned = wasPinned;
                            lastOdvs[entryIndex].Label = label;
                            isModified = true;
                        }
                    }
                }
                if(isModified)
                {
                    ProfileManager.Instance.UpdateLastOdvs(lastOdvs);
                }
            }
        }

        private void RepairTripHistoryEntries(List<KeyValuePair<Odv, Odv>> repairedOdvs)
        {
            // Trip lists are rewritten unconditionally once any pair exists, even if every pair
            // has a null replacement.
            if (_repairedOdvs.Count > 0)
            {
                List<FavouriteConnection> favouriteConnections = ProfileManager.Instance.GetFavouriteTrips();
                List<FavouriteConnection> repaired = InsertRepairedOdvs(favouriteConnections, _repairedOdvs);
                ProfileManager.Instance.UpdateFavouriteTrips(repaired);

                List<FavouriteConnection> lastConnections = ProfileManager.Instance.GetLastTrips();
                List<FavouriteConnection> lastRepaired = InsertRepairedOdvs(lastConnections, _repairedOdvs);
                ProfileManager.Instance.UpdateLastTrips(lastRepaired);
            }
        }

        /// <summary>
        /// Edits the connections in place and returns the same list. Origin, destination and every
        /// via are each checked against every pair.
        /// </summary>
        private List<FavouriteConnection> InsertRepairedOdvs(List<FavouriteConnection> favouriteConnections, List<KeyValuePair<Odv, Odv>> repairedOdvs)
        {
            foreach (KeyValuePair<Odv, Odv> entry in repairedOdvs)
            {
                if (entry.Value != null)
                {
                    foreach (FavouriteConnection trip in favouriteConnections)
                    {
                        if (trip.Origin.EqualsForEFA(entry.Key))
                        {
                            trip.Origin = entry.Value;
                        }
                        if (trip.Destination.EqualsForEFA(entry.Key))
                        {
                            trip.Destination = entry.Value;
                        }
                        if (trip.Vias != null)
                        {
                            foreach (ViaPoint via in trip.Vias)
                            {
                                if (via.Point.EqualsForEFA(entry.Key))
                                {
                                    via.Point = entry.Value;
                                }
                            }
                        }
                    }
                }
            }
            return favouriteConnections;
        }


        /// <summary>
        /// In this method we remove all occurences of the provided invalidOdvs that are 
        /// currently listed in the LastOdv lists. Here we remove all occurrences in favourite odvs
        /// as well as in the last odvs lists.
        /// </summary>

        public void CleanDepartureHistoryEntries(List<Odv> invalidOdvs)
        {
            // Only null returns early. An empty list removes nothing.
            if(invalidOdvs == null)
            {
                return;
            }

            foreach(Odv invalidOdv in invalidOdvs)
            {
                ProfileManager.Instance.RemoveLastOdv(invalidOdv);
                ProfileManager.Instance.RemoveFavouriteOdv(new FavouriteOdv(invalidOdv));
            }
        }


        /**
         * In this method we remove all occurrences from the TripHistory that contain either
         * a via point that could not be repaired or that contain an origin or destination stop
         * that could not be repaired. This removal is done for both, Last TripHistory and
         * for the normal TripHistory
         */
        public void CleanEntireTripHistory(List<Odv> invalidOdvs)
        {
            if (invalidOdvs == null)
            {
                return;
            }
            
            foreach (FavouriteConnection trip in ProfileManager.Instance.GetFavouriteTrips())
            {
                List<Odv> odvsOfConnection = GetOdvsOfConnection(trip);
                foreach (Odv invalidOdv in invalidOdvs)
                {
                    if (odvsOfConnection.Contains(invalidOdv))
                    {
                        ProfileManager.Instance.RemoveFavouriteTrips(trip);
                    }
                }
            }

            foreach (FavouriteConnection trip in ProfileManager.Instance.GetLastTrips())
            {
                List<Odv> odvsOfConnection = GetOdvsOfConnection(trip);
                foreach (Odv invalidOdv in invalidOdvs)
                {
                    if (odvsOfConnection.Contains(invalidOdv))
                    {
                        ProfileManager.Instance.RemoveLastTrips(trip);
                    }
                }
            }
        }

        

        /// <summary>
        /// This method removes a single entry from the trip history.
        /// </summary>
        /// <param name="favouriteConnectionToDelete"></param>
        public void CleanSingleTripHistoryEntry(FavouriteConnection favouriteConnectionToDelete)
        {
            if (favouriteConnectionToDelete == null)
            {
                return;
            }

            foreach (FavouriteConnection trip in ProfileManager.Instance.GetFavouriteTrips())
            {
                if(trip.EqualsForEFA(favouriteConnectionToDelete))
                {
                    ProfileManager.Instance.RemoveFavouriteTrips(trip);
                }
            }

            foreach (FavouriteConnection trip in ProfileManager.Instance.GetLastTrips())
            {
                if (trip.EqualsForEFA(favouriteConnectionToDelete))
                {
                    ProfileManager.Instance.RemoveLastTrips(trip);
                }
            }
        }

        /// <summary>
        /// Order is origin, destination, then vias. Vias are added only when the list is present.
        /// </summary>
        private List<Odv> GetOdvsOfConnection(FavouriteConnection favouriteConnection)
        {
            List<Odv> odvs = new List<Odv>();
            odvs.Add(favouriteConnection.Origin);
            odvs.Add(favouriteConnection.Destination);
            if(favouriteConnection.Vias != null)
            {
                foreach(ViaPoint viaPoint in favouriteConnection.Vias)
                {
                    odvs.Add(viaPoint.Point);
                }
            }
            return odvs;
        }



        

        /// <summary>
        /// This method analyzes two odvs and see whether they are so similar that we can 
        /// actually use them to replace previously invalid odvs
        /// </summary>

        private bool IsPerfectMatchForOdvRepair(Odv odv1, Odv odv2)
        {
            if (odv2.Name.Equals(odv1.Name) && odv2.PlaceName.Equals(odv1.PlaceName) && odv2.Type.Equals(odv1.Type))
            {
                return true;
            }
            return false;
        }

        
    }
}
