/*
 * Moves a user's legacy history into ProfileManager, one category at a time: favourite and recent
 * stops, favourite and recent trips, recent lines, the personal-area home and work entries, and
 * favourite disruption lines. ConvertHistory runs only the conversions whose app-setting flag is
 * not yet present. Each conversion fetches its legacy list from the shared ILegacyHistory
 * dependency and writes the entries into the profile. It then deletes the legacy data if the list
 * was not null, and finally stores its flag as "true". Each conversion catches and logs its own
 * exceptions, so a failing category keeps its flag unset and does not stop the categories after
 * it.
 */
namespace Com.Evletro.Common.Util
{
    using System;
    using System.Collections.Generic;
    using Com.Evletro.Common.Efa.Basic;
    using Com.Evletro.Common.I18n;
    using Com.Evletro.Common.Profile;
    using Xamarin.Forms;

    /// <summary>
    /// Holds no instance state; the legacy source and the target store are both reached through
    /// shared singletons, so any instance gives the same result.
    /// </summary>
    public class HistoryConverter
    {
        /// <summary>
        /// Keys of the legacy personal-area pairs; ConvertPersonalAreaOdvs compares them against
        /// each pair's Key to pick the home slot (index 0) and work slot (index 1).
        /// </summary>
        public static string HOME_ADDRESS_KEY = "HomeAddress";
        public static string WORK_ADDRESS_KEY = "WorkAddress";
        public static string HOME_TILE_LABEL_KEY = "HomeTileLabel";
        public static string WORK_TILE_LABEL_KEY = "WorkTileLabel";

        /// <summary>
        /// App-setting names that mark a category as converted; ConvertHistory only tests whether a
        /// setting exists, so its stored value is never read.
        /// </summary>
        public const string FAVOURITE_ODV_CONVERTED_4X_TO_5X = "Favourite_odv_converted_4x_to_5x";
        public const string Last_ODV_CONVERTED_4X_TO_5X = "Last_odv_converted_4x_to_5x";
        public const string FAVOURITE_TRIPS_CONVERTED_4X_TO_5X = "Favourite_trips_converted_4x_to_5x";
        public const string LAST_TRIPS_CONVERTED_4X_TO_5X = "Last_trips_converted_4x_to_5x";
        public const string LAST_LINES_CONVERTED_4X_TO_5X = "Last_lines_converted_4x_to_5x";
        public const string PERSONALAREA_ODV_CONVERTED_4X_TO_5X = "PersonalArea_odv_converted_4x_to_5x";
        public const string PERSONALAREA_DISRUPTIONS_CONVERTED_4X_TO_5X = "PersonalArea_disruptions_converted_4x_to_5x";

        /// <summary>
        /// Each check is independent, so a category that threw last time is attempted again on the
        /// next call while finished categories are skipped; once all seven flags exist the call
        /// does nothing.
        /// </summary>
        public void ConvertHistory()
        {
            if (!ProfileManager.Instance.HasAppSetting(FAVOURITE_ODV_CONVERTED_4X_TO_5X))
            {
                ConvertFavouriteOdvs();
            }

            if (!ProfileManager.Instance.HasAppSetting(Last_ODV_CONVERTED_4X_TO_5X))
            {
                ConvertLastOdvs();
            }

            if (!ProfileManager.Instance.HasAppSetting(FAVOURITE_TRIPS_CONVERTED_4X_TO_5X))
            {
                ConvertFavouriteConnections();
            }

            if (!ProfileManager.Instance.HasAppSetting(LAST_TRIPS_CONVERTED_4X_TO_5X))
            {
                ConvertLastConnections();
            }

            if (!ProfileManager.Instance.HasAppSetting(LAST_LINES_CONVERTED_4X_TO_5X))
            {
                ConvertLastLines();
            }

            if (!ProfileManager.Instance.HasAppSetting(PERSONALAREA_ODV_CONVERTED_4X_TO_5X))
            {
                ConvertPersonalAreaOdvs();
            }

            if (!ProfileManager.Instance.HasAppSetting(PERSONALAREA_DISRUPTIONS_CONVERTED_4X_TO_5X))
            {
                ConvertFavouriteDisruptionLines();
            }
        }

