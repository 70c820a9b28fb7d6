// Stand-in for the book services: a console program answering the Bookshelf's service calls on 127.0.0.1.
// Usage: Bookshelf.Server --port 8080 --downloads <folder> [--app-version 7.6.5] [--app-url <installer url>] [--asset-built <date>]
using System;
using System.Collections.Generic;

namespace Bookshelf.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }

            int port;
            string downloads;
            if (!options.TryGetValue("downloads", out downloads) || !options.ContainsKey("port") || !int.TryParse(options["port"], out port))
            {
                Console.Error.WriteLine("usage: Bookshelf.Server --port <port> --downloads <folder> [--app-version <v>] [--app-url <url>] [--asset-built <date>]");
                return 2;
            }

            string appVersion;
            string appURL;
            string assetBuilt;
            options.TryGetValue("app-version", out appVersion);
            options.TryGetValue("app-url", out appURL);
            options.TryGetValue("asset-built", out assetBuilt);

            using (var services = new BookServices(port, downloads, appVersion, appURL, assetBuilt))
            {
                services.Start();
                Console.WriteLine("Book services stand-in at {0} (downloads from {1}); press Enter to stop.", services.BaseURL, downloads);
                if (Console.ReadLine() == null)
                {
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite); // no console: run until killed
                }
            }
            return 0;
        }
    }
}
