// Stand-in for ExitGames.Client.Photon.SupportClass: a random source that may be used from any thread.
using System;

namespace ExitGames.Client.Photon
{
    public static class SupportClass
    {
        public static class ThreadSafeRandom
        {
            private static readonly Random Source = new Random();

            public static int Next()
            {
                lock (Source)
                {
                    return Source.Next();
                }
            }
        }
    }
}
