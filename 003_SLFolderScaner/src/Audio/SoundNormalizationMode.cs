namespace SLFolderScaner.Audio
{
	public enum SoundNormalizationMode
	{
		Max,
		Rms,
		BS1770_23
	}
}
