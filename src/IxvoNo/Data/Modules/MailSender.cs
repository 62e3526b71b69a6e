/*
 * Passes each mail to the server API of the shared Data object and returns that call's promise
 * unchanged. Callers therefore see the server call's success or failure directly, and nothing is
 * cached.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.Interfaces;

namespace IxvoNo.Data.Modules
{
    /// <summary>
    /// mails the server sends on the client's behalf; nothing of them is cached
    /// </summary>
    public class MailSender : IMailSender
    {
        /// <summary>
        /// ServerAPI is read from data at every call, not stored here, so a replaced ServerAPI is
        /// used on the next send.
        /// </summary>
        private readonly Data data;

        public MailSender(Data data)
        {
            this.data = data;
        }

        public IPromise SendSystemLog(SystemLogMail systemLogMail)
        {
            return data.ServerAPI.SendSystemLog(systemLogMail);
        }

        public IPromise SendScreenshot(ScreenshotMail screenshotMail)
        {
            return data.ServerAPI.SendScreenshot(screenshotMail);
        }

        public IPromise SendSummaryReport(SummaryReportMail summaryReportMail)
        {
            return data.ServerAPI.SendSummaryReport(summaryReportMail);
        }
    }
}
