/*
 * COM view of a site user: their ID, e-mail, login name, title and a group list.
 */
namespace SharePointCOM
{
	using System.Runtime.InteropServices;

	[ComVisible(true)]
	[Guid("CE015956-C40F-43DD-A33C-3A6AD9E8353E")]
	public interface ISPUser
	{
		int GetID();
		string GetEMail();
		string GetLoginName();
		string GetTitle();
		ISPGroupList GetChilds();
	}
}
