using System;
using System.IO;
using System.Threading;

namespace Host
{
    /// <summary>
    /// mono Web/bin/Host.exe [port]: serves the services of the Web folder this program lies in, until stopped.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var webDir = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Program).Assembly.Location));
            ServiceHostRunner.Start(webDir, port, out _);
            Console.WriteLine("Host started. Stop it with Ctrl+C.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
