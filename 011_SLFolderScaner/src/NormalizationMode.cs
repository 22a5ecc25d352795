namespace SLFolderScaner
{
	/// <summary>
	/// What SoundLevelNormalizer measures: the file's highest sample peak, the mean of its
	/// channels' (tracks') peaks, its RMS level, or its ITU-R BS.1770 loudness (LUFS).
	/// </summary>
	public enum NormalizationMode
	{
		FilePeak,
		FileTrackPeak,
		Rms,
		ITU_BS_1770,
		Max = FilePeak
	}
}
