using System;
using System.IO;
using System.Threading.Tasks;

namespace DranoBex.Runtime.Tests
{
    // What the code writes to Console.Out (Debug's "[LogType] message" lines) while run runs; Console.Out is put back after.
    internal static class TestLog
    {
        public static string Capture(Action run)
        {
            var previous = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { run(); } finally { Console.SetOut(previous); }
            return output.ToString();
        }

        public static async Task<string> CaptureAsync(Func<Task> run)
        {
            var previous = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { await run(); } finally { Console.SetOut(previous); }
            return output.ToString();
        }
    }
}
