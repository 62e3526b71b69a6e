/*
 * Writes one line of connection state to the log at most every five seconds of real time. The line
 * holds the connector's state, allowed protocols, next connect time and API information, plus the
 * relay's traffic figures. Both components are looked up once on this game object in Awake.
 */
using IxvoNo.Common.LogHelper;
using UnityEngine;

namespace IxvoNo.ServerConnector
{
    /// <summary>
    /// network statistics for testers (TestTools.showNetworkStatisticOngui), written to the log every few seconds
    /// </summary>
    public class ServerConnectorDebugger : MonoBehaviour
    {
        private const float secondsBetweenReports = 5.0f;

        private ServerConnector serverConnector;
        private Relay relay;
        private float nextReportTime;

        private void Awake()
        {
            serverConnector = GetComponent<ServerConnector>();
            relay = GetComponent<Relay>();
        }

        private void Update()
        {
            // realtimeSinceStartup is not affected by the time scale. nextReportTime starts at 0,
            // so the first frame reports at once.
            if (Time.realtimeSinceStartup < nextReportTime)
            {
                return;
            }
            nextReportTime = Time.realtimeSinceStartup + secondsBetweenReports;

            Collector.LogInfo(this, string.Format("state: {0}, protocols: {1}, next connect attempt: {2:HH:mm:ss}, API: {3}, traffic: {4}",
                serverConnector.State.Value, serverConnector.GetAllowedNetworkProtocols(), serverConnector.GetNextTryConnectTime(),
                serverConnector.GetAPIMonitorInfo(), relay.TrafficMonitorInfo));
        }
    }
}
