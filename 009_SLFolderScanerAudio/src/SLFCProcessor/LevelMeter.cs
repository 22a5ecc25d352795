/*
 * Measures the level of interleaved float samples (full scale = 1.0) in one of the normalizer's modes:
 * FilePeak (highest sample of any channel), FileTrackPeak (mean of the channels' peaks), Rms (all
 * samples), ITU_BS_1770 (K-weighted, gated loudness in LUFS: 400 ms blocks, 75 % overlap, -70 LUFS
 * absolute and -10 LU relative gate). Level is in dB; silence gives negative infinity.
 */
using System;
using System.Collections.Generic;
using SLFolderScaner;

namespace SLFCProcessor
{
    /// <summary>
    /// Add is called with successive blocks and Level read at the end; peaks and the sum of squares
    /// are always kept, the filters and sub-blocks only in ITU_BS_1770 mode.
    /// </summary>
    internal sealed class LevelMeter
    {
        readonly NormalizationMode _mode;
        readonly int _channels;
        /// <summary>
        /// Highest absolute sample seen per channel.
        /// </summary>
        readonly double[] _peaks;
        double _sumSquares;
        /// <summary>
        /// Counts samples of all channels, so Rms is the mean over every sample.
        /// </summary>
        long _samples;

        // BS.1770: two filter stages per channel, sums of squares per 100 ms sub-block.
        readonly Biquad[] _shelf, _highPass;
        readonly int _subBlockFrames;
        int _subBlockPos;
        double _subBlockSum;
        readonly List<double> _subBlocks = new List<double>();

        public LevelMeter(NormalizationMode mode, int channels, int sampleRate)
        {
            _mode = mode;
            _channels = channels;
            _peaks = new double[channels];
            if (mode != NormalizationMode.ITU_BS_1770)
                return;
            // Frames per 100 ms sub-block, at least 1: 48000 Hz gives 4800.
            _subBlockFrames = Math.Max(1, sampleRate / 10);
            _shelf = new Biquad[channels];
            _highPass = new Biquad[channels];
            for (int c = 0; c < channels; c++)
            {
                _shelf[c] = Biquad.Shelf(sampleRate);
                _highPass[c] = Biquad.HighPass(sampleRate);
            }
        }

        /// <summary>
        /// The channel comes from i % channels, so each call must pass whole frames for the next
        /// call to start on channel 0.
        /// </summary>
        public void Add(float[] samples, int count)
        {
            for (int i = 0; i < count; i++)
            {
                int c = i % _channels;
                double s = samples[i];
                double a = Math.Abs(s);
                if (a > _peaks[c])
                    _peaks[c] = a;
                _sumSquares += s * s;
                // The filters exist only in ITU_BS_1770 mode; other modes stop after peak and
                // square.
                if (_shelf == null)
                    continue;
                // Shelf then high-pass; each channel keeps its own filter state across calls, and
                // array elements are updated in place although Biquad is a struct.
                double k = _highPass[c].Next(_shelf[c].Next(s));
                _subBlockSum += channelWeight(c) * k * k;
                // A sub-block closes after the last channel of its frame; a part-filled sub-block
                // at the end is never added.
                if (c == _channels - 1 && ++_subBlockPos == _subBlockFrames)
                {
                    _subBlocks.Add(_subBlockSum);
                    _subBlockSum = 0;
                    _subBlockPos = 0;
                }
            }
            _samples += count;
        }

        public double Level
        {
            get
            {
                switch (_mode)
                {
                    case NormalizationMode.FileTrackPeak:
                        double sum = 0;
                        foreach (double p in _peaks)
                            sum += p;
                        // Mean of the channel peaks: 0.5 and 1.0 give 0.75, about -2.5 dB.
                        return dB(sum / _channels);
                    case NormalizationMode.Rms:
                        // Mean square in dB: a mean of 0.01 gives -20 dB.
                        return _samples == 0 ? double.NegativeInfinity : 10 * Math.Log10(_sumSquares / _samples);
                    case NormalizationMode.ITU_BS_1770:
                        return loudness();
                    default:
                        double max = 0;
                        foreach (double p in _peaks)
                            max = Math.Max(max, p);
                        return dB(max);
                }
            }
        }

        static double dB(double amplitude)
        {
            // Log10 of 0 is negative infinity, so silence gives negative infinity.
            return 20 * Math.Log10(amplitude);
        }

        /// <summary>
        /// 6 channels are taken as 5.1 (L R C LFE Ls Rs): no LFE, surrounds weighted 1.41.
        /// </summary>
        double channelWeight(int c)
        {
            return _channels != 6 ? 1.0 : c == 3 ? 0.0 : c >= 4 ? 1.41 : 1.0;
        }

        double loudness()
        {
            var blocks = new List<double>();
            // Each 400 ms block averages four consecutive sub-blocks and a new block starts with
            // every sub-block, which gives the 75 % overlap; under four sub-blocks there are no
            // blocks and the result is negative infinity.
            for (int i = 3; i < _subBlocks.Count; i++)
                blocks.Add((_subBlocks[i] + _subBlocks[i - 1] + _subBlocks[i - 2] + _subBlocks[i - 3]) / (4.0 * _subBlockFrames));
            // If no block passes -70, the first result is negative infinity and Max falls back to
            // the -70 gate.
            double relativeGate = gatedLoudness(blocks, -70) - 10;
            return gatedLoudness(blocks, Math.Max(-70, relativeGate));
        }

        static double gatedLoudness(List<double> blocks, double gate)
        {
            double sum = 0;
            int n = 0;
            foreach (double z in blocks)
                if (-0.691 + 10 * Math.Log10(z) > gate)
                {
                    sum += z;
                    n++;
                }
            return n == 0 ? double.NegativeInfinity : -0.691 + 10 * Math.Log10(sum / n);
        }

        /// <summary>
        /// The two K-weighting stages of ITU-R BS.1770 for any sample rate.
        /// </summary>
        struct Biquad
        {
            double b0, b1, b2, a1, a2, z1, z2;

            public static Biquad Shelf(int rate)
            {
                double k = Math.Tan(Math.PI * 1681.974450955533 / rate), q = 0.7071752369554196;
                double vh = Math.Pow(10, 3.999843853973347 / 20), vb = Math.Pow(vh, 0.4996667741545416);
                double a0 = 1 + k / q + k * k;
                return new Biquad
                {
                    b0 = (vh + vb * k / q + k * k) / a0, b1 = 2 * (k * k - vh) / a0, b2 = (vh - vb * k / q + k * k) / a0,
                    a1 = 2 * (k * k - 1) / a0, a2 = (1 - k / q + k * k) / a0
                };
            }

            public static Biquad HighPass(int rate)
            {
                double k = Math.Tan(Math.PI * 38.13547087602444 / rate), q = 0.5003270373238773;
                double a0 = 1 + k / q + k * k;
                return new Biquad { b0 = 1, b1 = -2, b2 = 1, a1 = 2 * (k * k - 1) / a0, a2 = (1 - k / q + k * k) / a0 };
            }

            /// <summary>
            /// Transposed direct form II: z1 and z2 carry the filter state from one sample to the
            /// next.
            /// </summary>
            public double Next(double x)
            {
                double y = b0 * x + z1;
                z1 = b1 * x - a1 * y + z2;
                z2 = b2 * x - a2 * y;
                return y;
            }
        }
    }
}
