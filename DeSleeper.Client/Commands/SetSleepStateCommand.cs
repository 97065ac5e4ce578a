/*
 * Applies a power scheme as a background command: the parameter must be a PowerScheme, and its
 * Update method does the work.
 */
using DeSleeper.Client.Threading;
using DeSleeper.Library.PowerManagement;

namespace DeSleeper.Client.Commands
{
    public class SetSleepStateCommand : AsyncCommand
    {
        public override string Text
        {
            get { return "Configuration of sleep timer"; }
        }

        protected override void OnExecute(object parameter)
        {
            PowerScheme powerScheme = (PowerScheme) parameter;
            powerScheme.Update();
        }
    }
}
