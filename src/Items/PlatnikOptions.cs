/*
 * Settings handed to the worker's Init: the caller's service, the login and PIN, the office name,
 * the handle of Płatnik's application window, and whether the extra-form and CenCert signatures
 * are used.
 */
using System;
using Zeus.Logic.Interfaces;

namespace Zeus.Logic.Items
{
    public class PlatnikOptions
    {
        public IPlatnikService Platnik { get; set; }
        public string Login { get; set; }
        public string MainFirma { get; set; }
        public IntPtr MainWindowHandle { get; set; }
        public string Pin { get; set; }
        public bool CertDodForm { get; set; }
        public string CertDodFormTxt { get; set; }
        public bool CenCertNowy { get; set; }
    }
}
