using System;
using System.Collections.Concurrent;
using System.Threading;

namespace IxvoNo.Host
{
    // Reads lines from standard input on its own thread, so frames keep running while nobody types.
    public sealed class CommandReader
    {
        private readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        private volatile bool ended;

        public bool Ended => ended && lines.IsEmpty;

        public void Start()
        {
            var thread = new Thread(Read) { IsBackground = true, Name = "stdin" };
            thread.Start();
        }

        public bool TryNext(out string line) => lines.TryDequeue(out line);

        private void Read()
        {
            try
            {
                string line;
                // A literal "\n" also ends a command, so `echo "screen\nquit"` works in any shell.
                while ((line = Console.In.ReadLine()) != null)
                    foreach (var part in line.Split("\\n")) lines.Enqueue(part);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("stdin: " + e.Message);
            }
            ended = true;
        }
    }
}
