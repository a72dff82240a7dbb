/*
 * Runs one-off conversion and clean-up steps at start-up, each guarded by its own app-setting flag
 * so that it is skipped once the flag exists. ConvertSettings converts the legacy settings first,
 * then cleans up network-plan, imprint and map-tile files. Each step writes its flag in a finally
 * block, so a step that throws is logged, still marked as done and not tried again on a later
 * call.
 */
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util.Storage;
using Xamarin.Forms;

namespace Com.Evletro.Common.Util
{
    /// <summary>
    /// Clean up funcitons that need to release under older
    /// version. Comparable to UserDefaultsConverter and DatabaseConverter
    /// </summary>
    public class SettingsConverter
    {
        public const string NETWORKPLAN_CLEANEDUP_4X_TO_5X = "NETWORKPLAN_CLEANEDUP_4X_TO_5X";
        public const string LEGACY_SETTINGS_CONVERTED_4X_to_5X = "LEGACY_SETTINGS_CONVERTED_4X_to_5X";
        public const string REMOTEIMPRINT_CLEANEDUP_4X_TO_5X = "REMOTEIMPRINT_CLEANEDUP_4X_TO_5X";
        public const string MAPTILES_CLEANEDUP_4X_TO_5X = "MAPTILES_CLEANEDUP_4X_TO_5X";

        public void ConvertSettings() {
            
            // DependencyService.Get returns null when no implementation is registered; the
            // resulting exception is caught and logged like any other, and the flag is still
            // written.
            if (!ProfileManager.Instance.HasAppSetting(LEGACY_SETTINGS_CONVERTED_4X_to_5X)) {
                try
                {
                    var legacySettingsConverter = DependencyService.Get<ILegacySettings>();
                    legacySettingsConverter.ConvertLegacySettings();
                }
                catch (System.Exception e)
                {
                    EvletroLogger.e("Error in ConvertLegacySettings: ", e);
                }
                finally
                {
                    ProfileManager.Instance.AddAppSetting(LEGACY_SETTINGS_CONVERTED_4X_to_5X, "1");
                }
            }

            if (!ProfileManager.Instance.HasAppSetting(NETWORKPLAN_CLEANEDUP_4X_TO_5X)) {
                CleanUpNetworkPlanFiles();
            }

            if (!ProfileManager.Instance.HasAppSetting(REMOTEIMPRINT_CLEANEDUP_4X_TO_5X)) {
                CleanUpRemoteImprintFiles();
            }

            if(!ProfileManager.Instance.HasAppSetting(MAPTILES_CLEANEDUP_4X_TO_5X))
            {
                CleanUpMapTiles();
            }

        }

        /// <summary>
        /// Android deletes every html file through the shared file service and UWP deletes the
        /// imprint folder. iOS, and any platform not listed, deletes nothing but still sets the
        /// flag.
        /// </summary>
        private void CleanUpRemoteImprintFiles() {
            try
            {
                var fileService = DependencyService.Get<IFile>();
                if (Device.RuntimePlatform == Device.Android)
                {
                    fileService.DeleteAllFilesWithExtension(null, "html");
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    //nothing to do - the old file path doesn't exist anymore
                }
                else if (Device.RuntimePlatform == Device.UWP)
                {
                    fileService.DeleteFolder("imprint", true);
                }

            }
            catch (System.Exception e)
            {
                EvletroLogger.e("Error in CleanUpRemoteImprintFiles: ", e);
            }
            finally
            {
                ProfileManager.Instance.AddAppSetting(REMOTEIMPRINT_CLEANEDUP_4X_TO_5X, "1");
            }
        }

        private void CleanUpMapTiles()
        {
            try
            {
                // An own instance: the storage types set here must not stay on the shared one,
                // where the app keeps its files.
                var fileService = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance);
                if(Device.RuntimePlatform == Device.Android)
                {
                    // The same two tile folder names are deleted twice, first with External and
                    // then with ExternalFiles as the storage type. If the first pair throws, the
                    // second pair is skipped.
                    fileService.FileStorageType = FileStorageType.External;
                    fileService.DeleteFolder("map_tiles",true);
                    fileService.DeleteFolder("shared_map_tiles", true);

                    fileService.FileStorageType = FileStorageType.ExternalFiles;
                    fileService.DeleteFolder("map_tiles", true);
                    fileService.DeleteFolder("shared_map_tiles", true);
                }
                else if(Device.RuntimePlatform == Device.iOS)
                {
                    // iOS removes three tile folders. On other platforms, such as UWP, this step
                    // deletes nothing and only writes its flag.
                    fileService.DeleteFolder("Map", true);
                    fileService.DeleteFolder("Satellite", true);
                    fileService.DeleteFolder("Overlay", true);
                }
            }catch(System.Exception e)
            {
                EvletroLogger.e("Error in CleanUpMapTiles: ", e);
            }
            finally
            {
                ProfileManager.Instance.AddAppSetting(MAPTILES_CLEANEDUP_4X_TO_5X, "1");
            }
        }

        private void CleanUpNetworkPlanFiles() {
            try
            {
                var fileService = DependencyService.Get<IFile>();
                if (Device.RuntimePlatform == Device.Android)
                {
                    // If deleting the pdf files throws, the png deletion is skipped, yet the flag
                    // is still set in finally.
                    fileService.DeleteAllFilesWithExtension(null, "pdf");
                    fileService.DeleteAllFilesWithExtension(null, "png");

                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    fileService.DeleteFolder("netplans", true);
                }
            }
            catch (System.Exception e)
            {
                EvletroLogger.e("Error in CleanUpNetworkPlanFiles: ", e);
            }
            finally
            {
                ProfileManager.Instance.AddAppSetting(NETWORKPLAN_CLEANEDUP_4X_TO_5X, "1");
            }
        }


    }

}
