/*
 * Declares the contract that COM clients bind to under the interface's Guid. Early-bound clients
 * call through the method table in the order declared here, so inserting, removing or reordering
 * members breaks clients built against the current layout.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Reporter
{
    /// <summary>
    /// The COM interface of FastReports: templates, data from an XML stream, exports and preview.
    /// </summary>
    [ComVisible(true)]
    [Guid("76A45A30-C65A-40CB-ABE6-E14D5AA60D3D")]
    public interface IReporter
    {
        bool LoadTemplate(string sTemplatePath);
        string GetTemplatePath();
        string GetTemplateDescription();
        void SetTemplateDescription(string str);
        void SetTemplateName(string str);
        string GetTemplateName();
        String[] GetDataSources();
        DataField[] GetDataFields(string sDataSource);
        Parameter[] GetTemlateParameters();
        void SetTemlateParameter(string name, string value);
        bool Generate(IStream xmlData);
        /// <summary>
        /// The HTML text comes back through an out parameter marshalled as a BSTR, which under COM
        /// rules the caller frees.
        /// </summary>
        bool ExportToHTML(IStream xmlData, [MarshalAs(UnmanagedType.BStr)] out string outString);
        bool ExportToHTMLFile(IStream xmlData, string outputFile, bool bPaging);
        bool ExportToExcel(string outputFile);
        bool ExportToPDF(string outputFile);
        void SetSorting(string str);
        bool ShowPrepared(string path);
        /// <summary>
        /// COM has no overloads, so when exported to a type library this second ShowPrepared gets a
        /// decorated name such as ShowPrepared_2.
        /// </summary>
        bool ShowPrepared();
        bool Edit();
        bool Save(string path);
        string GetLastError();
        void SetCustom(bool bCustom);
        void ClearFields();
        int AddCustomGroup(bool bCount, bool bRootGroup);
        void AddCustomSubCount(int iGroupOrder, int iFieldOrder);
        void AddCustomField(string fieldName, string aliasName, int fieldType);
    }
}
