/*
 * Sends three kinds of mail (system log, screenshot and summary report), and answers each with a
 * promise.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces
{
    public interface IMailSender
    {
        IPromise SendSystemLog(SystemLogMail systemLogMail);
        IPromise SendScreenshot(ScreenshotMail screenshotMail);
        IPromise SendSummaryReport(SummaryReportMail summaryReportMail);
    }
}
