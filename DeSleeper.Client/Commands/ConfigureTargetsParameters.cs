/*
 * Holds the options for configuring targets as WPF dependency properties on a Freezable, so they
 * can be bound from XAML and then cloned or frozen. The target list arrives as one string. Targets
 * parses it into an InstallTargets on first read and caches the result, and the TargetsString
 * change callback drops that cache so the next read parses again. The configure command reads the
 * nullable timeouts and the two flags to decide what to run.
 */
using System;
using System.Windows;
using DeSleeper.Client.Installation;

namespace DeSleeper.Client.Commands
{
    class ConfigureTargetsParameters : Freezable
    {
        /// <summary>
        /// Only this property registers a change callback, because only it feeds the cached Targets
        /// value.
        /// </summary>
        public static readonly DependencyProperty TargetsStringProperty = DependencyProperty.Register("TargetsString", typeof (string), typeof (ConfigureTargetsParameters), new PropertyMetadata(TargetsStringChanged));
        public static readonly DependencyProperty EnableWakeOnLanProperty = DependencyProperty.Register("EnableWakeOnLan", typeof (bool), typeof (ConfigureTargetsParameters));
        public static readonly DependencyProperty ConfigurePowerSettingsProperty = DependencyProperty.Register("ConfigurePowerSettings", typeof (bool), typeof (ConfigureTargetsParameters));

        /// <summary>
        /// A null timeout means that setting is left out of the command line; the two bool flags
        /// default to false.
        /// </summary>
        public static readonly DependencyProperty MaximumHardDriveTimeoutProperty = DependencyProperty.Register("MaximumHardDriveTimeout", typeof (TimeSpan?), typeof (ConfigureTargetsParameters));
        public static readonly DependencyProperty MaximumIdleTimeoutProperty = DependencyProperty.Register("MaximumIdleTimeout", typeof (TimeSpan?), typeof (ConfigureTargetsParameters));
        public static readonly DependencyProperty MaximumVideoTimeoutProperty = DependencyProperty.Register("MaximumVideoTimeout", typeof (TimeSpan?), typeof (ConfigureTargetsParameters));

        /// <summary>
        /// Cache for Targets. It is a plain field rather than a dependency property, so a clone
        /// starts with it empty and rebuilds it from the copied TargetsString.
        /// </summary>
        private InstallTargets _targets;

        /// <summary>
        /// Gets or sets the TargetsString
        /// </summary>
        public string TargetsString
        {
            get { return (string) GetValue(TargetsStringProperty); }
            set { SetValue(TargetsStringProperty, value); }
        }

        private static void TargetsStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by every instance, so the sender is cast back to
            // reach this instance's cache.
            ConfigureTargetsParameters parameters = d as ConfigureTargetsParameters;
            if(parameters != null)
            {
                parameters._targets = null;
            }
        }

        public InstallTargets Targets
        {
            get
            {
                // Parsed lazily, so a series of TargetsString changes costs only one parse, at the
                // next read; writing a plain field also works on a frozen instance, where SetValue
                // would throw.
                if(_targets == null)
                {
                    _targets = new InstallTargets(TargetsString);
                }

                return _targets;
            }
        }

        /// <summary>
        /// Gets or sets the EnableWakeOnLan
        /// </summary>
        public bool EnableWakeOnLan
        {
            get { return (bool) GetValue(EnableWakeOnLanProperty); }
            set { SetValue(EnableWakeOnLanProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ConfigurePowerSettings
        /// </summary>
        public bool ConfigurePowerSettings
        {
            get { return (bool) GetValue(ConfigurePowerSettingsProperty); }
            set { SetValue(ConfigurePowerSettingsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the MaximumHardDriveTimeout
        /// </summary>
        public TimeSpan? MaximumHardDriveTimeout
        {
            get { return (TimeSpan?) GetValue(MaximumHardDriveTimeoutProperty); }
            set { SetValue(MaximumHardDriveTimeoutProperty, value); }
        }

        /// <summary>
        /// Gets or sets the MaximumIdleTimeout
        /// </summary>
        public TimeSpan? MaximumIdleTimeout
        {
            get { return (TimeSpan?) GetValue(MaximumIdleTimeoutProperty); }
            set { SetValue(MaximumIdleTimeoutProperty, value); }
        }

        /// <summary>
        /// Gets or sets the MaximumVideoTimeout
        /// </summary>
        public TimeSpan? MaximumVideoTimeout
        {
            get { return (TimeSpan?) GetValue(MaximumVideoTimeoutProperty); }
            set { SetValue(MaximumVideoTimeoutProperty, value); }
        }

        /// <summary>
        /// Freezable calls this to create the empty instance that Clone then fills with the copied
        /// property values.
        /// </summary>
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new ConfigureTargetsParameters();
        }
    }
}
