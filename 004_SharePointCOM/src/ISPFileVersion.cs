/*
 * COM view of one stored file version: its label, URL, size, creator, check-in comment and whether
 * it is current.
 */
namespace SharePointCOM
{
	using System.Runtime.InteropServices;

	[ComVisible(true)]
	[Guid("1179B8F1-CBE5-4B3A-8F26-1C6E5E60D39C")]
	public interface ISPFileVersion
	{
		string GetCheckInComment();
		string GetCreated();
		ISPUser GetCreatedBy();
		int GetID();
		bool IsCurrentVersion();
		string GetURL();
		string GetVersionLabel();
		int GetSize();
	}
}
