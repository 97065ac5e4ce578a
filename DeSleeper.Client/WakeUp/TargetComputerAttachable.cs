/*
 * A Freezable base class that holds a TargetComputer and raises PropertyChanged whenever Target is
 * assigned. Concrete subclasses must still implement Freezable's abstract CreateInstanceCore.
 */
using System.ComponentModel;
using System.Windows;

namespace DeSleeper.Client.WakeUp
{
    public abstract class TargetComputerAttachable : Freezable, INotifyPropertyChanged
    {
        private TargetComputer _target;

        public TargetComputer Target
        {
            get
            {
                return _target;
            }
            set
            {
                // Change notification is raised on every assignment, even when the new value
                // equals the old one.
                _target = value;
                OnPropertyChanged("Target");
            }
        }

        public TargetComputerAttachable()
        {
        }

        public TargetComputerAttachable(TargetComputer target)
        {
            // Goes through the setter, but no handler can be attached yet during construction, so
            // no listener hears this event.
            Target = target;
        }

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so the check skips raising it.
            if (PropertyChanged!=null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged Implementation        
    }
}
