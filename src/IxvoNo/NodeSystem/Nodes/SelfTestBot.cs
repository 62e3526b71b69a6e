using System;
using System.Collections.Generic;
using System.Text;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Enums;
using UnityEngine;

namespace IxvoNo.NodeSystem.Nodes
{
	/// <summary>
	/// runs a few checks against the server and the local data once it is started, then hands its report on;
	/// FlowController starts it by hand or, on the devices listed here, when the secret word is on the command line
	/// </summary>
	public class SelfTestBot : MonoBehaviour
	{
		public string[] DeviceIDsToAutostart = new string[0];
		public string CommandLineSecretWordToStartTest = "-selftest";

		public Action<bool, string> onReportNeededToSend;

		private readonly StringBuilder report = new StringBuilder();
		private bool allOK = true;

		/// <summary>
		/// the three checks start together, and the report is finished only after every one of them
		/// has settled
		/// </summary>
		private void Start()
		{
			report.AppendLine("device: " + SystemInfo.deviceUniqueIdentifier + ", " + SystemInfo.operatingSystem);
			report.AppendLine("client version: " + Root.Root.GlobalConfig.appVersion);

			var checks = new List<IPromise>
			{
				Check("products list", Root.Root.Data.Products.GetAll(), list => (list.products == null ? 0 : list.products.Count) + " products"),
				Check("localization settings", Root.Root.Data.Settings.Get(SettingPrivateKey.LocalizationSettings), json => string.IsNullOrEmpty(json) ? "empty" : "present"),
				Check("summary report settings", Root.Root.Profile.SummaryReportSettings.GetActive(), settings => "PDF mode " + settings.PDFModeEnabled),
			};

			Deferred.All(checks).Always(() =>
			{
				report.AppendLine(allOK ? "self-test passed" : "self-test failed");
				Debug.Log("[SELF-TEST BOT LOG]: " + report);
				onReportNeededToSend?.Invoke(allOK, report.ToString());
				// one run per instance: the bot removes itself after handing the report on
				Destroy(gameObject);
			});
		}

		/// <summary>
		/// the returned promise always resolves, pass or fail, so one failing check never keeps the
		/// others out of the report; a failure only clears allOK
		/// </summary>
		private IPromise Check<T>(string name, IPromise<T> promise, Func<T, string> describe)
		{
			var deferred = new Deferred();
			promise
				.Done(value => report.AppendLine("OK   " + name + ": " + describe(value)))
				.Fail(ex =>
				{
					allOK = false;
					// a rejection that carries no exception is reported as rejected
					report.AppendLine("FAIL " + name + ": " + (ex == null ? "rejected" : ex.Message));
				})
				.Always(() => deferred.Resolve());
			return deferred;
		}
	}
}
