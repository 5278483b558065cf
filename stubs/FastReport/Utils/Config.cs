// Stand-in for the FastReport .NET engine's settings class.
using System;

namespace FastReport.Utils
{
    public static class Config
    {
        public static string ApplicationFolder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }
}
