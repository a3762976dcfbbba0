/*
 * Read-only view of a payer and its NIP, as IPlatnikService returns it.
 */
using Zeus.Logic.Items;

namespace Zeus.Logic.Interfaces
{
    public interface IPlatnIdent
    {
        Platnik Platnik { get; }
        string Nip { get; }
    }
}
