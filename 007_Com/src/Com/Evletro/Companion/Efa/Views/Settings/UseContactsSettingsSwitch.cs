/*
 * Provides a settings switch for contact access whose stored value follows the OS contacts
 * permission. The "1" or "0" app setting under Key is refreshed in each constructor and each time
 * the view is built. Turning the switch on requests the permission on a background task. If the
 * permission is not granted, the switch is turned back off on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Settings
{
    public class UseContactsSettingsSwitch : SettingsSwitch, ISettingsType
    {
        /// <summary>
        /// This permission object is used both for the status checks and for the runtime request.
        /// </summary>
        EvletroPermission _permission = new EvletroPermission("android.permission.READ_CONTACTS", "Contacts", "Contacts", "");

        public UseContactsSettingsSwitch() : base("UseContacts")
        {
            InitPermissionState();
        }

        /// <summary>
        /// The copy takes no state from its source; it reads the permission state again instead.
        /// </summary>
        public UseContactsSettingsSwitch(UseContactsSettingsSwitch useContactsSettingsSwitch) : base("UseContacts")
        {
            InitPermissionState();
        }

        /// <summary>
        /// This is async void and is not awaited by any caller shown, so the app setting is written
        /// once the permission check completes.
        /// </summary>
        private async void InitPermissionState()
        {
            bool hasPermission = await DependencyService.Get<IPermissionManager>().HasPermission(_permission);
            ProfileManager.Instance.AddAppSetting(Key, hasPermission ? "1" : "0");
        }

        public override View GetView()
        {
            InitPermissionState();
            return base.GetView();
        }

        protected override void Switch_ToggledAsync(object sender, ToggledEventArgs e)
        {
            base.Switch_ToggledAsync(sender, e);
            // Only switching on triggers a request; switching off leaves the permission as it is.
            if (((Switch)sender).IsToggled)
            {
                Task.Factory.StartNew(async () =>
                {
                    // On Android, a denied result shows an explanatory alert. The handler is
                    // subscribed only while this request is pending, so results from other
                    // requests do not trigger the alert.
                    EventHandler<KeyValuePair<string, bool>> handler = async (s, p) => {
                        if (Device.RuntimePlatform == Device.Android && !p.Value)
                        {
                            await Application.Current.MainPage.DisplayAlert("", I18n.Get("PermissionDenied_Description_Contacts"), I18n.Get("Confirm"));
                        }
                    };
                    var permissionManager = DependencyService.Get<Common.Util.IPermissionManager>();
                    permissionManager.OnPermissionResult += handler;
                    bool hasPermission = await permissionManager.CheckAndAskForPermission(_permission);
                    permissionManager.OnPermissionResult -= handler;
                    // On failure the active flag is cleared and the switch redrawn on the main
                    // thread, because this code runs on a background task.
                    if (!hasPermission)
                    {
                        MainThreadHelper.InvokeOnMainThread(() => {
                            _isActive = false;
                            SetSwitch();
                        });
                    }
                });
            }
        }

        public override ISettingsType Copy()
        {
            return new UseContactsSettingsSwitch(this);
        }
    }


}
