/*
 * Defines string constants used as settings keys for route-search options, such as climbing
 * avoidance, bike carriage, transport-mode include and exclude prefixes, step-free options and
 * wheelchair use. It can also list all of these values at runtime. The type is marked obsolete in
 * favour of Keys.EfaSettingsKeys.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Com.Evletro.Common.Util.Settings
{
    [Obsolete("Please use class Keys.EfaSettingsKeys instead.")]
    public static class EfaSettingsKeys
    {
        /// <summary>
        /// Uses reflection to collect the values, not the names, of every public static field, so
        /// each constant added here appears automatically. The argument to GetValue is ignored
        /// because the fields are static. The two prefix constants come back as bare prefixes, not
        /// as complete keys.
        /// </summary>
        public static List<string> getAllKeys()
        {
            FieldInfo[] fieldInfo = typeof(EfaSettingsKeys).GetFields();
            List<string> result = new List<string>();
            foreach(FieldInfo item in fieldInfo)
            {
                result.Add(item.GetValue(item).ToString());
            }
            return result;
        }
        public const string AvoidClimbing = "avoidClimbing";
        public const string AvoidClimbingInitialized = "avoidClimbingInitialized";
        public const string BikeTakeAlong = "bikeTakeAlong";
        public const string ChangeSpeed = "changeSpeed";
        /// <summary>
        /// suffix to (exclMOT_)
        /// </summary>
        public const string ExcludeMotPrefix = "exclMOT_";
        /// <summary>
        /// suffix to (inclMOT_)
        /// </summary>
        public const string IncludeMotPrefix = "inclMOT_";
        public const string MaxVehicleChanges = "maxChanges";
        public const string RouteType = "routeType";
        /// <summary>
        ///  aka Type_MOTET "singleRed"
        /// </summary>
        public const string CycleType = "cycleType";
        public const string UseProxFootSearch = "useProxFootSearch";
        public const string LineRestriction = "lineRestriction";
        public const string TrITMOTvalue100 = "trITMOTvalue100";
        public const string TrITMOTvalue101 = "trITMOTvalue101";
        public const string TrITMOTvalue102 = "trITMOTvalue102";
        public const string NoSolidStairs = "noSolidStairs";
        public const string NoEscalators = "noEscalators";
        public const string NoElevators = "noElevators";
        public const string Wheelchair = "wheelchair";
        /// <summary>
        ///  aka Calc_ITDI_UMD
        /// </summary>
        public const string RealDesc = "realDesc";
    }
}