        /// <summary>
        /// Conversion of 4.x favourite Odvs to write them to 5.x db
        /// </summary>
        private void ConvertFavouriteOdvs()
        {
            // Everything, including setting the flag, sits inside the try so that an exception
            // leaves the flag unset.
            try
            {
                // GlobalInstance asks DependencyService for the shared registered implementation;
                // the same call is made again below for the delete step rather than keeping the
                // reference.
                List<FavouriteOdv> listOfFavouriteOdvs = DependencyService.Get<ILegacyHistory>(DependencyFetchTarget.GlobalInstance).GetLegacyFavouriteOdvs();

                // An empty list skips the loop but still reaches the delete and the flag, so empty
                // legacy data counts as converted.
                if (listOfFavouriteOdvs != null && listOfFavouriteOdvs.Count > 0)
                {
                    for (int i = 0; i < listOfFavouriteOdvs.Count; ++i)
                    {
                        // The entry's own Label is passed separately, so the profile receives the
                        // legacy label alongside the stop.
                        ProfileManager.Instance.UpdateFavouriteOdv(listOfFavouriteOdvs[i], listOfFavouriteOdvs[i].Label);
                    }
                }

                // A null list skips the delete, yet the flag below is still set, so a null result
                // is also treated as finished.
                if (listOfFavouriteOdvs != null)
                {
                    DependencyService.Get<ILegacyHistory>(DependencyFetchTarget.GlobalInstance).DeleteLegacyFavouriteOdvs();
                }

                ProfileManager.Instance.AddAppSetting(FAVOURITE_ODV_CONVERTED_4X_TO_5X, "true");
            }
            catch (Exception e)
            {
                EvletroLogger.e("Error in ConvertFavouriteOdvs: ", e);
            }
        }

        /// <summary>
        /// Conversion of 4.x last Odvs to write them to 5.x db
        /// </summary>
        private void ConvertLastOdvs()
        {
            try
            {
                // Recent stops come back as FavouriteOdv objects like the favourites, but
                // UpdateLastOdv takes no label.
                List<FavouriteOdv> listOfLastOdvs = DependencyService.Get<ILegacyHistory>(DependencyFetchTarget.GlobalInstance).GetLegacyLastOdvs();

                if (listOfLastOdvs != null && listOfLastOdvs.Count > 0)
                {
                    for (int i = 0; i < listOfLastOdvs.Count; ++i)
                    {
                        ProfileManager.Instance.UpdateLastOdv(listOfLastOdvs[i]);
                    }
                }

                if (listOfLastOdvs != null)
                {
                    DependencyService.Get<ILegacyHistory>(DependencyFetchTarget.GlobalInstance).DeleteLegacyLastOdvs();
                }

                ProfileManager.Instance.AddAppSetting(Last_ODV_CONVERTED_4X_TO_5X, "true");
            }
            catch (Exception e)
            {
                EvletroLogger.e("Error in ConvertLastOdvs: ", e);
            }
        }

        /// <summary>
        /// Conversion of 4.x favourite connections to write them to 5.x db
        /// </summary>
        private void ConvertFavouriteConnections()
        {
            try
            {
                List<FavouriteConnection> listOfFavouriteConnections = DependencyService.Get<ILegacyHistory>(DependencyFetchTarget.GlobalInstance).GetLegacyFavouriteConnections();

                if (listOfFavouriteConnections != null && listOfFavouriteConnections.Count > 0)
                {
                    for (int i = 0; i < listOfFavouriteConnections.Count; ++i)
                    {
                        // A Vias list that is present but empty is handled like null and uses the
                        // overload without vias.
                        if (listOfFavouriteConnections[i].Vias != null && listOfFavouriteConnections[i].Vias.Count > 0)
                        {
                            ProfileManager.Instance.UpdateFavouriteTrip(listOfFavouriteConnections[i].Origin, listOfFavouriteConnections[i].Destination, listOfFavouriteConnections[i].Vias, listOfFavouriteConnections[i].Label);
                        }
                        else
                        {
                            ProfileManager.Instance.UpdateFavouriteTrip(listOfFavouriteConnections[i].Origin, listOfFavouriteConnections[i].Destination, listOfFavouriteConnections[i].Label);
                        }
                    }
                }

                if (listOfFavouriteConnections != null)
                {
                    DependencyService.Get<ILegacyHistory>(DependencyFetchTarget.GlobalInstance).DeleteLegacyFavouriteConnections();
                }

                ProfileManager.Instance.AddAppSetting(FAVOURITE_TRIPS_CONVERTED_4X_TO_5X, "true");
            }
            catch (Exception e)
            {
                EvletroLogger.e("Error in ConvertFavouriteConnections: ", e);
            }
        }

