// Stand-in for the sync server, which cannot be had here. It answers POST <prefix>sync with the
// catalogue file it was started with, as {"Products": [...]}, and appends each body it receives (the
// machine info and the surveys) as one line to its received file.
// Start: SyncServer.exe [prefix, default http://localhost:5080/] [catalogue, default Tagging/Data/products.json]
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace BelbeTra.VendingMachines.Tagging.Stubs
{
    public class SyncServer : IDisposable
    {
        private const string CK_DefaultPrefix = "http://localhost:5080/";
        private const string CK_DefaultCatalogue = "Tagging/Data/products.json";
        private const string CK_ReceivedFile = "received.json";
        private const string CK_SyncPath = "/sync";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _catalogueFile;
        private readonly string _receivedFile;
        private volatile bool _stopped;

        public SyncServer(string prefix, string catalogueFile, string receivedFile)
        {
            _listener.Prefixes.Add(prefix);
            _catalogueFile = catalogueFile;
            _receivedFile = receivedFile;
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (_stopped)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            using (var response = context.Response)
            {
                if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.EndsWith(CK_SyncPath))
                {
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                    return;
                }

                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    File.AppendAllText(_receivedFile, reader.ReadToEnd() + Environment.NewLine);

                var answer = Encoding.UTF8.GetBytes("{\"Products\":" + File.ReadAllText(_catalogueFile) + "}");
                response.ContentType = "application/json";
                response.OutputStream.Write(answer, 0, answer.Length);
            }
        }

        public void Dispose()
        {
            _stopped = true;
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : CK_DefaultPrefix;
            using (var server = new SyncServer(prefix, args.Length > 1 ? args[1] : CK_DefaultCatalogue, CK_ReceivedFile))
            {
                server.Start();
                Console.WriteLine($"Sync server stand-in on {prefix}; Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}
