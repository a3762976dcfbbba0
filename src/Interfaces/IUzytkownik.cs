/*
 * Exposes only the user ID, which reaches CheckBlokada as its third argument.
 */
namespace Zeus.Logic.Interfaces
{
    public interface IUzytkownik
    {
        int ID { get; }
    }
}
