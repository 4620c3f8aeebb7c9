// Stands in for the sign-in and payment services when run by hand:
//   dotnet run --project stubs/Server -- [PORT] [--account EMAIL_OR_PHONE:PASSWORD]... [--sku PRODUCT_ID:PRICE[:NAME]]...
// PORT falls back to BRARONIA_SERVER_PORT, then 5080. Ctrl-C or SIGTERM stops it.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace BraroNia.Stubs.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var server = new ServicesServer();
            int? port = null;
            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                if ((arg == "--account" || arg == "--sku") && i + 1 < args.Length)
                {
                    var value = args[++i];
                    var sep = value.IndexOf(':');
                    if (arg == "--account" && sep > 0)
                    {
                        server.CreateAccount(value.Substring(0, sep), value.Substring(sep + 1));
                    }
                    else if (arg == "--sku" && sep > 0)
                    {
                        var parts = value.Split(':');
                        AddSku(server, parts[0], parts[1], parts.Length > 2 ? parts[2] : parts[0]);
                    }
                    else
                    {
                        Console.Error.WriteLine("bad " + arg + " " + value);
                        return 2;
                    }
                }
                else if (port == null && int.TryParse(arg, out var p))
                {
                    port = p;
                }
                else
                {
                    Console.Error.WriteLine("unknown argument " + arg);
                    return 2;
                }
            }

            if (port == null && int.TryParse(Environment.GetEnvironmentVariable("BRARONIA_SERVER_PORT"), out var fromEnv))
                port = fromEnv;
            server.Start(port ?? 5080);
            Console.WriteLine("[server] listening on " + server.BaseUrl + " with " + server.Accounts.Count + " account(s), " + server.Skus.Count + " SKU(s)");

            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                done.Set();
            };
            using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                context.Cancel = true;
                done.Set();
            });
            done.Wait();
            server.Stop();
            Console.WriteLine("[server] stopped");
            return 0;
        }

        private static void AddSku(ServicesServer server, string productId, string price, string name)
        {
            var sku = server.AddSku(productId, productId, name, int.Parse(price));
            Console.WriteLine("[server] SKU " + sku.Id + " " + name + " " + price + " " + sku.Item_config);
        }
    }
}
