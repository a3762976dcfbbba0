/*
 * Checks the window helpers: listing windows together with their children, matching titles,
 * finding an edit by its label, finding a control by class and title, and clicking a button. The
 * last test checks the error when the main window's owned windows cannot be found.
 */
using System;
using Xunit;

namespace Zeus.Logic.Tests
{
    public class OknaTests : HostTest
    {
        [Fact]
        public void GetWindows_ZOknamiPotomnymi()
        {
            Host("30 0 2 \"TFrmPobieranieDanychZUS\" \"Pobieranie danych z ZUS\"\n31 30 0 \"TPanel\" \"\"\n");

            var okna = pracownik.GetWindows();

            Assert.Contains((IntPtr)30, okna.ToArray());
            Assert.Contains((IntPtr)31, okna.ToArray());
            // Case and spaces are ignored, so "POBIERANIE DANYCHZ zus" matches window 30, which is
            // owned by main form 2.
            Assert.Equal((IntPtr)30, pracownik.FindChildWindowByTitle((IntPtr)2, "POBIERANIE DANYCHZ zus", 1));
        }

        [Fact]
        public void Kontrolki_PoEtykiecieKlasieITytule()
        {
            Host("90 0 2 \"TForm\" \"Dane\"\n91 90 0 \"TLabel\" \"NIP\"\n92 90 0 \"TEdit\" \"\"\n93 90 0 \"TButton\" \"Zapisz\"\n");

            // Returns 92, the edit listed right after the label 91 among the children of 90.
            Assert.Equal((IntPtr)92, pracownik.GetTextEdit("NIP", (IntPtr)90));
            Assert.Equal((IntPtr)93, pracownik.GetChildsByClassAndTitle((IntPtr)90, "TButton", "Zapisz"));
            pracownik.FindButtonAndClick((IntPtr)90, "Zapisz", 1);
            Wyslano("post 93 245 0");
        }

        [Fact]
        public void GetOwnerWindows_BezUchwytuGlownegoOkna()
        {
            Host("");

            var ex = Assert.Throws<Exception>(() => pracownik.GetOwnerWindows(true));

            // With only windows 1 and 2 in the host, the call fails with this message.
            Assert.Equal("Brak uchwytu do głównego onka programu", ex.Message);
        }
    }
}
