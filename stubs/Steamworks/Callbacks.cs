// Stands in for Steamworks.NET's Callback<T> and CallResult<T>: handlers are held and never called by the stand-in.
using System;

namespace Steamworks
{
    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);

        private DispatchDelegate _handler;

        private Callback(DispatchDelegate handler) { _handler = handler; }

        /// <summary>
        /// This stub only holds the handler; Steamworks.NET registers it.
        /// </summary>
        public static Callback<T> Create(DispatchDelegate handler) => new Callback<T>(handler);

        public void Unregister() { _handler = null; }

        public void Dispose() { _handler = null; }
    }

    public sealed class CallResult<T> : IDisposable
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate _handler;
        private SteamAPICall_t _call;

        private CallResult(APIDispatchDelegate handler) { _handler = handler; }

        public static CallResult<T> Create(APIDispatchDelegate handler) => new CallResult<T>(handler);

        public void Set(SteamAPICall_t call) { _call = call; }

        public void Dispose() { _handler = null; }
    }
}
