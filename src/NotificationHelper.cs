using System;
using System.Text;
using System.Net;
using System.IO;
using System.Net.Mail;

namespace iTor11QALibrary
{
    /// <summary>
    /// 
    /// This class contains API for sending notifications to target devices.
    /// 
    /// Twilio has been used as a(n) AIP provider for sending SMS as well as for sending WhatsApp Message.
    /// 
    /// The code has been developed by referencing the twillio web site.
    /// 
    /// </summary>
    public class NotificationHelper
    {
        static string smsNumbers = "+6500000001, +6500000002, +6500000003";
        static string emails = "qa-reporting@mail.example";
       
        public static bool NotifyUsersOfFailureViaSMS(string smsMsg)
        {
            // Numbers are comma-separated and trimmed. The result is true only if every send
            // reports success.
            string[] numbers = smsNumbers.Split(',');
            bool retStatus = true;

            foreach (string to in numbers)
            {
                try
                {
                    retStatus &= sendSMSNotification(to.Trim(), smsMsg);
                }
                catch (WebException)
                {
                    // This number failed; the others are still sent.
                    retStatus = false;
                }
            }

            return retStatus;
        }

        public static bool NotifyUsersOfFailureViaEmail(string emailSubject, string emailMsg)
        {

            string[] ids = emails.Split(',');

            // Construct from and to addresses
            MailAddress from = new MailAddress("noreply@mail.example", "noreply@mail");
            // The first address is the primary recipient, and the loop below adds the rest.
            MailAddress to = new MailAddress(ids[0].Trim()); // Always list 1st email address

            // A send failure returns false.
            try
            {
                //Configure the client:
                SmtpClient client = new SmtpClient();
                client.Host = "smtp.gmail.com";
                client.Port = 587;
                // Create the credentials:
                System.Net.NetworkCredential credentials = new System.Net.NetworkCredential(from.Address, "SMTP_PASSWORD");

                client.EnableSsl = true;
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                client.UseDefaultCredentials = false;
                client.Credentials = credentials;
                MailMessage mail = new MailMessage(from, to);


                mail.Subject = emailSubject;
                mail.Body = emailMsg;

                // Add other recipients if they are available
                for (int i = 1; i < ids.Length; i++)
                {
                    mail.To.Add(ids[i].Trim());
                }


                client.Send(mail);
            }
            catch
            {
                return false;
            }

            return true;
        }


        private static void SetBasicAuthHeader(WebRequest req, String userName, String userPassword)
        {
            string authInfo = userName + ":" + userPassword;
            // The user:password pair is Base64-encoded for HTTP Basic authentication.
            authInfo = System.Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
            req.Headers["Authorization"] = "Basic " + authInfo;
        }

        private static bool sendSMSNotification(string to, string body)
        {
            // The body is cut to one 160-character SMS segment.
            if (body.Length > 160)
                body = body.Substring(0, 160);

            System.Uri address = new System.Uri("https://api.twilio.com/2010-04-01/Accounts/TWILIO_ACCOUNT_SID/SMS/Messages");
            string postData = string.Format("From={0}&To={1}&Body={2}", System.Web.HttpUtility.UrlEncode("+15550000000"), System.Web.HttpUtility.UrlEncode(to), System.Web.HttpUtility.UrlEncode(body));

            if (address.Scheme == Uri.UriSchemeHttps)
            {
                var req = (HttpWebRequest)WebRequest.Create(address);
                req.Method = "POST";
                SetBasicAuthHeader(req, "TWILIO_ACCOUNT_SID", "TWILIO_AUTH_TOKEN");
                // ContentLength counts characters, which equals the byte count only because URL
                // encoding leaves ASCII.
                req.ContentLength = postData.Length;
                req.ContentType = "application/x-www-form-urlencoded";
                StreamWriter streamWriter = new StreamWriter(req.GetRequestStream());
                streamWriter.Write(postData);
                streamWriter.Close();

                HttpWebResponse response;
                // A non-success HTTP status makes GetResponse throw. That exception is not caught
                // here; NotifyUsersOfFailureViaSMS counts it as a failed send.
                response = (HttpWebResponse)req.GetResponse();


                StreamReader sr = new StreamReader(response.GetResponseStream());
#pragma warning disable 168
                string resut = sr.ReadToEnd();
#pragma warning restore 168
                response.Close();
            }

            return true;

        } // End of SMS notificaiton

    } // End of class


}
