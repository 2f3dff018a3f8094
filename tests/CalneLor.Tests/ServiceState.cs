using System;
using CalneLor.Server;

namespace CalneLor.Tests
{
    /// <summary>The in-process service's state, read or written under the service's own lock.</summary>
    static class ServiceState
    {
        public static T Of<T>(Func<State, T> f)
        {
            lock (Store.Open) return Store.Open[^1].Write(f);
        }
    }
}
