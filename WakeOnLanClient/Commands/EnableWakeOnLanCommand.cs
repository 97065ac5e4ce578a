/*
 * Toggles Wake-on-LAN on the network adapter passed as the command parameter, and supplies the
 * Text that pages show in their progress, success and error messages.
 */
using System;
using WakeOnLanClient.Threading;
using WakeOnLan;

namespace WakeOnLanClient.Commands
{
    public class EnableWakeOnLanCommand : AsyncCommand
    {
        public override string Text
        {
            get { return "Configuration of Wake-On-Lan setting for network adapter"; }
        }
        protected override void OnExecute(object parameter)
        {
            var networkAdapter = parameter as WakeOnLanNetworkInterface;

            if (networkAdapter == null)
            {
                throw new ArgumentException("EnableWakeOnLanCommand requires WakeOnLanNetworkInterface", "parameter");
            }

            // The adapter's current enabled state decides the direction, so each execution flips
            // it.
            if (networkAdapter.WakeOnLanConfiguration.WakeOnLanEnabled.IsEnabled)
            {
                networkAdapter.DisableWakeOnLan();
            }
            else
            {
                networkAdapter.EnableWakeOnLan();
            }
        }
    }
}
