// Local stand-in service for tries and tests: Server.exe <port> starts all the local services on
// http://127.0.0.1:<port>/ and runs until Enter (or Ctrl-C, or end of input when started in the background).
// Each call served is printed with its request headers, and the request body below them when it has one.
using System;
using System.Threading;

namespace WebServices.Server
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: Server.exe <port>");
                return 2;
            }
            using (var services = new LocalServices(port))
            {
                services.Served += call => Console.WriteLine(call.Method + " " + call.Url.PathAndQuery + " -> " + call.Status + "   "
                    + string.Join("; ", Array.ConvertAll(call.Headers.AllKeys, name => name + ": " + call.Headers[name]))
                    + (call.Body.Length == 0 ? "" : Environment.NewLine + "  " + call.Body));
                services.Start();
                Console.WriteLine("Listening on " + services.BaseUrl + " (Enter or Ctrl-C stops)");
                foreach (var line in services.Describe())
                    Console.WriteLine("  " + line);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                new Thread(() =>
                {
                    // Without a console (started with &), ReadLine returns null at once; then only Ctrl-C/kill stops.
                    if (Console.ReadLine() != null) stop.Set();
                }) { IsBackground = true }.Start();
                stop.WaitOne();
            }
            return 0;
        }
    }
}
