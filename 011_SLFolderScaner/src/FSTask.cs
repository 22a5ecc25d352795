namespace SLFolderScaner
{
	/// <summary>
	/// One scan job: list this folder with these flags.
	/// </summary>
	internal struct FSTask
	{
		public static readonly FSTask Empty = new FSTask();

		public readonly FSFolder folder;
		public readonly FSTaskMode mode;

		public FSTask( FSFolder folder, FSTaskMode mode )
		{
			this.folder = folder;
			this.mode = mode;
		}
	}
}
