// Stand-in for the remote file-drop web service, which can't be reached here: starts a
// DropServiceListener on the given prefix with the given app keys and users.
using System;
using System.Threading;

namespace DropService
{
    public static class Program
    {
        private const string Usage = "usage: DropService.exe <prefix, e.g. http://127.0.0.1:8069/> --app PUBLICKEY:PRIVATEKEY "
            + "--user EMAIL:PASSWORD [--user EMAIL:PASSWORD ...] [--max-upload BYTES]";

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !args[0].StartsWith("http"))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            var listener = new DropServiceListener(args[0]);
            ulong maxUpload = DropServiceListener.DefaultMaxUploadSize;
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                string[] pair = args[i + 1].Split(new[] { ':' }, 2);
                switch (args[i])
                {
                    case "--app":
                        listener.AddApp(pair[0], pair[1]);
                        break;
                    case "--user":
                        listener.AddUser(pair[0], pair[1], maxUpload);
                        break;
                    case "--max-upload":
                        maxUpload = ulong.Parse(args[i + 1]);
                        listener.SetMaxUploadSize(maxUpload);
                        break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }

            listener.Start();
            Console.WriteLine("Drop service stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
