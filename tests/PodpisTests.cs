/*
 * Checks the PIN dialogs for CenCert and extra-form signatures: which edit receives the PIN, that
 * an open send wizard stops any input, title matching, and the error when the window is missing.
 */
using System;
using Xunit;

namespace Zeus.Logic.Tests
{
    public class PodpisTests : HostTest
    {
        [Fact]
        public void PodpiszCenCert_PinWDrugimPolu()
        {
            Host(@"
50 0 0 ""#32770"" ""Digital Signature PIN Logon""
51 50 0 ""Edit"" """"
52 50 0 ""Edit"" """"
53 50 0 ""Button"" ""OK""
");

            pracownik.PodpiszCenCert();

            // With two Edit controls, the PIN goes into the second one (52), and then OK is
            // clicked.
            Wyslano("send 52 12 0 1234", "post 53 245 0");
            Assert.DoesNotContain("send 51 12 0 1234", Log);
        }

        [Fact]
        public void PodpiszCenCert_OtwartyKreatorWysylki()
        {
            Host("60 0 2 \"TfKreatorWysylki\" \"Kreator wysyłki\"\n");

            pracownik.PodpiszCenCert();

            // An open "Kreator wysyłki" window means nothing is sent.
            Assert.Empty(Log);
        }

        [Fact]
        public void PodpiszDodForm_TytulBezSpacjiIWielkosciLiter()
        {
            // Set before Host, because Host passes options to Init.
            options.CertDodFormTxt = "podpis formularzadodatkowego";
            Host(@"
70 0 0 ""#32770"" ""Podpis  Formularza Dodatkowego""
71 70 0 ""Edit"" """"
72 70 0 ""Button"" ""OK""
");

            pracownik.PodpiszDodForm(true);

            // Matches "Podpis  Formularza Dodatkowego" although case and spaces differ.
            Wyslano("send 71 12 0 1234", "post 72 245 0");
        }

        [Fact]
        public void PodpiszDodForm_BezOknaPodpisu()
        {
            options.CertDodFormTxt = "Podpis formularza dodatkowego";
            Host("");

            var ex = Assert.Throws<Exception>(() => pracownik.PodpiszDodForm(true));

            // With throwExt true, a missing signature window throws this message.
            Assert.Equal("Brak dodatkowego okna podpisu", ex.Message);
        }
    }
}
