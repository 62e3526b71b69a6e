/*
 * Logs errors and exceptions tagged with the reporting type and a localization key, and sends bug
 * reports asynchronously.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Localization;
using System;
using UnityEngine;

namespace IxvoNo.RootInterfaces
{
    public interface ILogKeeper
    {
        void LogError(Type objectType, LocalizationKey errorKey, string debugDetails, params object[] args);
        void LogException(Type objectType, LocalizationKey errorKey, Exception ex);

        IPromise SendBugReport(string reportText);
    }        
}
