// Stand-in for PELVITOLib, the product maker's own library, which can't be had here.
// It keeps only the members the site calls: the online results server's connection, the master sign-in
// (which always refuses), a reversible cipher of its own, the mail client and the WDSF client.
using System;
using System.Configuration;
using System.Data.Odbc;
using System.Net.Mail;
using System.Text;

namespace PELVITOLib
{
    public static class PELVITOLogin
    {
        /// <summary>ODBC connection to the online results server; web.config's "OnlineConnection" names it.</summary>
        public static OdbcConnection conOnline()
        {
            return new OdbcConnection(ConfigurationManager.AppSettings["OnlineConnection"]);
        }

        /// <summary>The maker's master sign-in service is not rebuilt: every master login is refused.</summary>
        public static bool fMasterLogin(string szUser, string szPassword)
        {
            return false;
        }

        /// <summary>A WDSF client of the local store that web.config's "WdsfStore" names.</summary>
        public static Wdsf.Api.Client.Client WDSFClient()
        {
            return new Wdsf.Api.Client.Client(ConfigurationManager.AppSettings["WdsfUser"],
                ConfigurationManager.AppSettings["WdsfPassword"], Wdsf.Api.Client.WdsfEndpoint.Demo);
        }
    }

    /// <summary>A reversible cipher of this stand-in's own: letters and digits turn by the key inside their
    /// own range, so the result stays plain text that is safe inside SQL quotes.</summary>
    public static class PELVITOEncrypt
    {
        public static string Encrypt(string szText, int iKey)
        {
            return Turn(szText, iKey);
        }

        public static string Decrypt(string szText, int iKey)
        {
            return Turn(szText, -iKey);
        }

        static string Turn(string szText, int iKey)
        {
            StringBuilder sb = new StringBuilder(szText ?? "");
            for (int i = 0; i < sb.Length; i++)
            {
                char ch = sb[i];
                if (ch >= 'a' && ch <= 'z') sb[i] = Shift(ch, 'a', 26, iKey);
                else if (ch >= 'A' && ch <= 'Z') sb[i] = Shift(ch, 'A', 26, iKey);
                else if (ch >= '0' && ch <= '9') sb[i] = Shift(ch, '0', 10, iKey);
            }
            return sb.ToString();
        }

        static char Shift(char ch, char chBase, int cRange, int iKey)
        {
            return (char)(chBase + (((ch - chBase + iKey) % cRange) + cRange) % cRange);
        }
    }

    public static class PELVITOMail
    {
        /// <summary>An SmtpClient that writes each message into the pickup folder that web.config's
        /// "MailPickup" names (under the site's folder), so sent mail can be read there.</summary>
        public static SmtpClient GetClientGMail()
        {
            string szDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationManager.AppSettings["MailPickup"]);
            System.IO.Directory.CreateDirectory(szDir);
            SmtpClient client = new SmtpClient("localhost");
            client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
            client.PickupDirectoryLocation = szDir;
            return client;
        }
    }
}
