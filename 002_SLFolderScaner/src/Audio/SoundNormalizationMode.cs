/*
 * Two sound normalization modes, Max and Rms, pinned to values 0 and 1.
 */
namespace SLFolderScaner.Audio
{
	public enum SoundNormalizationMode
	{
		Max = 0,
		Rms = 1
	}
}
