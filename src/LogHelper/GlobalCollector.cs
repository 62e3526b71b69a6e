using System;

// Files outside IxvoNo.Common write LogHelper.Collector with only `using IxvoNo.Common;`, which does not bring in the nested
// namespace: this global LogHelper.Collector hands on to IxvoNo.Common.LogHelper.Collector.
namespace LogHelper
{
    public static class Collector
    {
        public static void LogInfo(object context, string message) => IxvoNo.Common.LogHelper.Collector.LogInfo(context, message);
        public static void LogWarning(object context, string message) => IxvoNo.Common.LogHelper.Collector.LogWarning(context, message);
        public static void LogError(object context, string message) => IxvoNo.Common.LogHelper.Collector.LogError(context, message);
        public static void LogException(Exception ex) => IxvoNo.Common.LogHelper.Collector.LogException(ex);
    }
}
