// Stand-in for the FastReport .NET engine's base of exports: writes a report's prepared pages.
using System.IO;

namespace FastReport.Export
{
    public abstract class ExportBase
    {
        internal abstract void Export(Report report, Stream stream);
    }
}
