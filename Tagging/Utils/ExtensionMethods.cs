using System;
using System.Collections.Generic;
using System.Globalization;
using log4net;
using log4net.Core;

namespace BelbeTra.VendingMachines.Tagging.Utils
{
    public static class ExtensionMethods
    {
        public static T SettingAs<T>(this IDictionary<string, string> settings, string key)
        {
            return (T)Convert.ChangeType(settings[key], typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Turns logging on again for the whole repository of the logger.
        /// </summary>
        public static void Enable(this ILog log)
        {
            log.Logger.Repository.Threshold = Level.All;
        }

        /// <summary>
        /// Turns logging off for the whole repository of the logger.
        /// </summary>
        public static void Disable(this ILog log)
        {
            log.Logger.Repository.Threshold = Level.Off;
        }
    }
}
