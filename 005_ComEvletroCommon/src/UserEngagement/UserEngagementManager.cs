/*
 * Forwards user events and tags to a platform user engagement tool, which is obtained through the
 * Xamarin.Forms DependencyService and created lazily. One shared instance, reached through
 * Instance, holds the tool. HitEvent and HitTag check the name against the configured whitelist.
 * If no tool exists yet, they call InitUserEngagementTool, and they forward only once a tool is
 * present. A tool is created only when the configured tool name matches a fixed name, ignoring
 * case, and the app runs on Android or iOS. In every other case the field stays null, and each
 * later hit tries to initialize again.
 */
using System;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Com.Evletro.Common.UserEngagement
{
    public class UserEngagementManager
    {
        /// <summary>
        /// Created on the first read of Instance. The constructor is private, so Instance is the
        /// only way to get this object.
        /// </summary>
        private static UserEngagementManager _instance;

        /// <summary>
        /// Null until InitUserEngagementTool succeeds. HitEvent and HitTag take null to mean "try
        /// to initialize now".
        /// </summary>
        private IUserEngagementTool _userEngagementTool;

        private UserEngagementManager()
        {
        }

        public static UserEngagementManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UserEngagementManager();
                }
                return _instance;
            }
        }

        public void InitUserEngagementTool()
        {
            try
            {
                // The name match ignores case, so any casing of the configured value works. On
                // platforms other than Android and iOS, no tool is created even when the name
                // matches.
                if ("xtremepush".Equals(AppConfig.Instance.UserEngagementTool, StringComparison.OrdinalIgnoreCase)
                    && (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS))
                {
                    EvletroLogger.d("xtreme Push ACTIVATED!");
                    // Any exception thrown while resolving the service or in Init is caught below
                    // and logged. In that case the field keeps its previous value.
                    _userEngagementTool = DependencyService.Get<IUserEngagementTool>().Init();
                }
                else
                {
                    EvletroLogger.v("UserEngangement tool not set");
                    // Reached when a tool name is configured but not activated, because the name
                    // is unknown or the platform is unsupported.
                    if (!String.IsNullOrEmpty(AppConfig.Instance.UserEngagementTool))
                    {
                        EvletroLogger.v("Failed init UserEngagement tool " + AppConfig.Instance.UserEngagementTool);
                    }
                }
            }
            catch (Exception ex)
            {
                EvletroLogger.e("Could not init user engagement tool.", ex);
            }
        }

        public void HitEvent(String userEvent)
        {
            // A null or empty whitelist lets every event through; otherwise the list's Contains
            // decides. Events are filtered by the same tag whitelist as HitTag.
            if (AppConfig.Instance.UserEngagementTool_TagWhitelist == null ||
                AppConfig.Instance.UserEngagementTool_TagWhitelist.Count == 0 ||
                AppConfig.Instance.UserEngagementTool_TagWhitelist.Contains(userEvent))
            {
                // Initialization is retried on every allowed hit while no tool exists.
                if (_userEngagementTool == null)
                {
                    InitUserEngagementTool();
                }

                if (_userEngagementTool != null)
                {
                    EvletroLogger.d("UserEngagement Hit Event! - " + userEvent);
                    _userEngagementTool.HitEvent(userEvent);
                }
            }
        }

        public void HitTag(String tag)
        {
            // Same whitelist check and lazy initialization as HitEvent, but the tool's HitTag is
            // called.
            if (AppConfig.Instance.UserEngagementTool_TagWhitelist == null ||
                AppConfig.Instance.UserEngagementTool_TagWhitelist.Count == 0 ||
                AppConfig.Instance.UserEngagementTool_TagWhitelist.Contains(tag))
            {
                if (_userEngagementTool == null)
                {
                    InitUserEngagementTool();
                }
                if (_userEngagementTool != null)
                {
                    EvletroLogger.d("UserEngagement Hit Tag! - " + tag);
                    _userEngagementTool.HitTag(tag);
                }
            }
        }
    }
}
