/*
 * Drives PobierzDaneZus through the scripted download window. It covers the full path through
 * date, PIN and send, the error when there is neither a value nor a date, and a signature button
 * that stays disabled.
 */
using System;
using System.Linq;
using Xunit;

namespace Zeus.Logic.Tests
{
    public class PobieranieTests : HostTest
    {
        // The download window with an empty value (37) and the date edit (38); "&Podpisz" opens the
        // PIN dialog, whose "&Ok" shows "&Wyślij".
        private const string Pobieranie = @"
30 0 2 ""TFrmPobieranieDanychZUS"" ""Pobieranie danych z ZUS""
31 30 0 ""TPanel"" """"
32 31 0 ""TdxCheckEdit"" ""Oświadczam, że zapoznałem się z""
33 30 0 ""TdxPageControl"" """"
34 33 0 ""TdxTabSheet"" ""Podpis oświadczenia""
35 34 0 ""TPanel"" """"
36 34 0 ""TPanel"" """"
37 36 0 ""TdxMaskEdit"" """" """"
38 36 0 ""TdxDateEdit"" """"
39 30 0 ""TCorelButton"" ""&Podpisz"" disabled
44 30 0 ""TCorelButton"" ""&Wyślij"" closed
40 0 2 ""TFrmDlgNPin"" ""Pobranie danych z ZUS"" closed
41 40 0 ""TPanel"" """"
42 41 0 ""TMaskEdit"" """"
43 40 0 ""TCorelButton"" ""&Ok""
on 39 245 * open 40
on 43 245 * close 40 open 44
";

        [Fact]
        public void PobierzDaneZus_WpisujeDatePinIWysyla()
        {
            // A WM_LBUTTONUP (514) on checkbox 32 enables the "&Podpisz" button.
            Host(Pobieranie + "on 32 514 * enable 39\n");
            pracownik.Data = new DateTime(2021, 3, 7);

            pracownik.PobierzDaneZus();

            // Each WM_CHAR to date edit 38 carries one character code. Substring(12) drops the
            // 12-character prefix "send 38 258 ".
            var data = Log.Where(l => l.StartsWith("send 38 258 ")).Select(l => (char)int.Parse(l.Substring(12)));
            // 7 March 2021 is typed as day, month and year digits: "07032021".
            Assert.Equal("07032021", string.Concat(data));
            // The PIN from options goes into 42 by WM_SETTEXT (12). Then "&Wyślij", shown after
            // "&Ok", is clicked.
            Wyslano("send 42 12 0 1234", "post 44 245 0");
        }

        [Fact]
        public void PobierzDaneZus_BezWartosciIDaty()
        {
            Host(Pobieranie);

            var ex = Assert.Throws<Exception>(() => pracownik.PobierzDaneZus());

            // An empty value in 37 and no date throw, and window 30 receives WM_CLOSE (16).
            Assert.Equal("Brak danych w oknie Pobierania danych z ZUS", ex.Message);
            Wyslano("post 30 16 0");
        }

        [Fact]
        public void PobierzDaneZus_NieaktywnyPrzyciskPodpisu()
        {
            // Value "01.02.2020" is given to 37. There is no enable rule, so "&Podpisz" stays
            // disabled.
            Host(Pobieranie.Replace(@"""TdxMaskEdit"" """" """"", @"""TdxMaskEdit"" """" ""01.02.2020"""));

            pracownik.PobierzDaneZus();

            // PobierzDaneZus returns normally; the recorded error comes out of Validate.
            Assert.Equal("Przycisk podpisu jest nieaktywny.", Assert.Throws<Exception>(() => pracownik.Validate()).Message);
            // A space keydown (256/32) goes to the checkbox, then window 30 is closed. No date is
            // typed because Data was not set.
            Wyslano("post 32 256 32", "post 30 16 0");
            Assert.DoesNotContain(Log, l => l.StartsWith("send 38 "));
        }
    }
}
