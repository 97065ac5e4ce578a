/*
 * Wakes the target by handing its MAC address to the wake up service client's WakeUp call.
 */
using System.Windows;
using DeSleeper.Client.WakeOnLanService;

namespace DeSleeper.Client.WakeUp
{
    /// <summary>
    /// Wakes the target by its MAC address.
    /// </summary>
    public class MacAddressWakeUpMethod : WakeUpMethod
    {
        public override string Description
        {
            get { return "By MAC address"; }
        }

        public override void WakeUp(TargetComputer target, WakeUpServiceClient client)
        {
            client.WakeUp(target.MacAddress);
        }

        /// <summary>
        /// Freezable copies, such as the frozen copy AsyncCommand makes, are created through this
        /// method.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new MacAddressWakeUpMethod();
        }
    }
}
