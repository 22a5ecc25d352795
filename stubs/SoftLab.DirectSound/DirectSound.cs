// Stand-in for the maker's DirectSound wrapper, namespace SoftLab.DirectSound (not in the repo): a sound device is
// not rebuilt. The device plays nothing; a secondary buffer keeps what is written to it and, while playing, moves
// its play position through the buffer in real time at the format's byte rate, looping, as a device would.
using System;
using System.Diagnostics;

namespace SoftLab.DirectSound
{
  public enum CooperativeLevel { Normal = 1, Priority = 2, WritePrimary = 4 }

  [Flags]
  public enum BufferPlayFlags { Default = 0, Looping = 1 }

  [Flags]
  public enum LockFlag { None = 0, FromWriteCursor = 1, EntireBuffer = 2 }

  [Flags]
  public enum BufferStatus { None = 0, Playing = 1, BufferLost = 2, Looping = 4 }

  public class WaveFormat
  {
    public int SamplesPerSecond { get; set; }
    public short Channels { get; set; }
    public short BitsPerSample { get; set; }

    public short BlockAlign
    {
      get { return (short)(Channels * BitsPerSample / 8); }
    }

    public int AverageBytesPerSecond
    {
      get { return SamplesPerSecond * BlockAlign; }
    }

    /// <summary>32-bit float samples.</summary>
    public static WaveFormat CreateIeeeFloatWaveFormat(int samplesPerSecond, int channels)
    {
      return new WaveFormat { SamplesPerSecond = samplesPerSecond, Channels = (short)channels, BitsPerSample = 32 };
    }
  }

  public class BufferDescription : IDisposable
  {
    public BufferDescription(WaveFormat format)
    {
      Format = format;
      BufferBytes = format.AverageBytesPerSecond;
    }

    public WaveFormat Format { get; private set; }
    public int BufferBytes { get; set; }
    public bool GlobalFocus { get; set; }
    public bool DeferLocation { get; set; }
    public bool CanGetCurrentPosition { get; set; }

    public void Dispose() { }
  }

  /// <summary>A sound device's id and name.</summary>
  public class DeviceInformation
  {
    public Guid DriverGuid { get; set; }
    public string Description { get; set; }
  }

  /// <summary>The sound devices of the machine: here the one stand-in device, under the default playback id.</summary>
  public class DevicesCollection : System.Collections.Generic.List<DeviceInformation>
  {
    public static readonly Guid DefaultPlayback = new Guid("DEF00000-9C6D-47ED-AAF1-4DDA8F2B5C03");

    public DevicesCollection()
    {
      Add(new DeviceInformation { DriverGuid = DefaultPlayback, Description = "Primary Sound Driver" });
    }
  }

  /// <summary>The sound device with the given id (Guid.Empty: the default one).</summary>
  public class Device : IDisposable
  {
    public Device(Guid deviceGuid)
    {
    }

    public void SetCooperativeLevel(IntPtr owner, CooperativeLevel level) { }

    public void Dispose() { }
  }

  public class SecondaryBuffer : IDisposable
  {
    private readonly byte[] _data;
    private readonly int _bytesPerSecond;
    private readonly Stopwatch _clock = new Stopwatch();
    private long _startPosition;
    private bool _looping;

    public SecondaryBuffer(BufferDescription description, Device device)
    {
      _data = new byte[description.BufferBytes];
      _bytesPerSecond = description.Format.AverageBytesPerSecond;
    }

    private int PlayPosition
    {
      get
      {
        long pos = _startPosition + (long)(_clock.Elapsed.TotalSeconds * _bytesPerSecond);
        if (!_looping && pos >= _data.Length)
        {
          _clock.Reset();
          _startPosition = 0;
          return 0;
        }
        return (int)(pos % _data.Length);
      }
    }

    public BufferStatus Status
    {
      get { return _clock.IsRunning ? BufferStatus.Playing | (_looping ? BufferStatus.Looping : 0) : BufferStatus.None; }
    }

    /// <summary>The buffer is never lost here.</summary>
    public bool RestoreBuffer() { return false; }

    public void Write(int position, byte[] data, LockFlag flags)
    {
      for (int i = 0; i < data.Length && i < _data.Length; i++)
      {
        _data[(position + i) % _data.Length] = data[i];
      }
    }

    public void Write(int position, System.IO.Stream data, int count, LockFlag flags)
    {
      byte[] bytes = new byte[count];
      int read = data.Read(bytes, 0, count);
      Array.Resize(ref bytes, read);
      Write(position, bytes, flags);
    }

    public void SetCurrentPosition(int position)
    {
      _startPosition = position;
      if (_clock.IsRunning)
      {
        _clock.Restart();
      }
    }

    public void GetCurrentPosition(out int playPosition, out int writePosition)
    {
      playPosition = PlayPosition;
      writePosition = playPosition;
    }

    public void Play(int priority, BufferPlayFlags flags)
    {
      _looping = (flags & BufferPlayFlags.Looping) != 0;
      _clock.Start();
    }

    public void Stop()
    {
      _startPosition = PlayPosition;
      _clock.Reset();
    }

    public void Dispose() { Stop(); }
  }
}
