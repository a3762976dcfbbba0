/*
 * Command-line entry of the example. It builds PlatnikOptions from the arguments, hands them to
 * Pracownik.Init and runs one payer. The worker's Error becomes the exit code: 0 when done, 1 on
 * error and 2 for too few arguments.
 */
using System;
using System.Globalization;
using System.Linq;
using Zeus.Logic.Items;

namespace Zeus.Logic.Example
{
    public static class Program
    {
        private const string Uzycie = "Example.exe <plik płatników> <ID płatnika> <PIN> <data yyyy-MM-dd|-> <login> [dodform <tytuł okna podpisu>] [cencert]";

        public static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine(Uzycie);
                return 2;
            }

            var platnicy = new PlatnicyZPliku(args[0]);
            // The search starts at index 5, so the optional words count only after the five
            // required ones, and a found index is always above 0. The signature window title is
            // the next argument, and args[dodForm + 1] throws when "dodform" is last.
            int dodForm = Array.IndexOf(args, "dodform", 5);
            var options = new PlatnikOptions
            {
                Platnik = platnicy,
                MainFirma = platnicy.Biuro,
                Pin = args[2],
                Login = args[4],
                MainWindowHandle = User32Ext.FindWindow("TApplication", "Płatnik"),
                CertDodForm = dodForm > 0,
                CertDodFormTxt = dodForm > 0 ? args[dodForm + 1] : string.Empty,
                CenCertNowy = args.Skip(5).Contains("cencert")
            };
            // "-" means no date. Otherwise the date must be exactly like "2021-03-07", or
            // ParseExact throws FormatException.
            DateTime? data = args[3] == "-" ? (DateTime?)null : DateTime.ParseExact(args[3], "yyyy-MM-dd", CultureInfo.InvariantCulture);

            var pracownik = new Pracownik();
            pracownik.ZeusEvent += (s, e) => Console.WriteLine(e.Msg);
            pracownik.ZeusErrorEvent += (s, e) => Console.WriteLine("ZeusErrorEvent: restart " + e.Restart);
            // The handlers are attached before Init and Run so that messages from the start are
            // printed too.
            pracownik.Init(options);
            pracownik.Run(int.Parse(args[1]), data);

            Console.WriteLine("FatalError: " + pracownik.FatalError);
            // Run catches every exception into Error, so failures arrive here instead of ending
            // Main.
            if (pracownik.Error.Length > 0)
            {
                Console.WriteLine("Błąd: " + pracownik.Error);
                return 1;
            }

            Console.WriteLine("Gotowe");
            return 0;
        }
    }
}
