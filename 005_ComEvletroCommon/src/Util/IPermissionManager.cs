/*
 * Declares permission handling: HasPermission and CheckAndAskForPermission answer asynchronously,
 * OnPermissionResult carries a string key with a flag, and OpenPermissionSettings opens the
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Com.Evletro.Common.Util
{
    public enum DialogMode
    {
        None, Once, Always, Denied
    }

    public interface IPermissionManager
    {
        event EventHandler<KeyValuePair<string, bool>> OnPermissionResult;
        Task<bool> CheckAndAskForPermission(EvletroPermission permission);
        Task<bool> HasPermission(EvletroPermission permission);
        void OpenPermissionSettings();
    }
}
