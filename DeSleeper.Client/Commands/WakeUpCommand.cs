using DeSleeper.Client.Properties;
using DeSleeper.Client.Threading;

namespace DeSleeper.Client.Commands
{
    /// <summary>
    /// Wakes the selected target from the selected destination, by the target's wake up method.
    /// </summary>
    public class WakeUpCommand : AsyncCommand
    {
        public override string Text
        {
            get { return Resources.WakeUpCommandName; }
        }

        protected override void OnExecute(object parameter)
        {
            WakeUpParameters wakeUpParameters = (WakeUpParameters) parameter;
            wakeUpParameters.Destination.WakeUp(wakeUpParameters.Target);
        }

        /// <summary>
        /// A destination, a target and the target's method must be chosen first.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            WakeUpParameters wakeUpParameters = parameter as WakeUpParameters;
            return base.CanExecute(parameter) && wakeUpParameters != null &&
                   wakeUpParameters.Destination != null && wakeUpParameters.Target != null &&
                   wakeUpParameters.Target.WakeUpMethod != null;
        }
    }
}
