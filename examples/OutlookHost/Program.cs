using System;
using System.IO;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using Talverio.Extensions.Outlook;

namespace OutlookHost
{
    /// <summary>
    /// Plays Outlook's part for the add-in: loads it, sends one HTML mail with the files named on
    /// the command line as attachments, and unloads it. Runs on Windows, with the app running and
    /// signed in: OutlookHost.exe FILE [FILE ...]
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: OutlookHost.exe FILE [FILE ...]");
                return 2;
            }

            var outlook = new Application();
            var addin = new Addin();
            addin.OnConnection(outlook);
            addin.OnStartupComplete();
            Console.WriteLine(addin.GetCustomUI("Microsoft.Outlook.Mail.Compose"));

            var mail = new MailItem();
            mail.BodyFormat = OlBodyFormat.olFormatHTML;
            mail.HTMLBody = "<html><body><p>Hello</p></body></html>";
            foreach (string file in args)
            {
                mail.Attachments.Add(Path.GetFileName(file), File.ReadAllBytes(file));
            }

            bool cancelled = outlook.RaiseItemSend(mail);
            Console.WriteLine("Send cancelled: {0}", cancelled);
            Console.WriteLine(mail.HTMLBody);
            Console.WriteLine("Attachments left: {0}", mail.Attachments.Count);

            addin.OnDisconnection();
            return 0;
        }
    }
}
