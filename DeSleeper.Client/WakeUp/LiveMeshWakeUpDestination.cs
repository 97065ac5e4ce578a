/*
 * A wake-up destination type built on cloud settings, registered as its own Freezable so it can be
 * cloned and given an Id.
 */
using System;
using System.Windows;
using DeSleeper.Library;
using NLog;

namespace DeSleeper.Client.WakeUp
{
    class LiveMeshWakeUpDestination : WakeUpDestination
    {
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new LiveMeshWakeUpDestination();
        }

        public override void WakeUp(TargetComputer targetComputer)
        {
        }

        private CloudSettings _settings = new CloudSettings();

        public override string Description
        {
            // The description includes the user ID from the CloudSettings instance created along
            // with this object.
            get { return String.Format("Wake up a machine using LiveID {0}", _settings.UserID); }
        }

        /// <summary>
        /// Each destination class registers its own Id property under its own owner type.
        /// </summary>
        public static readonly DependencyProperty IdProperty = DependencyProperty.Register("Id", typeof(string), typeof(LiveMeshWakeUpDestination));

        public override string Id
        {
            get { return (string) GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }
    }
}
