// Stand-in for Steamworks.NET's SteamAPI and Callback<T>: the Steam client of one offline user; queued callbacks are delivered by RunCallbacks.
using System;
using System.Collections.Generic;

namespace Steamworks {
    public static class SteamAPI {
        static readonly List<object> s_registered = new List<object>();
        static List<object> s_pending = new List<object>();
        static bool s_running;

        public static bool Init() {
            s_running = true;
            return true;
        }

        /// <summary>Ends the session: registered callbacks, undelivered results and the DLC a test installed are dropped, and stats must be requested again.</summary>
        public static void Shutdown() {
            s_running = false;
            SteamApps.UninstallAll();
            s_registered.Clear();
            s_pending.Clear();
            SteamUserStats.s_received = false;
        }

        /// <summary>Delivers every result queued before this call to the callbacks created for its type.</summary>
        public static void RunCallbacks() {
            if (!s_running || s_pending.Count == 0) return;
            List<object> batch = s_pending;
            s_pending = new List<object>();
            foreach (object result in batch) {
                if (result is UserStatsReceived_t received && received.m_eResult == EResult.k_EResultOK) SteamUserStats.s_received = true;
                foreach (object cb in s_registered.ToArray()) {
                    if (cb is ICallbackDispatch d && d.ResultType == result.GetType()) d.Dispatch(result);
                }
            }
        }

        internal static void Queue(object result) { s_pending.Add(result); }
        internal static void Register(object callback) { s_registered.Add(callback); }
    }

    internal interface ICallbackDispatch {
        Type ResultType { get; }
        void Dispatch(object result);
    }

    public sealed class Callback<T> : ICallbackDispatch {
        public delegate void DispatchDelegate(T param);
        readonly DispatchDelegate _func;

        Callback(DispatchDelegate func) { _func = func; }

        public static Callback<T> Create(DispatchDelegate func) {
            Callback<T> cb = new Callback<T>(func);
            SteamAPI.Register(cb);
            return cb;
        }

        Type ICallbackDispatch.ResultType { get { return typeof(T); } }
        void ICallbackDispatch.Dispatch(object result) { _func((T)result); }
    }
}
