// Stand-in for the browser: `Browser SITE_DIR "InfoXmlPath=...,StartPlay=false,mvpKey=..." [--port N]`
// serves SITE_DIR on http://127.0.0.1:N/ (8080 unless given), starts the plug-in and runs the
// commands read from standard input, one a line, until quit or the end of input.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Silverlight;

namespace Browser
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Browser SITE_DIR \"InfoXmlPath=...,StartPlay=false,mvpKey=...\" [--port N]");
                return 2;
            }
            int port = args.Length > 3 && args[2] == "--port" ? int.Parse(args[3]) : 8080;
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Task.Run(delegate
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            });
            using (Host host = new Host(args[0], args[1], port, Console.Out))
            {
                host.Start();
                while (true)
                {
                    string command;
                    if (lines.TryTake(out command))
                    {
                        Console.WriteLine("> " + command);
                        bool go = true;
                        try
                        {
                            go = host.Execute(command);
                        }
                        catch (Exception ex)
                        {
                            // a mistyped command: the reason, and the next command still runs
                            Console.WriteLine(ex.Message);
                        }
                        if (!go)
                        {
                            break;
                        }
                    }
                    else if (lines.IsCompleted)
                    {
                        break;
                    }
                    else
                    {
                        Plugin.RunUntil(() => lines.Count > 0 || lines.IsCompleted, 3600);
                    }
                }
            }
            return 0;
        }
    }
}
