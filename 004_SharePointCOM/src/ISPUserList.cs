/*
 * COM collection of users, read by zero-based index below GetCount.
 */
namespace SharePointCOM
{
	using System.Runtime.InteropServices;

	[ComVisible(true)]
	[Guid("26963184-D466-4337-B4D2-95444B1B4AA5")]
	public interface ISPUserList
	{
		ISPUser GetByIndex(int zeroBasedIndex);
		int GetCount();
	}
}
