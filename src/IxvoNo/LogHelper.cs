using System;

namespace IxvoNo
{
    /// <summary>
    /// lets the `LogHelper.Collector.X` call form resolve from any IxvoNo namespace that imports only IxvoNo.Common
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// Each member forwards its arguments unchanged to Common.LogHelper.Collector, so all
        /// behaviour is defined there.
        /// </summary>
        public static class Collector
        {
            public static void LogInfo(object context, string message) => Common.LogHelper.Collector.LogInfo(context, message);
            public static void LogWarning(object context, string message) => Common.LogHelper.Collector.LogWarning(context, message);
            public static void LogError(object context, string message) => Common.LogHelper.Collector.LogError(context, message);
            public static void LogException(Exception ex) => Common.LogHelper.Collector.LogException(ex);
            public static bool TryRead(out Common.LogHelper.Collector.Record record) => Common.LogHelper.Collector.TryRead(out record);
        }
    }
}
