using System.Collections.Generic;
using DeSleeper.Client.WakeOnLanService;

namespace DeSleeper.Client.WakeUp
{
    /// <summary>
    /// A computer to wake: its MAC address and host name, and the method that sends one of them.
    /// </summary>
    public class TargetComputer
    {
        /// <summary>
        /// The targets that the wake up page lists.
        /// </summary>
        public static readonly List<TargetComputer> All = new List<TargetComputer>();

        public string Description { get; set; }

        public string MacAddress { get; set; }

        public string HostName { get; set; }

        public WakeUpMethod WakeUpMethod { get; set; }

        /// <summary>
        /// Asks the service behind the client to wake this computer, by its wake up method.
        /// </summary>
        public void WakeUp(WakeUpServiceClient client)
        {
            WakeUpMethod.WakeUp(this, client);
        }
    }
}
