/*
 * COM entry point whose single method hands out an ISPConnector.
 */
namespace SharePointCOM
{
	using System;
	using System.Runtime.InteropServices;


	[ComVisible(true)]
	[Guid("D33CBAD1-E434-4ACA-A79E-460D921ED054")]
	public interface ISPFactory
	{
		ISPConnector GetISPConnector();
	}
}
