/*
 * COM collection of files, read by zero-based index below GetCount.
 */
namespace SharePointCOM
{
	using System.Runtime.InteropServices;

	[ComVisible(true)]
	[Guid("C307899F-287F-499A-B46F-9C2CF8974E38")]
	public interface ISPFileList
	{
		ISPFile GetByIndex(int zeroBasedIndex);
		int GetCount();
	}
}
