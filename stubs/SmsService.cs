// Stand-in for the SMS service that NotificationHelper posts to, which is not reachable here: a
// loopback HttpListener that records each posted message and answers 201, or 400 for a number on
// its Refused list, as the service answers a number it cannot send to. Registered with
// WebRequest.RegisterPrefix for the service's address, it sends each request to the listener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Web;

namespace StandIns
{
    public class SmsMessage
    {
        public string To;
        public string Body;
        public string Authorization;
    }

    public class SmsService : IWebRequestCreate, IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string address;

        public readonly List<SmsMessage> Messages = new List<SmsMessage>();
        public readonly List<string> Refused = new List<string>();

        public SmsService()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            address = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(address);
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        /// <summary>
        /// Any request to the registered address goes to the listener instead.
        /// </summary>
        public WebRequest Create(Uri uri)
        {
            WebRequest request = WebRequest.CreateDefault(new Uri(address + "Messages"));
            request.Proxy = null;
            return request;
        }

        private void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(ar);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return;
            }
            string form;
            using (StreamReader reader = new StreamReader(context.Request.InputStream))
            {
                form = reader.ReadToEnd();
            }
            var fields = HttpUtility.ParseQueryString(form);
            lock (Messages)
            {
                Messages.Add(new SmsMessage { To = fields["To"], Body = fields["Body"], Authorization = context.Request.Headers["Authorization"] });
            }
            context.Response.StatusCode = Refused.Contains(fields["To"]) ? 400 : 201;
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
