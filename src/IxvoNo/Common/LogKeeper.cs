/*
 * Writes each collected log record to a per-session file and turns repeated errors into mailed
 * reports. Awake prunes older files and creates a fresh one. Update then does at most one unit of
 * work per frame: it runs one queued report action if any are waiting, otherwise it reads one
 * record from LogHelper.Collector for HandleLog. Errors, asserts and exceptions are grouped in
 * errorEvents by type, message and stack trace. Those groups, the tail of the log file and cached
 * device details feed both the automatic reports and SendBugReport.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using IxvoNo.Root;
using IxvoNo.Data;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.RootInterfaces;
using IxvoNo.DTS.Localization;

namespace IxvoNo.Common
{
    //General

    public class LogKeeper : MonoBehaviour, ILogKeeper
    {
        //GENERAL
        private List<ErrorEvent> errorEvents = new List<ErrorEvent>();
        /// <summary>
        /// Full path of this session's log file, set by PrepareLogFileForWrite in Awake; HandleLog
        /// appends to it and GetLogAsAttachment reads it, so both depend on Awake having run first.
        /// </summary>
        private string currentLogfileName;
        /// <summary>
        /// Pending report sends, each a closure built by SendReportWhenReady; Update runs one per
        /// frame, and a closure whose mail send fails puts itself back here for a later frame.
        /// </summary>
        private Queue<Action> reportsQueue = new Queue<Action>();
        /// <summary>
        /// TryRead is evaluated before this flag in Update, so when the flag is false records are
        /// still taken from the collector but dropped instead of being written or grouped.
        /// </summary>
        private bool sendErrorReports = true;

        private void Awake()
        {
            PrepareLogFileForWrite();
            // Plain logs and warnings carry no stack trace, while asserts, errors and exceptions
            // keep only script frames; this shapes the stackTrace text that HandleLog writes and
            // uses as part of the grouping key.
            Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
            Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);
            Application.SetStackTraceLogType(LogType.Assert, StackTraceLogType.ScriptOnly);
            Application.SetStackTraceLogType(LogType.Error, StackTraceLogType.ScriptOnly);
            Application.SetStackTraceLogType(LogType.Exception, StackTraceLogType.ScriptOnly);
        }

        /// <summary>
        /// Ensures the logs folder exists, deletes the oldest files until the count is one below
        /// the keep limit, then creates an empty file named by a new GUID for this session.
        /// </summary>
        private void PrepareLogFileForWrite()
        {
            string logsDir = Path.Combine(Application.persistentDataPath, Defaults.FolderName_Logs);

            if (!Directory.Exists(logsDir))
            {
                Directory.CreateDirectory(logsDir);
            }

            var logfilesList = new DirectoryInfo(logsDir).GetFiles();
            // One less than the limit leaves room for the new file; with a limit of 5 and 7
            // existing files the loop deletes the 3 oldest, leaving 4, and the new file brings the
            // total to 5.
            int logfilesToKeep = Defaults.LogFilesCountToKeep - 1;

            // The Length check ends the loop once no files remain, which matters when
            // logfilesToKeep is 0 or negative.
            while (logfilesList.Length != 0 && logfilesList.Length > logfilesToKeep)
            {
                var oldestFile = logfilesList[0];

                for (int i = 1; i < logfilesList.Length; ++i)
                {
                    if (logfilesList[i].CreationTimeUtc < oldestFile.CreationTimeUtc)
                    {
                        oldestFile = logfilesList[i];
                    }
                }

                oldestFile.Delete();
                logfilesList = Array.FindAll(logfilesList, x => x != oldestFile);
            }

            currentLogfileName = Path.Combine(logsDir, Guid.NewGuid().ToString());
            File.Create(currentLogfileName).Close();
        }

        /// <summary>
        /// Appends every record to the log file; only error, assert and exception records are also
        /// grouped, while logs and warnings go to the file alone.
        /// </summary>
        private void HandleLog(string log, string stackTrace, LogType type)
        {
            var textFromEvent = GetTextFromLogEvent(log, stackTrace, type);
            File.AppendAllText(currentLogfileName, textFromEvent);

            switch (type)
            {
                case LogType.Error:
                case LogType.Assert:
                case LogType.Exception:
                    // A record joins an existing group only when type, message and stack trace all
                    // match, so the same message from two call sites forms two groups.
                    var alreadyExistingEvent = errorEvents.Find(x => x.LogType == type && x.LogMessage == log && x.StackTrace == stackTrace);

                    if (alreadyExistingEvent == null)
                    {
                        var newEvent = new ErrorEvent()
                        {
                            LogType = type,
                            LogMessage = log,
                            StackTrace = stackTrace,
                            EventCount = 1
                        };

                        errorEvents.Add(newEvent);
                        SendReportWhenReady(newEvent);
                    }
                    else
                    {
                        alreadyExistingEvent.EventCount++;
                        // Reports go out at counts 1 (the new-group branch above), 2, 4, 8, 16 and
                        // so on; the 3rd, 5th, 6th and 7th occurrences only raise the count, so a
                        // repeating error does not send a mail every time.
                        if (Mathf.IsPowerOfTwo(alreadyExistingEvent.EventCount))
                        {
                            SendReportWhenReady(alreadyExistingEvent);
                        }
                    }
                    break;
            }
        }

        private string GetTextFromLogEvent(ErrorEvent evnt)
        {
            return GetTextFromLogEvent(evnt.LogMessage, evnt.StackTrace, evnt.LogType, evnt.EventCount);
        }

        /// <summary>
        /// One entry: local timestamp with hundredths of a second and UTC offset, the type in
        /// brackets, an [xN] tag only when the count exceeds 1, then the message, the stack trace
        /// and a blank line, e.g. "&lt;time&gt;: [Error] [x3] message".
        /// </summary>
        private string GetTextFromLogEvent(string log, string stackTrace, LogType type, int eventCount = 1)
        {
            var builder = new StringBuilder();
            builder.Append(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ff zzz") + ": ");
            builder.Append("[" + type + "] ");
            if (eventCount > 1)
            {
                builder.Append("[x" + eventCount.ToString() + "] ");
            }
            builder.Append(log);
            builder.AppendLine();
            builder.Append(stackTrace);
            builder.AppendLine();
            builder.AppendLine();

            return builder.ToString();
        }

        /// <summary>
        /// Subject, body and log-file attachment are built now, so the report reflects the count
        /// and file contents at this moment, while the network work is deferred into a closure that
        /// Update runs from reportsQueue.
        /// </summary>
        private void SendReportWhenReady(ErrorEvent reportReason)
        {
            IxvoNo.Core_old.GetConfiguration();
            // Subject reads like "[s<session> v<app version> p<protocol> db<database id>]
            // [<OS>][x4] message", putting count and environment in view without opening the body.
            var subject = "[s" + Root.Root.SessionId + " v" + IxvoNo.Root.Root.GlobalConfig.appVersion +
                " p" + IxvoNo.API.Vars.clientProtocolVersion +
                " db" + IxvoNo.Root.Root.ClientConfig.GetServerConfig().databaseInstanceId +
                "] [" + SystemInfo.operatingSystem +
                "][x" + reportReason.EventCount.ToString() + "] " + reportReason.LogMessage;
            var body = GenerateLog(reportReason);
            var attachments = new FileWrapper[] { GetLogAsAttachment() };

            // Declared before being assigned so the closure can refer to itself and re-enqueue the
            // same send when the mail fails.
            Action sendReport = null;
            sendReport = () =>
                IxvoNo.Root.Root.Data.Settings.Get(SettingSharedKey.LoggerRecipients)
                .Done(recipients =>
                {
                    string senderName = null;
                    string senderEMail = null;

                    UserInfo user;
                    TeamInfo team;
                    if (IxvoNo.Root.Root.Profile.TryGetCurrents(out user, out team))
                    {
                        senderName = user.displayName;
                        senderEMail = user.eMail;
                    }
                    else
                    {
                        senderName = "not logged user";
                    }

                    var logMail = new SystemLogMail(SystemLogMail.LogTypes.Automatic, senderName, senderEMail, subject, recipients, body, attachments);
                    IxvoNo.Root.Root.Data.MailSender.SendSystemLog(logMail)
                    .Fail(ex =>
                    {
                        // Re-queues the same closure with the subject, body and attachments
                        // captured earlier; recipients are fetched again when it runs.
                        reportsQueue.Enqueue(sendReport);
                    });
                });

            // Enqueued rather than run, so nothing is sent from inside HandleLog; Update picks it
            // up on a later frame, ahead of further log records.
            reportsQueue.Enqueue(sendReport);
        }

        public string GenerateLog()
        {
            return GenerateLog(null);
        }

        /// <summary>
        /// With a reportReason, its entry comes first, then a separator and the other groups,
        /// compared by reference so it is not listed twice; without one every group is listed. The
        /// end marker, current document id and device info are always appended.
        /// </summary>
        private string GenerateLog(ErrorEvent reportReason)
        {
            var builder = new StringBuilder();

            if (reportReason != null)
            {
                builder.Append(GetTextFromLogEvent(reportReason));
                builder.Append("--- start of other errors ---");
                builder.AppendLine();
                builder.AppendLine();
            }

            for (int i = 0; i < errorEvents.Count; i++)
            {
                if (errorEvents[i] != reportReason)
                    builder.Append(GetTextFromLogEvent(errorEvents[i]));
            }

            builder.Append("--- end of other errors ---");
            builder.AppendLine();
            builder.AppendLine();
            {
                var currentDocument = IxvoNo.Core_old.GetDocumentState().CurrentDocument;
                builder.AppendFormat("current opened document: {0}", currentDocument.HasValue ? currentDocument.Value.id.ToString() : "none");
            }
            builder.AppendLine();
            builder.AppendLine();
            builder.Append(GetDeviceInfo());

            return builder.ToString();
        }

        /// <summary>
        /// Pending reports take priority, so while any are queued no log records are read from the
        /// collector.
        /// </summary>
        private void Update()
        {
            if (reportsQueue.Count > 0)
            {
                var nextReport = reportsQueue.Dequeue();
                nextReport();
            }
            else if (LogHelper.Collector.TryRead(out var record) && sendErrorReports)
            {
                HandleLog(record.message, record.stackTrace, record.logType);
            }
        }

        /// <summary>
        /// Device details cache filled on first use by GetDeviceInfo; a null or empty value
        /// triggers a rebuild.
        /// </summary>
        private string _deviceInfo;

        private string GetDeviceInfo()
        {
            if (string.IsNullOrEmpty(_deviceInfo))
            {
                Core_old.GetConfiguration();

                var builder = new StringBuilder();
                builder.AppendLine("Client version: " + Root.Root.GlobalConfig.appVersion);
                builder.AppendLine("Build Config name: " + Root.Root.ClientConfig.name);
                builder.Append(Root.Root.ClientConfig.GetServerConfig());
                builder.AppendLine();
                {
                    var cloudBuildText = IxvoNo.Core_old.GetConfiguration().GetCloudBuildManifest();
                    if (cloudBuildText != null)
                    {
                        builder.AppendLine("CloudBuildManifest: pasting it AsIs:");
                        builder.AppendLine("<<<<<");
                        builder.Append(cloudBuildText);
                        builder.AppendLine(">>>>>");
                    }
                    else
                    {
                        builder.AppendLine("CloudBuildManifest not found");
                    }
                }
                builder.AppendLine();
                builder.AppendLine("Device model: " + SystemInfo.deviceModel);
                builder.AppendLine("Device name: " + SystemInfo.deviceName);
                builder.AppendLine("Device type: " + SystemInfo.deviceType);
                builder.AppendLine("Device uid: " + SystemInfo.deviceUniqueIdentifier);

                builder.AppendLine("Device OS: " + SystemInfo.operatingSystem);
                builder.AppendLine("Device CPU count: " + SystemInfo.processorCount);
                builder.AppendLine("Device CPU type: " + SystemInfo.processorType);
                builder.AppendLine("Device memory size: " + SystemInfo.systemMemorySize);
                builder.AppendLine("Device max texture size: " + SystemInfo.maxTextureSize);
                builder.AppendLine();
                builder.AppendLine("Device GPU ID: " + SystemInfo.graphicsDeviceID);
                builder.AppendLine("Device GPU name: " + SystemInfo.graphicsDeviceName);
                builder.AppendLine("Device GPU type: " + SystemInfo.graphicsDeviceType);
                builder.AppendLine("Device GPU vendor: " + SystemInfo.graphicsDeviceVendor);
                builder.AppendLine("Device GPU vendor ID: " + SystemInfo.graphicsDeviceVendorID);
                builder.AppendLine("Device GPU version: " + SystemInfo.graphicsDeviceVersion);
                builder.AppendLine("Device GPU memory size: " + SystemInfo.graphicsMemorySize);
                builder.AppendLine("Device GPU shader level: " + SystemInfo.graphicsShaderLevel);
                builder.AppendLine("Device GPU supports shadows: " + SystemInfo.supportsShadows.ToString());

                _deviceInfo = builder.ToString();
            }
            return _deviceInfo;
        }

        /// <summary>
        /// Returns at most the last 1 MiB of the log file as ConsoleLog.txt, keeping the newest
        /// entries; for a 3,000,000-byte file, sizeToRead is 1,048,576 and reading starts at offset
        /// 1,951,424, while a smaller file is read whole from offset 0.
        /// </summary>
        private FileWrapper GetLogAsAttachment()
        {
            var file = File.OpenRead(currentLogfileName);
            const int fileSizeLimit = 1024 * 1024;
            var sizeToRead = file.Length > fileSizeLimit ? fileSizeLimit : (int)file.Length;
            var seek = (int)file.Length - sizeToRead;
            byte[] bytes = new byte[sizeToRead];
            file.Seek(seek, SeekOrigin.Begin);
            file.Read(bytes, 0, sizeToRead);
            file.Close();
            return FileWrapper.FromFileName("ConsoleLog.txt", bytes);
        }

        /// <summary>
        /// debugDetails is treated as a format string only when args are passed, so braces in plain
        /// details are left as they are.
        /// </summary>
        public void LogError(Type objectType, LocalizationKey errorKey, string debugDetails, params object[] args)
        {
            Debug.LogError("type: " + objectType.FullName + " --- error type: " + errorKey + " --- " + (args.Length > 0 ? string.Format(debugDetails, args) : debugDetails));
        }

        public void LogException(Type objectType, LocalizationKey errorKey, Exception ex)
        {
            LogError(objectType, errorKey, "exception occured: " + ex.ToString());
        }

        /// <summary>
        /// Chains screenshot capture, attachments, recipient lookup and the mail send; every
        /// failure logs an error and rejects the returned promise, and only the send result shows a
        /// popup. The promise is returned at once and settles when the chain ends.
        /// </summary>
        public IPromise SendBugReport(string reportText)
        {
            var deferred = new Deferred();

            IxvoNo.Root.Root.CameraController.GetShot(new CameraShotSettings()
            {
                projectionType = IxvoNo.DTS.Enums.CameraShotType.Kaleidoscope
            })
            .Done(texture =>
            {
                FileWrapper[] attachments = new FileWrapper[] {
                    GetLogAsAttachment(),
                    FileWrapper.FromFileName("screenshot.png", texture.EncodeToPNG()),
                    FileWrapper.FromFileName("summary.txt", Encoding.UTF8.GetBytes(GenerateLog()))
                };

                IxvoNo.Root.Root.Data.Settings.Get(SettingSharedKey.UserReportRecipients)
                .Done(userReportRecipients =>
                {
                    UserInfo user;
                    TeamInfo team;
                    // Unlike automatic reports, a user report needs a logged-in user; without one
                    // nothing is sent and the promise is rejected.
                    if (IxvoNo.Root.Root.Profile.TryGetCurrents(out user, out team))
                    {
                        var logMail = new SystemLogMail(SystemLogMail.LogTypes.UserReport, user.displayName, user.eMail,
                            "User sent a bug report", userReportRecipients, reportText, attachments);

                        IxvoNo.Root.Root.Data.MailSender.SendSystemLog(logMail)
                        .Done(() =>
                        {
                            Core_old.GetUIRoot().ShowMessagePopup(LocalizationKey.UI_Message_SentFeedback);
                            deferred.Resolve();
                        })
                        .Fail(ex =>
                        {
                            Core_old.GetUIRoot().ShowMessagePopup(LocalizationKey.UI_Message_ProblemSendingFeedback);
                            IxvoNo.Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey._DLM_ClientError, "failed to sent user log via data bank");
                            deferred.Reject(ex);
                        });
                    }
                    else
                    {
                        IxvoNo.Core_old.GetLogKeeper().LogError(GetType(),
                            LocalizationKey._DLM_ClientError, "failed to get current user info for sending report");
                        deferred.Reject(new Exception("failed to get current user info for sending report"));
                    }
                })
                .Fail(ex =>
                {
                    IxvoNo.Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey._DLM_ClientError, "failed to get recipients for user report");
                    deferred.Reject(ex);
                });
            })
            .Fail(ex =>
            {
                IxvoNo.Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey._DLM_ClientError, "failed to create screenshot for user log");
                deferred.Reject(ex);
            });

            return deferred;
        }

        //ENTITIES

        private class ErrorEvent
        {
            public LogType LogType;
            public string LogMessage;
            public string StackTrace;
            /// <summary>
            /// Occurrences seen for this group, starting at 1; drives the power-of-two report
            /// trigger and the [xN] tag in entries and subjects.
            /// </summary>
            public int EventCount;
        }
    }
}
