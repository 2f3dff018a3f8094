// The stand-in phone's start program: launches the app as Android would, prints the screen after
// every command and whenever the app moves to another screen by itself, and takes typed commands
// from the keyboard or a script on stdin.
using System;
using System.Threading;

namespace CalneLor.Device
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Console.WriteLine("CalneLor on the stand-in phone. Commands: " + Phone.Commands);
            var phone = Phone.Start();
            var gate = new object();
            var shown = phone.Signature();
            Console.WriteLine(phone.Screen());
            var watcher = new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(300);
                    lock (gate)
                    {
                        phone.WaitIdle();
                        var current = phone.Signature();
                        if (current == shown) continue;
                        shown = current;
                        Console.WriteLine("-- the screen changed --");
                        Console.WriteLine(phone.Screen());
                    }
                }
            }) { IsBackground = true };
            watcher.Start();
            string line;
            while (true)
            {
                if (!Console.IsInputRedirected) Console.Write("> ");
                if ((line = Console.ReadLine()) == null || line.Trim() == "quit") break;
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                lock (gate)
                {
                    if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                    Console.WriteLine(phone.Do(line));
                    shown = phone.Signature();
                }
            }
        }
    }
}
