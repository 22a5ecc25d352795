// Stand-in for Module1, the front of the native sound library that SoundLevelNormalizer starts and stops
// (alg: its version, aiv: start with that version, alf: stop). This stand-in only checks the version
// and does no sound work.
using System;

public static class Module1
{
    const int Version = 1;

    public static int alg()
    {
        return Version;
    }

    public static void aiv(int version)
    {
        if (version != Version)
            throw new InvalidOperationException("Wrong library version.");
    }

    public static void alf()
    {
    }
}
