/*
 * COM-visible contract for filling a Word template. A caller opens a file, sets placeholder
 * values, adds rows to a fields table, appends pages and breaks, and then saves. The fixed Guid
 * keeps the interface identity stable for COM clients. AddBreak's default count of 1 is compiled
 * into C# callers rather than applied by the implementation.
 */
using System;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Packaging;

namespace ExcelOpenXML
{

    [Guid("84D55945-AF18-4FAA-9A28-D02AF6B659DA")]
    [ComVisible(true)]
    public interface IOpenXMLWordDocument
    {
        /// <summary>
        /// error receives an exception message when the result is false and is empty otherwise.
        /// </summary>
        bool Open(string filePath, out string error);
        bool Save();
        bool Create(string filePath);
        bool SetField(string fieldName, string fieldValue);
        void AddBreak(int iCount=1);
        void AddNewPage();
        void SetName(string fieldValue);
        void SetTitle(string fieldValue);
        void SetAction(string fieldValue);
        void SetReason(string fieldValue);
        void SetEmpoyeerID(string fieldValue);
        void SetFieldText(string fieldValue);
        void SetCommentText(string fieldValue);

        void SetSupervisorName(string fieldValue);
        void SetSupervisorOldName(string fieldValue);
        void SetSupervisorTitle(string fieldValue);
        void SetSupervisorOldTitle(string fieldValue);
        void SetSupervisorID(string fieldValue);
        void SetSupervisorOldID(string fieldValue);
        void AddFields(string fieldName, string oldValue, string newValue);
        void EmptyFieldsTable();
    }
}
