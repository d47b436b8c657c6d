// Stand-in for the maker's update service, which can't be had here. The program's WebClient asks it
// GET <address>?opcode=<UpdateOpcode>&productCode=<product code> and reads the body of the answer as
// the latest version of that software or firmware, in plain text (e.g. "1.4.0.0"); 404 means it
// knows no release of it. This protocol is not the real service's: it is the plainest one that fits
// the callers (WebClient.CheckUpdate is given the opcode, the current version and the product code;
// UpdatesAvailable hands back the opcode and the newer version), invented for this stand-in.
// It answers from the releases it is given, each as "<opcode>/<product code>=<version>".
//
// usage: mono UpdateService.exe <address, e.g. http://localhost:18642/update/> <release>...
//        e.g. BIT_DRIVE_SOFTWARE/bitDrive.windows=1.1.0.0; it runs until Enter is pressed.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace UpdateService
{
    public sealed class UpdateService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly IDictionary<string, Version> releases;

        /// <summary>
        /// The address WebClient is pointed at.
        /// </summary>
        public string Address { get; private set; }

        public UpdateService(string address, IDictionary<string, Version> releases)
        {
            this.releases = releases;
            Address = address;
            listener.Prefixes.Add(address);
            listener.Start();
            listener.BeginGetContext(Answer, null);
        }

        /// <summary>
        /// On a free port of the loopback address.
        /// </summary>
        public UpdateService(IDictionary<string, Version> releases) : this("http://127.0.0.1:" + FreePort() + "/update/", releases)
        {
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Answer(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(Answer, null);
            }
            catch (Exception)
            {
                return; // stopped
            }

            string key = context.Request.QueryString["opcode"] + "/" + context.Request.QueryString["productCode"];
            Version latest;
            if (releases.TryGetValue(key, out latest))
            {
                byte[] body = Encoding.UTF8.GetBytes(latest.ToString());
                context.Response.ContentType = "text/plain";
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            Dictionary<string, Version> releases = new Dictionary<string, Version>();
            for (int i = 1; i < args.Length; i++)
            {
                string[] release = args[i].Split('=');
                releases[release[0]] = Version.Parse(release[1]);
            }
            using (new UpdateService(args[0], releases))
            {
                Console.WriteLine("Update service at " + args[0] + "; Enter ends it.");
                Console.ReadLine();
            }
        }
    }
}
