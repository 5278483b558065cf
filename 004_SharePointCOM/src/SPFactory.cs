/*
 * Builds the connector at run time. It picks a SharePoint implementation assembly from a folder
 * beside this DLL according to the operating-system version, loads it, and creates its SPConnector
 * type through reflection.
 */
namespace SharePointCOM
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Runtime.InteropServices;

	

	/// <summary>
	/// ClassInterfaceType.None means COM clients reach this class only through ISPFactory.
	/// </summary>
	[ComVisible(true)]
	[Guid("4777635B-2F1E-4930-8AAB-76000CCF422A")]
	[ClassInterface(ClassInterfaceType.None)]
	public class SPFactory : ISPFactory
	{
		public SPFactory()
		{
		}
		public ISPConnector GetISPConnector()
		{
			ISPConnector connector = null;
			Assembly assem = null;
			Type type = null;

			OperatingSystem osInfo = System.Environment.OSVersion;
			// Only Windows older than 6.1 is the older platform; any other system (Mono on Linux
			// gives the kernel's version) takes the newer one.
			bool isWin7 = osInfo.Platform != PlatformID.Win32NT || osInfo.Version >= new Version(6, 1);
			
			// The path comes from this assembly's location, not from the process working
			// directory.
			string execDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			if (isWin7)
			{
				assem = Assembly.LoadFrom(Path.Combine(execDir, "SharePoint", "2013", "SharePoint2013.dll"));
				type = assem.GetType("SharePoint2013.SPConnector");
				connector = (ISPConnector)Activator.CreateInstance(type);
				return connector;
			}
			
			try
			{
				// This line is reached only on Windows before 6.1, so the backslash separator fits
				// the platform.
				assem = Assembly.LoadFrom(execDir + @"\SharePoint\2010\SharePoint2010.dll");
				type = assem.GetType("SharePoint2010.SPConnector", true);

				// GetTypes makes unloadable dependencies fail here, before the instance is
				// created.
				assem.GetTypes();
				connector = (ISPConnector)Activator.CreateInstance(type);
			}
			catch (Exception)
			{
				throw;
			}
			return connector;
		}
	}
}
