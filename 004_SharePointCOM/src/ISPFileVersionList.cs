/*
 * Indexed COM collection of a file's versions that can also restore or delete a version by label.
 */
namespace SharePointCOM
{
	using System.Runtime.InteropServices;

	[ComVisible(true)]
	[Guid("C4E2BF6C-55E7-4EC4-91DC-49D2F8BB77A5")]
	public interface ISPFileVersionList
	{
		ISPFileVersion GetByIndex(int zeroBasedIndex);
		int GetCount();
		void RestoreByLabel(string label);
		void DeleteByLabel(string label);
	}
}