        /// <summary>
        /// Conversion of 4.x last connections to write them to 5.x db
        /// </summary>
        private void ConvertLastConnections()
        {
            try
            {
                // Recent trips share the FavouriteConnection type with favourites; the label is
                // not carried over here.
                List<FavouriteConnection> listOfLastConnections = DependencyService.Get<ILegacyHistory>(DependencyFetchTarget.GlobalInstance).GetLegacyLastConnections();

                if (listOfLastConnections != null && listOfLastConnections.Count > 0)
                {
                    for (int i = 0; i < listOfLastConnections.Count; ++i)
                    {
                        if (listOfLastConnections[i].Vias != null && listOfLastConnections[i].Vias.Count > 0)
                        {
                            // Unlike favourite trips, recent trips are written without a label in
                            // both branches.
                            ProfileManager.Instance.UpdateLastTrip(listOfLastConnections[i].Origin, listOfLastConnections[i].Destination, listOfLastConnections[i].Vias);
                        }
                        else
                        {
                            ProfileManager.Instance.UpdateLastTrip(listOfLastConnections[i].Origin, listOfLastConnections[i].Destination);
                        }
                    }
                }

                if (listOfLastConnections != null)
                {
                    DependencyService.Get<ILegacyHistory>(DependencyFetchTarget.GlobalInstance).DeleteLegacyLastConnections();
                }

                ProfileManager.Instance.AddAppSetting(LAST_TRIPS_CONVERTED_4X_TO_5X, "true");
            }
            catch (Exception e)
            {
                EvletroLogger.e("Error in ConvertLastConnections: ", e);
            }
        }

        /// <summary>
        /// Conversion of 4.x last lines to write them to 5.x db
        /// </summary>
        private void ConvertLastLines()
        {
            try
            {
                // Recent lines are written one by one with UpdateLastLine, in the order the legacy
                // list returns them.
                List<FavouriteLine> listOfLastLines = DependencyService.Get<ILegacyHistory>(DependencyFetchTarget.GlobalInstance).GetLegacyLastLines();

                if (listOfLastLines != null && listOfLastLines.Count > 0)
                {
                    for (int i = 0; i < listOfLastLines.Count; ++i)
                    {
                        ProfileManager.Instance.UpdateLastLine(listOfLastLines[i]);
                    }
                }

                if (listOfLastLines != null)
                {
                    DependencyService.Get<ILegacyHistory>(DependencyFetchTarget.GlobalInstance).DeleteLegacyLastLines();
                }

                ProfileManager.Instance.AddAppSetting(LAST_LINES_CONVERTED_4X_TO_5X, "true");
            }
            catch (Exception e)
            {
                EvletroLogger.e("Error in ConvertLastLines: ", e);
            }
        }

