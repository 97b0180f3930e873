// Stand-in for the document server: the console program that starts it.
// mono DWTOServer.exe --port N --data DIR --user name:password [--user ...]
namespace DWTOServer
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Parses the arguments, starts the server and runs until the process ends.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = -1;
            string data = null;
            Dictionary<string, string> users = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string[] user = args[i + 1].Split(new char[] { ':' }, 2);
                if (args[i] == "--port")
                {
                    int.TryParse(args[i + 1], out port);
                }
                else if (args[i] == "--data")
                {
                    data = args[i + 1];
                }
                else if (args[i] == "--user" && user.Length == 2)
                {
                    users[user[0]] = user[1];
                }
            }

            if (port < 0 || data == null || users.Count == 0)
            {
                Console.Error.WriteLine("usage: DWTOServer.exe --port N --data DIR --user name:password [--user ...]");
                return 2;
            }

            ServerHost host = ServerHost.Start(port, data, users);
            Console.WriteLine("DWTOServer listening on " + host.BaseUrl + "/ with data in " + data);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
