/*
 * COM view of a site group: its ID, login name, title, description, and a user list from
 * GetChilds.
 */
namespace SharePointCOM
{
	using System.Runtime.InteropServices;

	[ComVisible(true)]
	[Guid("BA3671B8-93FF-41AA-A7D4-919F78B7B62B")]
	public interface ISPGroup
	{
		int GetID();
		string GetLoginName();
		string GetTitle();
		string GetDescription();
		ISPUserList GetChilds();
	}
}
