// Stands in for the IxvoNo server: command line start, "IxvoNo.Server <port> <data file>".
using System;
using System.Threading;

namespace IxvoNo.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 2 || !int.TryParse(args[0], out port) || port < 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: IxvoNo.Server <port> <data file>   (port 0 picks a free one)");
                return 2;
            }

            ServerHost host = ServerHost.Start(port, args[1], null, Console.Out);
            Console.WriteLine("[server] IxvoNo server stand-in listening on 127.0.0.1:{0}, data {1}, outbox {2}", host.Port, host.DataFile, host.OutboxFolder);

            ManualResetEventSlim quit = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                quit.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => quit.Set();
            quit.Wait();

            host.Stop();
            Console.WriteLine("[server] stopped");
            return 0;
        }
    }
}
