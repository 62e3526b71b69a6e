/*
 * Writes log lines through Unity's Debug with a type-name prefix. It also queues every message
 * Unity reports, from any source, as a Record until TryRead drains it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.Common.LogHelper
{
    /// <summary>
    /// writes the program's log through Debug and keeps every message logged (as Unity hands them) for LogKeeper
    /// </summary>
    public static class Collector
    {
        public struct Record
        {
            public string message;
            public string stackTrace;
            public LogType logType;
        }

        /// <summary>
        /// Shared by Unity's threaded callback, which may run on any thread, and by TryRead, so
        /// both lock it.
        /// </summary>
        private static readonly Queue<Record> records = new Queue<Record>();

        static Collector()
        {
            // Runs on the first use of any Collector member, so messages logged before that are
            // not queued.
            Application.logMessageReceivedThreaded += Keep;
        }

        public static void LogInfo(object context, string message) => Debug.Log(Format(context, message));

        public static void LogWarning(object context, string message) => Debug.LogWarning(Format(context, message));

        public static void LogError(object context, string message) => Debug.LogError(Format(context, message));

        public static void LogException(Exception ex) => Debug.LogException(ex);

        public static bool TryRead(out Record record)
        {
            lock (records)
                return records.TryDequeue(out record);
        }

        private static void Keep(string message, string stackTrace, LogType logType)
        {
            lock (records)
                records.Enqueue(new Record { message = message, stackTrace = stackTrace, logType = logType });
        }

        /// <summary>
        /// A Type context gives its own name and any other object gives its runtime class, so an
        /// instance of Foo gives "[Foo] text". A null context adds no prefix.
        /// </summary>
        private static string Format(object context, string message) =>
            context == null ? message : $"[{(context is Type type ? type.Name : context.GetType().Name)}] {message}";
    }
}
