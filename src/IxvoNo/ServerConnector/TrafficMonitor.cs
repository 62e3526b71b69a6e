/*
 * Tracks one connection's traffic from notifications its owner calls, and each frame raises one of
 * two stateful flags: TimeForPing once the link has been quiet for secondsBetweenPings, or
 * TimeoutSymptom once sent packets have waited longer than secondsWaitBeforeTimeoutEvent for an
 * answer. Run must come first, because it stores the config, zeroes the counters and clears both
 * flags; Update does nothing before Run or after Stop. Update never clears a flag: the ping flag
 * drops in NotifyAboutPingPacketSent, and the timeout flag only on the next Run.
 */
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using UnityEngine;

namespace IxvoNo.ServerConnector
{
    /// <summary>
    /// watches the traffic of one connection: asks for a ping after a quiet while, and reports a timeout when answers stop coming
    /// </summary>
    public class TrafficMonitor : MonoBehaviour
    {
        public IStatefulEvent<bool> TimeoutSymptom
        {
            get { return timeoutSymptom; }
        }
        private readonly StatefulEventInt<bool> timeoutSymptom = StatefulEventInt.Create(false);

        public IStatefulEvent<bool> TimeForPing
        {
            get { return timeForPing; }
        }
        private readonly StatefulEventInt<bool> timeForPing = StatefulEventInt.Create(false);

        public IStatefulEvent<int> PacketsSent
        {
            get { return packetsSent; }
        }
        private readonly StatefulEventInt<int> packetsSent = StatefulEventInt.Create(0);

        public IStatefulEvent<int> PacketsReceived
        {
            get { return packetsReceived; }
        }
        private readonly StatefulEventInt<int> packetsReceived = StatefulEventInt.Create(0);

        private ServerConfig serverConfig;
        private bool running;
        private float lastTrafficTime;
        /// <summary>
        /// Start of the current wait for an answer: set when a packet is sent while none is
        /// outstanding, and moved forward by every received packet.
        /// </summary>
        private float awaitingAnswerSince;
        private long bytesSent;
        private long bytesReceived;

        private static float Now
        {
            get { return Time.realtimeSinceStartup; }
        }

        /// <summary>
        /// Every received packet is taken to answer one sent packet, so 5 sent and 3 received give
        /// 2 awaited answers; the value can drop below zero if more packets arrive than were sent.
        /// </summary>
        private int AwaitedAnswers
        {
            get { return packetsSent.Value - packetsReceived.Value; }
        }

        public void Run(ServerConfig serverConfig)
        {
            this.serverConfig = serverConfig;
            packetsSent.Set(0);
            packetsReceived.Set(0);
            bytesSent = 0;
            bytesReceived = 0;
            lastTrafficTime = Now;
            timeoutSymptom.Set(false);
            timeForPing.Set(false);
            running = true;
        }

        public void Stop()
        {
            running = false;
        }

        public void NotifyAboutPacketSent(uint bytes)
        {
            // Only a send with nothing outstanding starts the wait clock, so a burst of sends does
            // not push the timeout further out.
            if (AwaitedAnswers == 0)
            {
                awaitingAnswerSince = Now;
            }
            bytesSent += bytes;
            lastTrafficTime = Now;
            packetsSent.Set(packetsSent.Value + 1);
        }

        public void NotifyAboutPacketReceived(uint bytes)
        {
            bytesReceived += bytes;
            lastTrafficTime = Now;
            // Any answer restarts the wait, so with 3 packets outstanding the timeout is measured
            // from the latest received packet, not from the oldest send.
            awaitingAnswerSince = Now;
            packetsReceived.Set(packetsReceived.Value + 1);
        }

        /// <summary>
        /// A ping only resets the quiet timer and clears the ping flag; it is not counted as a sent
        /// packet, so it starts no wait for an answer.
        /// </summary>
        public void NotifyAboutPingPacketSent()
        {
            lastTrafficTime = Now;
            timeForPing.Set(false);
        }

        public string GetStatisticInfo()
        {
            return string.Format("sent: {0} packets ({1} bytes), received: {2} packets ({3} bytes), awaited answers: {4}",
                packetsSent.Value, bytesSent, packetsReceived.Value, bytesReceived, AwaitedAnswers);
        }

        private void Update()
        {
            if (!running)
            {
                return;
            }

            // The timeout check comes before the ping check. With secondsWaitBeforeTimeoutEvent at
            // 10, a packet sent at 100 s with no answer raises the timeout on the first frame
            // after 110 s.
            if (AwaitedAnswers > 0 && Now - awaitingAnswerSince > serverConfig.secondsWaitBeforeTimeoutEvent)
            {
                timeoutSymptom.Set(true);
            }
            else if (Now - lastTrafficTime > serverConfig.secondsBetweenPings)
            {
                timeForPing.Set(true);
            }
        }
    }
}
