using System;

namespace Pellarel.Network
{
    /// <summary>
    /// <para>
    /// Utility class for testing the roundtrip of sending a packet, recieving it from the other side and acknowlegding with a reply.
    /// </para>
    /// </summary>
    public class LatencyTester
    {
        private double timePacketSend;
        private float timeLastRoundtrip;
        private NetLatencyObject netLatencyObject;

        /// <summary>
        /// <para>
        /// Basic constructor for utilitiy class
        /// </para>
        /// </summary>
        public LatencyTester()
        { 
        }

        /// <summary>
        /// <para>
        /// Runs latency test.
        /// </para>
        /// </summary>
        public void RunTest()
        {
            // The latency object is created and distributed once, which needs a client Initialize;
            // later runs reuse it.
            if (netLatencyObject == null)
            {
                netLatencyObject = new NetLatencyObject();
                netLatencyObject.ResponseRecieved += new EventHandler(netLatencyObject_ResponseRecieved);

                //Distribute this object to execute the latency test
                DistributionSession.DistributeObject(netLatencyObject);
            }

            Start(GetTime());
        }

        /// <summary>
        /// <para>
        /// Get current time in milliseconds
        /// </para>
        /// </summary>
        /// <returns></returns>
        private double GetTime()
        {
            // Milliseconds since midnight, from 0 up to 86,400,000; 13:00 gives 46,800,000. It
            // fits an int but restarts at midnight, so a test spanning midnight gives a negative
            // roundtrip.
            return DateTime.Now.TimeOfDay.TotalMilliseconds;
        }

        /// <summary>
        /// <para>
        /// Private start method
        /// </para>
        /// </summary>
        /// <param name="time"></param>
        private void Start(double time)
        {
            timePacketSend = time;
            // The write only queues the value; it goes out on the next ClientUpdate, and
            // ResponseRecieved fires when the server's echo is stored, so the roundtrip includes
            // the wait for that flush.
            netLatencyObject.TestLatencyProp = (int)time;
        }

        /// <summary>
        /// <para>
        /// Calculate time diff when Reply is recieved
        /// </para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void netLatencyObject_ResponseRecieved(object sender, EventArgs e)
        {
            timeLastRoundtrip = (float)(GetTime() - timePacketSend);
        }


        /// <summary>
        /// <para>
        /// Get latency from last test
        /// </para>
        /// </summary>
        /// <returns>Latency</returns>
        public float GetLatency()
        {
            // 0 until the first response arrives.
            return timeLastRoundtrip;
        }
    }
}