        /// <summary>
        /// Conversion of 4.x personal area told to write it to 5.x db
        /// </summary>
        private void ConvertPersonalAreaOdvs()
        {
            try
            {
                List<KeyValuePair<string, FavouriteOdv>> listOfPersonalAreaOdvs = DependencyService.Get<ILegacyHistory>(DependencyFetchTarget.GlobalInstance).GetLegacyPersonalAreaOdvs();
                // Personal-area entries are key/value pairs, so the key decides which slot a stop
                // fills.
                if (listOfPersonalAreaOdvs != null && listOfPersonalAreaOdvs.Count > 0)
                {
                    // If the profile already holds personal-area stops, each legacy stop is passed
                    // through UpdateFavouriteOdvPersonalArea with itself as both new and old
                    // entry, and the home/work keys are not consulted.
                    if (ProfileManager.Instance.GetFavouriteOdvsPersonalArea().Count > 0)
                    {
                        for (int i = 0; i < listOfPersonalAreaOdvs.Count; ++i)
                        {
                            ProfileManager.Instance.UpdateFavouriteOdvPersonalArea(listOfPersonalAreaOdvs[i].Value, listOfPersonalAreaOdvs[i].Value.Label, listOfPersonalAreaOdvs[i].Value);
                        }
                    }
                    else
                    {
                        // Otherwise a fixed two-slot list is built, home at index 0 and work at
                        // index 1, prefilled with placeholders marked IsDummy whose coordinates
                        // are double.MinValue and double.MaxValue. A slot without a matching
                        // legacy entry keeps its placeholder; for example, legacy data holding
                        // only WorkAddress yields [home placeholder, legacy work stop].
                        FavouriteOdv favouriteOdvDummy1 = new FavouriteOdv(new Odv(double.MinValue, double.MinValue));
                        favouriteOdvDummy1.Label = I18n.Get("PersonalArea_OdvDummy1");
                        favouriteOdvDummy1.IsDummy = true;
                        FavouriteOdv favouriteOdvDummy2 = new FavouriteOdv(new Odv(double.MaxValue, double.MaxValue));
                        favouriteOdvDummy2.Label = I18n.Get("PersonalArea_OdvDummy2");
                        favouriteOdvDummy2.IsDummy = true;
                        List<FavouriteOdv> personalAreaOdvs = new List<FavouriteOdv>();
                        personalAreaOdvs.Add(favouriteOdvDummy1);
                        personalAreaOdvs.Add(favouriteOdvDummy2);
                        // Keys other than the two address keys are ignored; if a key appears
                        // twice, the later pair replaces the earlier one in its slot.
                        foreach (KeyValuePair<string, FavouriteOdv> entry in listOfPersonalAreaOdvs)
                        {
                            if (entry.Key.Equals(HOME_ADDRESS_KEY))
                            {
                                personalAreaOdvs[0] = entry.Value;
                                // A legacy stop without a label gets the same localized text its
                                // placeholder would have shown; the label is set on the legacy
                                // object itself.
                                if (entry.Value.Label == null)
                                {
                                    personalAreaOdvs[0].Label = I18n.Get("PersonalArea_OdvDummy1");
                                }
                            }
                            else if (entry.Key.Equals(WORK_ADDRESS_KEY))
                            {
                                personalAreaOdvs[1] = entry.Value;
                                if (entry.Value.Label == null)
                                {
                                    personalAreaOdvs[1].Label = I18n.Get("PersonalArea_OdvDummy2");
                                }
                            }
                        }

                        // Both slots are written in one call, so the profile always receives
                        // exactly two personal-area stops on this path.
                        ProfileManager.Instance.UpdateFavouriteOdvsPersonalArea(personalAreaOdvs);
                    }
                }

                if (listOfPersonalAreaOdvs != null)
                {
                    DependencyService.Get<ILegacyHistory>(DependencyFetchTarget.GlobalInstance).DeleteLegacyPersonalAreaOdvs();
                }

                ProfileManager.Instance.AddAppSetting(PERSONALAREA_ODV_CONVERTED_4X_TO_5X, "true");
            }
            catch (Exception e)
            {
                EvletroLogger.e("Error in ConvertPersonalAreaOdvs: ", e);
            }
        }

        /// <summary>
        /// Conversion of 4.x favourite disruption lines to write them to 5.x db
        /// </summary>
        private void ConvertFavouriteDisruptionLines()
        {
            try
            {
                // Favourite disruption lines are handed over as one list rather than entry by
                // entry.
                List<FavouriteLine> favouriteDisruptionLines = DependencyService.Get<ILegacyHistory>(DependencyFetchTarget.GlobalInstance).GetLegacyFavouriteDisruptionLines();

                if (favouriteDisruptionLines != null && favouriteDisruptionLines.Count > 0)
                {
                    ProfileManager.Instance.UpdateFavouriteDisruptionLines(favouriteDisruptionLines);
                }

                if (favouriteDisruptionLines != null)
                {
                    DependencyService.Get<ILegacyHistory>(DependencyFetchTarget.GlobalInstance).DeleteLegacyFavouriteDisruptionLines();
                }

                // The flag for this category uses the personal-area disruptions key, which
                // ConvertHistory checks before calling this method.
                ProfileManager.Instance.AddAppSetting(PERSONALAREA_DISRUPTIONS_CONVERTED_4X_TO_5X, "true");
            }
            catch (Exception e)
            {
                EvletroLogger.e("Error in ConvertFavouriteConnections: ", e);
            }
        }
    }
}
