using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DeSleeper.Client.WakeUp
{
    /// <summary>
    /// Where a wake up request is sent from, and the wake up methods it offers.
    /// </summary>
    public abstract class WakeUpDestination : Freezable
    {
        /// <summary>
        /// The destinations that the wake up page lists.
        /// </summary>
        public static readonly List<WakeUpDestination> All = new List<WakeUpDestination>();

        public abstract string Description { get; }

        public abstract string Id { get; set; }

        /// <summary>
        /// The methods this destination offers; none unless a destination names them.
        /// </summary>
        protected virtual IEnumerable<WakeUpMethod> InnerMethods
        {
            get { return Enumerable.Empty<WakeUpMethod>(); }
        }

        /// <summary>
        /// The method list that the wake up page shows for this destination.
        /// </summary>
        public IEnumerable<WakeUpMethod> Methods
        {
            get { return InnerMethods; }
        }

        public abstract void WakeUp(TargetComputer targetComputer);
    }
}
