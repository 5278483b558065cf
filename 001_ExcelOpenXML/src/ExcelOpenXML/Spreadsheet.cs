/*
 * Declares COM-visible interfaces that expose spreadsheet sheets, rows and worksheets to COM
 * clients. Collections are read through index and count pairs rather than enumerators. A worksheet
 * carries its Open XML Worksheet and parent document, adds rows and columns, merges cells, and
 * configures a bar chart from string-keyed values.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
 
namespace ExcelOpenXML
{
    #region Interface

    /// <summary>
    /// Each fixed Guid is the interface's COM identity, so changing it breaks already-registered
    /// clients.
    /// </summary>
    [Guid("6EB315A9-B363-48B4-9B43-5951BF76861D")]
    [ComVisible(true)]
    public interface IOpenXmlRowlList
    {

        /// <summary>
        /// Valid indices run from 0 to GetCount() - 1.
        /// </summary>
        IOpenXmlRow GetByIndex(int zeroBasedIndex);
        int GetCount();

    }

    [Guid("E29D5296-0C7F-4F36-85E6-074997B3DBED")]
    [ComVisible(true)]
    public interface IOpenXmlSheet
    {
        string GetName();
        string GetID();
    }

    [Guid("AA203348-3A62-4DA4-89C3-760DD84C9E6C")]
    [ComVisible(true)]
    public interface IOpenXmlSheetList
    {
        IOpenXmlSheet GetByIndex(int zeroBasedIndex);
        int GetCount();
    }

    [Guid("C7BB4CDE-24AD-434B-A1F5-931D63B3FCEA")]
    [ComVisible(true)]
    public interface IOpenXmlWorksheet
    {
        Worksheet Worksheet { get; set; }
        IOpenXmlDocument Parent { get; set; }
        IOpenXmlRow AddRow();
        IOpenXmlColumn AddColumn(string columnName,string sColumnName);
        Dictionary<string, IOpenXmlColumn> ColumnMapping();
        void MergeCells(IOpenXmlCell cell1, IOpenXmlCell cell2);

        void AddBarChart(int chartType);
        /// <summary>
        /// Chart values are keyed by string, with separate entry points for int and double data.
        /// </summary>
        void AddChartIntData(string key,int data);
        void AddChartDoubleData(string key,double data);
        void SetChartTitle(string title);
        void SetLegendPosition(int pos);
        void SetLabelOptions(bool bShow, bool bValue, bool bName, bool bPercentage);

    }

    #endregion
}
