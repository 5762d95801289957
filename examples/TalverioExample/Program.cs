using System;
using System.Collections.Generic;
using Talverio.Api;

namespace TalverioExample
{
    /// <summary>
    /// What the app does with DefaultTalverioService, from the command line:
    /// TalverioExample.exe ENDPOINT EMAIL PASSWORD COMMAND [ARG]
    /// </summary>
    public static class Program
    {
        private const string Usage = "usage: TalverioExample.exe ENDPOINT EMAIL PASSWORD "
            + "account | link URL | note TEXT [plain|code|markdown|textile] | upload PATH | list [AMOUNT] | since MILLISECONDS | read CODE | delete CODE";

        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            string arg = args.Length > 4 ? args[4] : null;

            // The development app keys the app uses with /dev.
            var service = new DefaultTalverioService("TalverioExample/1.0", new AppCredentials("app_2_publickey", "app_2_privatekey"), args[0]);
            // The password is sent hashed, as the sign-in window stores it.
            service.DefaultUserCredentials = new UserCredentials(args[1], AuthUtils.Sha1Hash(args[2]));

            switch (args[3])
            {
                case "account":
                    return Run(service.AccountDetails(), a => Console.WriteLine("{0} {1} used {2} of {3} bytes, {4} drops",
                        a.Email, a.AccountType, a.UsedSpace, a.TotalSpace, a.DropCount));
                case "link":
                    return Run(service.ShortenLink(arg), PrintCreated);
                case "note":
                    var type = args.Length > 5 ? (DropNoteType)Enum.Parse(typeof(DropNoteType), args[5], true) : DropNoteType.Plain;
                    return Run(service.CreateNote(arg, type), PrintCreated);
                case "upload":
                    return Run(service.UploadFileFromDisk(arg), PrintCreated);
                case "list":
                    return Run(service.ListDrops(new ListFilter(arg != null ? ushort.Parse(arg) : (ushort)10)), PrintDrops);
                case "since":
                    return Run(service.ListDropsSince(long.Parse(arg)), PrintDrops);
                case "read":
                    return Run(service.ReadDrop(arg), d => PrintDrops(new List<Drop> { d }));
                case "delete":
                    return Run(service.DeleteDrop(arg), r => Console.WriteLine("deleted " + arg));
                default:
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
        }

        private static int Run<R>(AbstractServerOperation<R> operation, Action<R> print)
        {
            RequestUtils.ExecuteSynchronously(operation);
            if (!operation.IsSuccessful)
            {
                Console.Error.WriteLine("failed: {0} {1}", operation.ErrorCode, operation.ErrorDetails);
                return 1;
            }
            print(operation.Result);
            return 0;
        }

        private static void PrintCreated(CreateDropResult result)
        {
            Console.WriteLine("{0} {1}", result.Code, result.AccessibleUrl());
        }

        private static void PrintDrops(List<Drop> drops)
        {
            foreach (Drop drop in drops)
            {
                Console.WriteLine("{0} {1} {2} {3}", drop.Code, drop.Type, drop.AccessibleUrl(), drop.Title);
            }
        }
    }
}
