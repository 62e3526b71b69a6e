/*
 * A log mail of one of four kinds, with sender, recipients, subject, text and attachments.
 */
using System;
using IxvoNo.Common;

namespace IxvoNo.DTS
{
    public struct SystemLogMail
    {
        public enum LogTypes { Automatic, UserReport, ConsoleLog, ImageReadFail }

        public LogTypes logType;
        public string sender;
        public string subject;
        public string bodyText;
        public string recipients;
        public FileWrapper[] attachments;

        public SystemLogMail(LogTypes logType, string senderName, string senderEMail, string subject, string recipients, string bodyText,
            FileWrapper[] attachments)
        {
            this.logType = logType;
            // A struct constructor must assign every field before it calls an instance method, so
            // sender is cleared before SetSender runs.
            sender = null;
            this.subject = subject;
            this.recipients = recipients;
            this.bodyText = bodyText;
            // Null attachments become an empty array.
            this.attachments = attachments ?? new FileWrapper[0];
            SetSender(senderName, senderEMail);
        }

        public void SetSender(string name, string eMail)
        {
            // A name with an address gives "name <address>"; without an address, sender is the
            // name alone.
            sender = string.IsNullOrEmpty(eMail) ? name : $"{name} <{eMail}>";
        }
    }
}
