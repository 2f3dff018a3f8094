using System;
using System.Collections.Generic;
using System.Reflection;
using CalneLor.Server;

namespace CalneLor.Tests
{
    /// <summary>The in-process service's state, read or written under the service's own lock.</summary>
    static class ServiceState
    {
        public static T Of<T>(Func<State, T> f)
        {
            var stores = (List<Store>)typeof(Store).GetField("Open", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (stores) return stores[^1].Write(f);
        }
    }
}
