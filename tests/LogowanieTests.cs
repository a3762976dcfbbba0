/*
 * Drives ZalogujDoFirmy against a scripted payer register. It covers the full login, an already
 * logged-in payer that needs no messages, and a confirmation dialog that never opens.
 */
using System;
using Xunit;

namespace Zeus.Logic.Tests
{
    public class LogowanieTests : HostTest
    {
        // An application child window (3), the payer register opened by F8, which shows the NIP of
        // "ŁÓDŹ BUD" once "ŁÓD" is typed, and the confirmation dialog with "&Tak".
        private const string Rejestr = @"
3 1 0 ""TForm"" ""Okno aplikacji""
10 0 2 ""TfWybierzPlatnika"" ""Rejestr płatników"" closed
11 10 0 ""TPanel"" """"
12 11 0 ""TPanel"" """"
20 0 2 ""#32770"" ""Płatnik"" closed
22 20 0 ""Button"" ""&Tak""
on 2 256 119 open 10
on 10 258 68 text 12 ""7251801126""
on 22 245 * close 20 text 2 ""Płatnik - ŁÓDŹ BUD""
";

        [Fact]
        public void ZalogujDoFirmy_WpisujeLiteryWCp1250IPotwierdza()
        {
            // Typing a space (32) into register 10 opens confirmation dialog 20.
            Host(Rejestr + "on 10 258 32 open 20\n");

            pracownik.ZalogujDoFirmy(2);

            Assert.Contains("Szukam firmy ŁÓDŹBUD", zdarzenia);
            // Traced: WM_CLOSE to window 3, then F8 as WM_KEYDOWN 256/119 to the main form. Next
            // come WM_CHAR 163, 211 and 68 into the register, the cp1250 codes of Ł, Ó and D.
            // Finally a space is posted and "&Tak" is clicked.
            Wyslano("post 3 16 0", "post 2 256 119", "send 10 258 163", "send 10 258 211", "send 10 258 68", "post 10 258 32", "post 22 245 0");
        }

        [Fact]
        public void ZalogujDoFirmy_ZalogowanyNicNieWysyla()
        {
            // Main form 5 already carries the payer's short name in its title, so the worker sends
            // nothing.
            Host(Rejestr + "5 0 1 \"TfMain\" \"Płatnik - ŁÓDŹ BUD\"\n");

            pracownik.ZalogujDoFirmy(2);

            Assert.Empty(Log);
        }

        [Fact]
        public void ZalogujDoFirmy_BezOknaPotwierdzenia()
        {
            Host(Rejestr);

            // Without the space rule, dialog 20 stays closed and login fails.
            var ex = Assert.Throws<Exception>(() => pracownik.ZalogujDoFirmy(2));

            Assert.Equal("Brak okna dialogowego potwierdzającego logowanie płatnika", ex.Message);
        }
    }
}
