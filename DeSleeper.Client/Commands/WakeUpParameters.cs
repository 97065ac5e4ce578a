using System.Windows;
using DeSleeper.Client.WakeUp;

namespace DeSleeper.Client.Commands
{
    /// <summary>
    /// Command parameter for waking a computer: the destination to wake it from and the target,
    /// as selected on WakeUpPage. The command gets a frozen copy, and with it a frozen copy of
    /// the destination that its worker thread may read.
    /// </summary>
    public class WakeUpParameters : Freezable
    {
        public static readonly DependencyProperty DestinationProperty = DependencyProperty.Register("Destination", typeof (WakeUpDestination), typeof (WakeUpParameters));
        public static readonly DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof (TargetComputer), typeof (WakeUpParameters));

        public WakeUpDestination Destination
        {
            get { return (WakeUpDestination) GetValue(DestinationProperty); }
            set { SetValue(DestinationProperty, value); }
        }

        public TargetComputer Target
        {
            get { return (TargetComputer) GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new WakeUpParameters();
        }
    }
}
