using DeSleeper.Client.WakeOnLanService;

namespace DeSleeper.Client.WakeUp
{
    /// <summary>
    /// How a target is named to the wake up service: each method calls one service operation.
    /// </summary>
    public abstract class WakeUpMethod : TargetComputerAttachable
    {
        public abstract string Description { get; }

        public abstract void WakeUp(TargetComputer target, WakeUpServiceClient client);
    }
}
