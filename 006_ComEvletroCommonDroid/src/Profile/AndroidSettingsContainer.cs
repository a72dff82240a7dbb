/*
 * Stores string settings in an Android SharedPreferences file chosen by ContainerName: "efa_prefs"
 * selects EFA_PREFERENCES, and any other name selects APP_PREFERENCES. InitContainer must run
 * before the other methods, because they all use the preferences object it opens. Writes are
 * committed synchronously. GetSetting repairs entries stored with a non-string type by reading
 * them as int, float, long or boolean and rewriting them as strings.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Java.IO;

namespace Com.Evletro.Common.Droid.Profile
{
    public class AndroidSettingsContainer : ISettingsContainer
    {
        public const String APP_PREFERENCES = "CompanionStatePreferences";
        public const String EFA_PREFERENCES = "MyJPSettings";

        public String ContainerName { get; set; }

        /// <summary>
        /// Remains null until InitContainer opens the preferences file.
        /// </summary>
        private ISharedPreferences _prefs;

        public void AddSetting(String key, String value, Boolean overwrite)
        {
            // With overwrite false an existing value wins: calling AddSetting("k", "2", false)
            // when "k" holds "1" leaves "1".
            if (overwrite || !_prefs.Contains(key))
            {
                ISharedPreferencesEditor editor = _prefs.Edit();
                editor.PutString(key, value);
                // Commit writes to storage before returning, so a read right afterwards sees the
                // new value.
                editor.Commit();
            }
        }

        public String[] GetSettingKeys()
        {
            // All contains every entry, including entries stored with non-string types.
            IDictionary<String, object> all = _prefs.All;
            String[] array = new String[all.Count];
            all.Keys.CopyTo(array, 0);
            return array;
        }

        public String GetSetting(String key, String defaultValue)
        {
            // A missing key returns the caller's default without reading storage.
            if (!_prefs.Contains(key))
            {
                return defaultValue;
            }
            try
            {
                // GetString throws when the stored value has a different type, which leads into
                // the repair chain below.
                return _prefs.GetString(key, defaultValue);
            }
            catch (System.Exception e)
            {
                EvletroLogger.e("error with shared prefs. key=" + key, e);
                EvletroLogger.e("trying to repair....");
                // Just in case the stored value has a different type than expected
                // we try again with most common types to repair settings

                String val;
                try // try Int
                {
                    // The types are tried in turn because each getter accepts only its own exact
                    // type. A stored int 5 is rewritten as the string "5", so the next read
                    // succeeds directly.
                    val = Convert.ToString(_prefs.GetInt(key, Int32.MinValue));
                    AddSetting(key, val, true);
                    EvletroLogger.e("...successful. value was integer");
                    return val;
                }
                catch (System.Exception /* ignore */)
                {
                    try // try Single
                    {
                        // Convert.ToString uses the current culture, so a stored 1.5 becomes "1,5"
                        // under German.
                        val = Convert.ToString(_prefs.GetFloat(key, Single.MinValue));
                        AddSetting(key, val, true);
                        EvletroLogger.e("...successful. value was float");
                        return val;
                    }
                    catch (System.Exception /* ignore */)
                    {
                        try // try Long
                        {
                            val = Convert.ToString(_prefs.GetLong(key, Int64.MinValue));
                            AddSetting(key, val, true);
                            EvletroLogger.e("...successful. value was long");
                            return val;
                        }
                        catch (System.Exception /* ignore */)
                        {
                            try // try Boolean
                            {
                                // A stored boolean true is saved back as the string "True".
                                val = Convert.ToString(_prefs.GetBoolean(key, false));
                                AddSetting(key, val, true);
                                EvletroLogger.e("...successful. value was boolean");
                                return val;
                            }
                            catch (System.Exception /* ignore */)
                            {
                                // If no type matches, the entry is left unchanged and the caller's
                                // default is returned.
                                EvletroLogger.e("...not successful. returning default value");
                                return defaultValue;
                            }
                        }
                    }
                }
            }
        }

        public Boolean HasSetting(String key)
        {
            return _prefs.Contains(key);
        }

        public void InitContainer()
        {
            String name = APP_PREFERENCES;
            if ("efa_prefs".Equals(ContainerName))
            {
                name = EFA_PREFERENCES;
            }
            // The file is opened in private mode, so only this app can read it.
            _prefs = Android.App.Application.Context.ApplicationContext.GetSharedPreferences(name, FileCreationMode.Private); // Important to use application context, because it allways gets committed after each write
        }

        public void RemoveSetting(String key)
        {
            ISharedPreferencesEditor editor = _prefs.Edit();
            editor.Remove(key);
            editor.Commit();
        }
    }
}
