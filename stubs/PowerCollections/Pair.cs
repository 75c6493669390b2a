// Stand-in for Wintellect PowerCollections (PowerCollections.dll): only Pair<TFirst, TSecond>, the one
// type the project uses. A value type with public, writable fields, as the callers mutate them.
using System;

namespace Wintellect.PowerCollections
{
    [Serializable]
    public struct Pair<TFirst, TSecond>
    {
        public TFirst First;
        public TSecond Second;

        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }
    }
}
