/*
 * Holds one timeout's AC and DC limits, both starting at one default.
 */
using System;

namespace DeSleeper.XPowerCfg
{
    public class PowerTimeout
    {
        public PowerTimeout(TimeSpan defaultValue)
        {
            Ac = Dc = defaultValue;
        }
        public TimeSpan Ac { get; set; }

        public TimeSpan Dc { get; set; }
    }
}
