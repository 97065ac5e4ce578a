using System;
using DeSleeper.Client.Properties;
using DeSleeper.Client.Threading;
using DeSleeper.Client.ViewModel;

namespace DeSleeper.Client.Commands
{
    /// <summary>
    /// Writes to the adapter the wake-on-LAN choice that SystemPage's check box has just set: on
    /// turns wake-on-LAN and magic-packet-only on, off turns both off.
    /// </summary>
    public class EnableWakeOnLanCommand : AsyncCommand
    {
        public override string Text
        {
            get { return Resources.EnableWakeOnLanCommandName; }
        }

        protected override void OnExecute(object parameter)
        {
            var networkAdapter = parameter as NetworkInterfaceViewModel;
            if (networkAdapter == null)
            {
                throw new ArgumentException(Resources.ErrorRequiresNetworkInterface, "parameter");
            }

            if (networkAdapter.WakeOnLanEnabled)
            {
                networkAdapter.NetworkInterface.EnableWakeOnLan();
            }
            else
            {
                networkAdapter.NetworkInterface.DisableWakeOnLan();
            }
        }
    }
}
