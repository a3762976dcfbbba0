namespace Zeus.Logic.Interfaces
{
    /// <summary>
    /// The caller's service: users, payers and the payer's lock. The library does not implement it.
    /// </summary>
    public interface IPlatnikService
    {
        IUzytkownik GetUzytkownik(string login);
        IPlatnIdent GetPlatnikIdenBySkr(string skr);
        IPlatnIdent GetPlatnikIden(int id);
        void CheckBlokada(int biuroId, string skr, int uzytkownikId);
    }
}
