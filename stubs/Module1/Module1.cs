// Stand-in for Module1, the front of the native sound library that SoundLevelNormalizer starts and stops
// (alg: its version, aiv: start with that version, alf: stop). The library allows one user at a time;
// this stand-in only keeps that state and does no sound work.
using System;

public static class Module1
{
    const int Version = 1;
    static bool _started;

    public static int alg()
    {
        return Version;
    }

    public static void aiv(int version)
    {
        if (version != Version)
            throw new InvalidOperationException("Wrong library version.");
        _started = true;
    }

    public static void alf()
    {
        _started = false;
    }
}
