/*
 * Returns a per-installation key: the value stored under UserKey in a preference file if it is
 * non-blank, otherwise a device id from DeviceIdManager or, if that is null, a new GUID, which is
 * then saved so later reads return the same key.
 */
using Config;
using DeviceId;
using System;

namespace Brireria.Base.Utils.Helper;

public static class DeviceIdHelper
{
    public static string UserKey
    {
        get
        {
            var userKey = SharePreference.GetInstance("EvtavoSharePreference.json").GetValue("UserKey");
            if (!string.IsNullOrWhiteSpace(userKey))
            {
                return userKey;
            }

            var deviceId = new DeviceIdManager();
            var result = deviceId.GetDeviceId();
            userKey = result ?? Guid.NewGuid().ToString();

            SharePreference.GetInstance("EvtavoSharePreference.json").SetValue("UserKey", userKey);

            return userKey;
        }
    }
}
