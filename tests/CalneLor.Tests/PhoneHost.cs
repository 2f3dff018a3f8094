using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalneLor.Tests
{
    /// <summary>
    /// One run of the app on the stand-in phone, as a new process: the app, Xamarin.Forms and the
    /// stand-ins load afresh, so nothing but the storage folder survives from an earlier run.
    /// </summary>
    public sealed class PhoneHost : IDisposable
    {
        static readonly string[] Isolated = { "Xamarin.", "CalneLor", "Mono.Android", "Acr.", "Rg.", "Plugin.", "Device", "Newtonsoft.Json" };
        readonly object phone;
        readonly Type type;

        public string Storage { get; }

        public PhoneHost(string storage = null)
        {
            Storage = storage ?? Directory.CreateTempSubdirectory("phone").FullName;
            Environment.SetEnvironmentVariable("CALNELOR_STORAGE", Storage);
            Context = new ProcessContext();
            type = Context.LoadFromAssemblyName(new AssemblyName("Device")).GetType("CalneLor.Device.Phone");
            phone = type.GetMethod("Start").Invoke(null, null);
        }

        public AssemblyLoadContext Context { get; }

        object Call(string name, params object[] args) =>
            type.GetMethods().First(m => m.Name == name && m.GetParameters().Length == args.Length && !m.IsGenericMethod).Invoke(phone, args);

        /// <summary>Carries out a typed command; fails the test when the phone cannot.</summary>
        public string Do(string command)
        {
            var screen = (string)Call("Do", command);
            Assert.False(screen.StartsWith("cannot ") || screen.StartsWith("unknown command"), screen);
            return screen;
        }

        public string Screen => (string)Call("Screen");

        public string WaitFor(string text, double seconds = 15)
        {
            Assert.True((bool)Call("WaitFor", text, seconds), $"\"{text}\" is not on screen:\n{Screen}");
            return Screen;
        }

        public void Advance(TimeSpan span) => Call("Advance", span);

        /// <summary>Reads a static property of one of the app's classes, on the main thread.</summary>
        public object Read(string typeName, string property)
        {
            var target = Context.Assemblies.Select(a => a.GetType(typeName)).First(t => t != null);
            return OnMain(() => target.GetProperty(property, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        }

        /// <summary>Runs code on the phone's main thread, as the app's own code runs; build the app's objects from Context.</summary>
        public object OnMain(Func<object> code) =>
            type.GetMethods().First(m => m.Name == "OnMain" && m.IsGenericMethod).MakeGenericMethod(typeof(object)).Invoke(phone, new object[] { code });

        public void Dispose() => Call("Stop");

        sealed class ProcessContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                if (!Isolated.Any(prefix => name.Name.StartsWith(prefix))) return null;
                var path = Path.Combine(AppContext.BaseDirectory, name.CultureName ?? "", name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
