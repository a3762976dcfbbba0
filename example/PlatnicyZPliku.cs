/*
 * Loads the payers once, in the constructor, and answers every IPlatnikService lookup from that
 * list in memory. Program and the tests take MainFirma from Biuro. Lock checks are only recorded
 * in Blokady and written to the console, so a test can read exactly what the worker passed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zeus.Logic.Interfaces;
using Zeus.Logic.Items;

namespace Zeus.Logic.Example
{
    public class Uzytkownik : IUzytkownik
    {
        public int ID { get; set; }
        public string Login { get; set; }
    }

    public class PlatnIdent : IPlatnIdent
    {
        public Platnik Platnik { get; set; }
        public string Nip { get; set; }
    }

    /// <summary>
    /// The caller's service of the example: payers from a text file, a line "ID;NAZWASKR;NIP" each.
    /// The first payer is the office. Every login is the user of the given ID.
    /// </summary>
    public class PlatnicyZPliku : IPlatnikService
    {
        private readonly List<PlatnIdent> platnicy;
        private readonly int uzytkownikId;

        public PlatnicyZPliku(string path, int uzytkownikId = 1)
        {
            this.uzytkownikId = uzytkownikId;
            // Blank or whitespace-only lines are skipped. Every other line needs at least three
            // fields, and extra fields are ignored. A non-numeric ID makes int.Parse throw, and a
            // line with fewer fields throws IndexOutOfRangeException.
            platnicy = File.ReadAllLines(path)
                .Where(l => l.Trim().Length > 0)
                .Select(l => l.Split(';'))
                .Select(p => new PlatnIdent { Platnik = new Platnik { ID = int.Parse(p[0]), NAZWASKR = p[1] }, Nip = p[2] })
                .ToList();
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when the file had no payer lines.
        /// </summary>
        public string Biuro => platnicy[0].Platnik.NAZWASKR;

        public List<string> Blokady { get; } = new List<string>();

        public IUzytkownik GetUzytkownik(string login)
        {
            // The login is not checked, and each call builds a new user with the ID given to the
            // constructor.
            return new Uzytkownik { ID = uzytkownikId, Login = login };
        }

        public IPlatnIdent GetPlatnikIdenBySkr(string skr)
        {
            // First throws InvalidOperationException when no short name matches. With duplicates,
            // the earliest line wins. The comparison is exact and case-sensitive.
            return platnicy.First(p => p.Platnik.NAZWASKR == skr);
        }

        public IPlatnIdent GetPlatnikIden(int id)
        {
            return platnicy.First(p => p.Platnik.ID == id);
        }

        public void CheckBlokada(int biuroId, string skr, int uzytkownikId)
        {
            // For example, (1, "ŁÓDŹ BUD", 7) is stored as "1;ŁÓDŹ BUD;7".
            var blokada = biuroId + ";" + skr + ";" + uzytkownikId;
            Blokady.Add(blokada);
            Console.WriteLine("CheckBlokada " + blokada);
        }
    }
}
