using System;
using System.Linq;

if (args.Length == 0 || args[0] != "CalreTix" && args[0] != "HermitCrab")
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <CalreTix|HermitCrab> [token ...]");
    return 2;
}
Session session = new Session(args[0], Console.Out);
session.Play(string.Join(" ", args.Skip(1)));
session.Finish();
return 0;
