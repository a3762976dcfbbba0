/*
 * Immutable text of a ZeusEvent notification; Program prints Msg and the tests collect it.
 */
namespace Zeus.Logic.Events
{
    public delegate void ZeusEventHandler(object sender, ZeusEvent e);

    public class ZeusEvent
    {
        public ZeusEvent(string msg)
        {
            Msg = msg;
        }

        public string Msg { get; }
    }
}
