// Stand-in for blat.exe, the command-line mailer, which can't be had here. It takes the options the
// program passes and sends the message, with the file attached as text, through SMTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;

namespace blat
{
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                // Every option is a name followed by its value; -of names a file that holds more,
                // written as on the command line.
                List<string> all = new List<string>(args);
                int optionFile = all.IndexOf("-of");
                if (optionFile >= 0)
                {
                    all.AddRange(File.ReadAllText(all[optionFile + 1]).Split(new[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                }
                Dictionary<string, string> options = new Dictionary<string, string>();
                for (int i = 0; i + 1 < all.Count; i += 2)
                {
                    options[all[i]] = all[i + 1];
                }

                string[] server = options["-server"].Split(':');
                using (SmtpClient client = new SmtpClient(server[0], server.Length > 1 ? int.Parse(server[1]) : 25))
                using (MailMessage message = new MailMessage(options["-f"], options["-t"], options["-s"], options["-body"]))
                {
                    if (options.ContainsKey("-u"))
                    {
                        client.Credentials = new NetworkCredential(options["-u"], options["-pw"]);
                    }
                    message.Attachments.Add(new Attachment(options["-attacht"], "text/plain"));
                    client.Send(message);
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
