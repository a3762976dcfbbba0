/*
 * Carries the Restart flag of the worker's error notification, which Program prints and a test
 * collects.
 */
namespace Zeus.Logic.Events
{
    public delegate void ZeusErrorEventHandler(object sender, ZeusErrorEvent e);

    public class ZeusErrorEvent
    {
        public ZeusErrorEvent(bool restart)
        {
            Restart = restart;
        }

        public bool Restart { get; }
    }
}
