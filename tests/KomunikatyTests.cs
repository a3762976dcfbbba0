/*
 * Checks how the worker handles Płatnik's message dialogs. RunCheckFunctions and
 * StartyCheckPlatnikErrorTask find a dialog on background threads, so those tests wait with
 * Czekaj. CheckDialogWindow reports at once. The last test checks the lock arguments.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Zeus.Logic.Tests
{
    public class KomunikatyTests : HostTest
    {
        private static string Dialog(string tekst)
        {
            // Builds dialog 80, owned by main form 2, with a Static text and an OK button 82. A
            // BM_CLICK (245) on 82, with any wParam, closes 80.
            return "80 0 2 \"#32770\" \"Płatnik\"\n81 80 0 \"Static\" \"" + tekst + "\"\n82 80 0 \"Button\" \"OK\"\non 82 245 * close 80\n";
        }

        [Fact]
        public void RunCheckFunctions_NiepoprawnaWartoscUwierzytelniajaca()
        {
            Host(Dialog("Podano niepoprawną wartość uwierzytelniającą. Wprowadź ją ponownie."));

            pracownik.RunCheckFunctions();
            Czekaj(() => pracownik.BladZapisany);

            // Only the first sentence of the dialog text becomes the message. The error is not
            // fatal, and OK is clicked.
            Assert.Equal("Podano niepoprawną wartość uwierzytelniającą.", Assert.Throws<Exception>(() => pracownik.Validate()).Message);
            Assert.False(pracownik.FatalError);
            Wyslano("post 82 245 0");
        }

        [Fact]
        public void RunCheckFunctions_BrakCertyfikatu()
        {
            Host(Dialog("Błąd: Nie znaleziono certyfikatu użytkownika."));

            pracownik.RunCheckFunctions();
            Czekaj(() => pracownik.BladZapisany);

            // The certificate text is turned into the fixed message "Brak certyfikatu" and marks
            // the error fatal.
            Assert.Equal("Brak certyfikatu", Assert.Throws<Exception>(() => pracownik.Validate()).Message);
            Assert.True(pracownik.FatalError);
        }

        [Fact]
        public void StartyCheckPlatnikErrorTask_Restart()
        {
            var restarty = new List<bool>();
            pracownik.ZeusErrorEvent += (s, e) => restarty.Add(e.Restart);
            Host(Dialog("Błąd sprawdzania/tworzenia skrótu wstępnego."));

            pracownik.StartyCheckPlatnikErrorTask();
            Czekaj(() => restarty.Count > 0);

            // Exactly one notification arrives, and it asks for a restart.
            Assert.Equal(new[] { true }, restarty);
        }

        [Fact]
        public void CheckDialogWindow_ZglaszaKomunikatIZamyka()
        {
            // A second Static holding one space leaves the reported text unchanged.
            Host(Dialog("Brak połączenia z serwerem.") + "83 80 0 \"Static\" \" \"\n");

            pracownik.CheckDialogWindow();

            Assert.Equal(new[] { "Błąd: okno dialogowe z komunikatem: Brak połączenia z serwerem." }, zdarzenia);
            Wyslano("post 82 245 0");
        }

        [Fact]
        public void CheckBlokada_PrzekazujeBiuroSkrotIUzytkownika()
        {
            Host("");

            pracownik.CheckBlokada("ŁÓDŹ BUD");

            // The office ID, the short name and user 7, joined by semicolons.
            Assert.Equal(new[] { "1;ŁÓDŹ BUD;7" }, platnicy.Blokady);
        }
    }
}
