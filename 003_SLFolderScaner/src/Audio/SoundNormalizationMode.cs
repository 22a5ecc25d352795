/*
 * Lists sound normalization modes; the last three members are aliases sharing the values of
 * earlier members.
 */
namespace SLFolderScaner.Audio
{
	public enum SoundNormalizationMode
	{
		Max,
		Rms,
		BS1770_23,
		TrackPeakLevel,
		PeakLevel = Max,
		ITU_BS_1770 = BS1770_23,
		BS1770 = BS1770_23
	}
}
