/*
 * COM collection of a site's lists that can also create lists, check whether a name exists and
 * delete lists.
 */
namespace SharePointCOM
{
	using System.Runtime.InteropServices;

	[ComVisible(true)]
	[Guid("4D82C718-8528-4CFF-9375-93067D9E468A")]
	public interface ISPListList
	{
		ISPList GetByIndex(int zeroBasedIndex);
		int GetCount();
		ISPList CreateList(string listName);
        bool IsExist(string name);
        void DeleteList(string name);
    }
}
