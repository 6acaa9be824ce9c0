// Stand-in for the browser host lanrilin.exe, whose embedded browser binds SQLitePlugin and lets the page's
// script call it with two callbacks. This console program does the host's part and no more:
//   mono lanrilin.exe <database-file> [password]
// then one call a line on standard input: <Method> <argument>.
using CefSharp;
using Plugin;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Lanrilin
{
    class ConsoleCallback : IJavascriptCallback
    {
        private readonly string name;
        private readonly TaskCompletionSource<bool> printed = new TaskCompletionSource<bool>();

        public ConsoleCallback(string name)
        {
            this.name = name;
        }

        public Task Printed
        {
            get { return printed.Task; }
        }

        public Task ExecuteAsync(params object[] parms)
        {
            Console.WriteLine(name + ": " + string.Join(" ", parms));
            printed.TrySetResult(true);
            return Task.CompletedTask;
        }

        public void Dispose() { }
    }

    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono lanrilin.exe <database-file> [password]");
                return 2;
            }
            SQLitePlugin plugin = new SQLitePlugin();
            plugin.OpenDatabase(args[0], args.Length > 1 ? args[1] : "");

            Type[] signature = { typeof(string), typeof(IJavascriptCallback), typeof(IJavascriptCallback) };
            List<Task> pending = new List<Task>();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] parts = line.Split(new[] { ' ' }, 2);
                MethodInfo method = typeof(SQLitePlugin).GetMethod(parts[0], signature);
                if (method == null)
                {
                    Console.WriteLine("no such call: " + parts[0]);
                    continue;
                }
                ConsoleCallback success = new ConsoleCallback("success");
                ConsoleCallback error = new ConsoleCallback("error");
                pending.Add(Task.WhenAny(success.Printed, error.Printed));
                try
                {
                    object result = method.Invoke(plugin, new object[] { parts.Length > 1 ? parts[1] : "", success, error });
                    Console.WriteLine(method.ReturnType == typeof(void) ? "returned" : "returned: " + result);
                }
                catch (TargetInvocationException ex)
                {
                    Console.WriteLine("threw: " + ex.InnerException.Message);
                }
            }
            Task.WaitAll(pending.ToArray());
            return 0;
        }
    }
}
