// Stand-in for the game engine's UnityEngine assembly, which these machines lack: only the member
// the companion calls.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
