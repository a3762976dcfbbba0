using System;

namespace Zeus.Logic.Example
{
    /// <summary>
    /// The example worker: logs into the payer, checks its lock, downloads the data from ZUS and
    /// reports what the host's dialogs say.
    /// </summary>
    public class Pracownik : AutoPlatnikCore
    {
        public void Run(int platnikId, DateTime? data)
        {
            dataPowstaniaObow = data;
            StartyCheckPlatnikErrorTask();
            RunCheckFunctions();
            try
            {
                ZalogujDoFirmy(platnikId);
                CheckBlokada(platnikOptions.Platnik.GetPlatnikIden(platnikId).Platnik.NAZWASKR);
                PobierzDaneZus();
                CheckDialogWindow();
                Validate();
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                Exception = ex;
            }
            finally
            {
                Zakoncz();
            }
        }

        /// <summary>
        /// Ends the error watcher and the check threads, which do not look at endProcess.
        /// </summary>
        public void Zakoncz()
        {
            endProcess = true;
            threads.ForEach(t => t.Abort());
            threads.ForEach(t => t.Join());
            threads.Clear();
        }
    }
}
