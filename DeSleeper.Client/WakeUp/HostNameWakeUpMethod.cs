using System.Windows;
using DeSleeper.Client.WakeOnLanService;

namespace DeSleeper.Client.WakeUp
{
    /// <summary>
    /// Wakes the target by its host name, which the service resolves.
    /// </summary>
    public class HostNameWakeUpMethod : WakeUpMethod
    {
        public override string Description
        {
            get { return "By host name"; }
        }

        public override void WakeUp(TargetComputer target, WakeUpServiceClient client)
        {
            client.WakeUpByHostName(target.HostName);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new HostNameWakeUpMethod();
        }
    }
}
