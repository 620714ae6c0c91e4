/*
 * Forwards each app tick to one shared Director and shuts it down once, after which ticks stop;
 * exceptions from either call are logged, not rethrown, and a failed tick also sets Director.Error
 * to 9.
 */
using System;
using System.Threading;
using UnityEngine;

namespace OffsetHospital
{
    public static class Mod
    {
        private static int _shuttingDown;
        public static readonly Director Director = new Director();

        public static void Tick(TH20.App app)
        {
            if (Volatile.Read(ref _shuttingDown) != 0) return;
            try { Director.Tick(app); }
            catch (Exception e) { Director.Error = 9; Debug.LogError("Offset Hospital: " + e.GetType().Name + ": " + e.Message); }
        }

        public static void Shutdown()
        {
            // The atomic swap lets only the first caller, even among concurrent callers, run the
            // Director's shutdown.
            if (Interlocked.Exchange(ref _shuttingDown, 1) != 0) return;
            try { Director.Shutdown(); }
            catch (Exception e) { Debug.LogError("Offset Hospital shutdown: " + e.GetType().Name + ": " + e.Message); }
        }
    }
}
