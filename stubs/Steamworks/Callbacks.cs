// Stands in for Steamworks.NET's Callback<T> and CallResult<T>: no Steam client runs, so a handler is never called.
using System;

namespace Steamworks
{
    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);

        public static Callback<T> Create(DispatchDelegate handler) => new Callback<T>();

        public void Unregister() { }

        public void Dispose() { }
    }

    public sealed class CallResult<T> : IDisposable
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        public static CallResult<T> Create(APIDispatchDelegate handler) => new CallResult<T>();

        public void Set(SteamAPICall_t call) { }

        public void Dispose() { }
    }
}
