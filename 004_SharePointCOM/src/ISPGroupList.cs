/*
 * COM collection of groups, read by zero-based index below GetCount.
 */
namespace SharePointCOM
{
	using System.Runtime.InteropServices;

	[ComVisible(true)]
	[Guid("1858BB6A-5A5A-4DE8-ABBD-E8A0895B32CD")]
	public interface ISPGroupList
	{
		ISPGroup GetByIndex(int zeroBasedIndex);
		int GetCount();
	}
}
