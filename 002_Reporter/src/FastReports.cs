/*
 * Wraps one FastReport report behind the COM-visible IReporter interface so a COM client can load
 * a template, read or change its name, description, data sources and string parameters, and
 * produce output from it. Data comes in as XML through a COM IStream: ReadData copies it into
 * memory, FromXml turns it into a DataSet, and the export methods register that DataSet under a
 * name taken from the template's first data source, prepare the report, and write HTML, PDF or
 * Excel. All methods share the _report field. LoadTemplate creates it, the Generate and HTML
 * export paths reload it from _sTemplateFile when it is null, and ShowPrepared disposes it and
 * sets it to null. Failures are caught, their message is kept in _sLastError for GetLastError, and
 * false is returned.
 */
using FastReport.Export.Html;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Xml;
using System.Data;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;
using System.Windows.Forms;
using System.Diagnostics;
using FastReport;
using FastReport.Export.Pdf;
using System.Drawing;
using FastReport.Export.OoXML;
using System.Runtime.Remoting.Lifetime;


namespace Reporter
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("D68A63C9-4571-4245-BD6B-D796E052C0F7")]
    public class FastReports: IReporter
    {
        /// <summary>
        /// The single report instance all methods act on; it is null until LoadTemplate or an
        /// export creates it, and again after ShowPrepared.
        /// </summary>
        FastReport.Report _report;
        /// <summary>
        /// Path of the template last loaded successfully. LoadTemplate uses it as a cache key, the
        /// Save-to-template setters write back to it, and the export paths reload from it after a
        /// failure.
        /// </summary>
        String _sTemplateFile="";       
        string _sLastError;
        bool _bCustom;
        /// <summary>
        /// Holds ReportGroup objects from AddCustomGroup; a group's position here is the index that
        /// AddCustomGroup returns and AddCustomSubCount expects.
        /// </summary>
        ArrayList _arGroups;
        /// <summary>
        /// Holds a ReportField for each AddCustomField call, in call order.
        /// </summary>
        ArrayList _arFields;
        ReportGroup _rootGroup;
        /// <summary>
        /// Set by ReadReportFonts from the "Format" parameter; HeaderFont and HeaderColor are
        /// applied to the Custom Table header in ExportToHTMLFile.
        /// </summary>
        Font HeaderFont;
        Font FooterFont;
        Color HeaderColor;
        Color FooterColor;

        public FastReports()
        {
            Trace.TraceInformation("Created");
            string appFo = FastReport.Utils.Config.ApplicationFolder;
            try
            {
                
                // These calls configure WinForms for the designer and preview windows this class
                // opens. SetCompatibleTextRenderingDefault throws InvalidOperationException once
                // any window has been created in the process, so the catch lets the object be
                // created in that case as well.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
            }
            catch (Exception ex)
            {
            }
        }
      
        
        public bool LoadTemplate(string sTemplatePath)
        {
            try
            {
                // The first call creates an empty report with an empty path, so a later call
                // passing an empty path returns true without loading anything.
                if (_report == null)
                {
                    _report = new FastReport.Report();
                    _sTemplateFile = "";
                }
                // The same path as last time returns at once without rereading the file, so
                // changes made to the file on disk since then are not picked up.
                if (sTemplatePath == _sTemplateFile)
                    return true;
                               
                 _report.Load(sTemplatePath);
                 // The path is recorded only after Load succeeds, so a failed load leaves the
                 // previous name in place.
                 _sTemplateFile = sTemplatePath;
                 Trace.TraceInformation("Loaded "+_sTemplateFile);
                 return true;
            }
            catch (Exception ex)
            {
                _sLastError = ex.Message;
                Trace.TraceInformation("Loading "+_sLastError);
                return false;
            }
        }
        public string GetTemplatePath()
        {
            return _sTemplateFile;
        }
        public string  GetTemplateDescription()
        { 
            // An empty or null path means no template was loaded from a file, so there is no
            // description to read.
            if (_report == null || _sTemplateFile == null || _sTemplateFile.Length == 0) 
                return "";
            return _report.ReportInfo.Description;
        }
        public void SetTemplateDescription(string str)
        {      
            if (_report == null || _sTemplateFile == null || _sTemplateFile.Length == 0) 
                return;
            _report.ReportInfo.Description =str;
            // The template file is rewritten on every call, so the change is kept on disk and not
            // only in memory.
            _report.Save(_sTemplateFile);
        }
        public void SetTemplateName(string str)
        {            
            if (_report == null || _sTemplateFile == null || _sTemplateFile.Length == 0) 
                return;
            // As with the description, the new name is saved straight to the template file.
            _report.ReportInfo.Name = str;
            _report.Save(_sTemplateFile);
        }
        
        public string GetTemplateName()
        {
            if (_report == null || _sTemplateFile == null || _sTemplateFile.Length == 0) 
                return "";
            return _report.ReportInfo.Name;            
        }

        /// <summary>
        /// Returns the names of the dictionary's data sources in dictionary order, or null when no
        /// report exists yet.
        /// </summary>
        public String[] GetDataSources()
        {
            if (_report == null)
                return null;
            List<string> ar = new List<string>();
            foreach (FastReport.Data.DataSourceBase d in _report.Dictionary.DataSources)
            {
                ar.Add(d.Name);
            }
                       
            return ar.ToArray();
        }

      
        /// <summary>
        /// Returns null both for a missing or empty name and for a name that matches no data
        /// source. Otherwise it returns one entry per column in column order.
        /// </summary>
        public DataField[] GetDataFields(string sDataSource)
        {
            if (_report == null || sDataSource==null || sDataSource.Length==0)
                return null;
            List<DataField> ar = new List<DataField>();
            FastReport.Data.DataSourceBase d = _report.GetDataSource(sDataSource);
            
            if (d == null)
                return null;
            int i = 0;

            Trace.TraceInformation("GetDataFields");     

            foreach (FastReport.Data.Column c in d.Columns)
            {
                DataField df = new DataField();
                df._name = c.Name;
                // The type text is the .NET type name, a space, and the column's bindable-control
                // value.
                df._type = c.DataType.ToString() + " " + c.BindableControl.ToString();
                // _index is the column's zero-based position, which is the order the entries
                // appear in the returned array.
                df._index = i;
                
                i++;
                ar.Add(df);
            }
            Trace.TraceInformation("GetDataFields2 "+i.ToString());
            return ar.ToArray();
        }

        /// <summary>
        /// Only parameters whose DataType is string are returned. A report with no parameters gives
        /// null, but a report whose parameters are all non-string gives an empty array.
        /// </summary>
        public Parameter[] GetTemlateParameters()
        {
            List<Parameter> ar = new List<Parameter>();
            if (_report == null || _report.Parameters == null || _report.Parameters.Count==0)
                return null;
            Parameter p;
            foreach (FastReport.Data.Parameter p1 in _report.Parameters)
            {
                if (p1.DataType != typeof(string))
                    continue;
                p = new Parameter();                   
                p._name =p1.Name; 
                p._description =p1.Description; 
                // A null value is reported as an empty string, so callers always get a non-null
                // _value.
                p._value = p1.Value != null ? p1.Value.ToString() : "";
                ar.Add(p); 
            }

            return ar.ToArray();
        }
        /// <summary>
        /// Only string parameters are set. An unknown name or a non-string parameter is ignored
        /// without setting _sLastError.
        /// </summary>
        public void SetTemlateParameter(string name, string value)
        {          
            FastReport.Data.Parameter p = _report.Parameters.FindByName(name);
            if (p != null)
            {
                if (p.DataType == typeof(string))
                { 
                    try
                    {
                        _report.SetParameterValue(name, value );

                    }
                    catch (Exception ex)
                    {
                        _sLastError = ex.Message;
                        Trace.TraceInformation("SetTemlateParameter Exception" + _sLastError);
                    }
                }
            }
        }

        /// <summary>
        /// Loads data and prepares the report in memory without exporting it; ExportToExcel and
        /// Save can then use the prepared pages. When no report exists, it is created from the last
        /// template path and the file cache is turned off.
        /// </summary>
        public bool Generate(IStream xmlData)
        {
            if (_report == null)
            {
                _report = new FastReport.Report();
                _report.Load(_sTemplateFile);
                _report.UseFileCache = false;
            }
            // A null stream opens the designer. The call then continues to ReadData, which fails
            // on the null stream and returns null, so the method returns false.
            if (xmlData == null)
            {
                _report.Design();
            }
            XmlReader xmlDoc = ReadData(xmlData);
            if (xmlDoc == null)
            {
                Trace.TraceInformation("Generate _xmlDoc == null");  
                return false;
            }

            DataSet data = FromXml(xmlDoc);
            if (data == null) 
            {
                Trace.TraceInformation("Generate _data == null " + xmlDoc.ToString());
                return false;
            }
            string sRegistratedDataSetName = null;
            try
            {
                // The registration name comes from the first data source's ReferenceName and is
                // cut at its first dot. For example, "Data.Orders" has its dot at index 4, so
                // Substring(0, 4) gives "Data". A name with no dot gives an empty string, and so
                // does a report with no data sources.
                sRegistratedDataSetName = _report.Dictionary.DataSources.Count > 0 ?_report.Dictionary.DataSources[0].ReferenceName : "";
                sRegistratedDataSetName = sRegistratedDataSetName.Substring(0, sRegistratedDataSetName.IndexOf('.') > 0 ? sRegistratedDataSetName.IndexOf('.') : 0); 

                // RegisterData binds the DataSet's tables to the report under that name, so
                // Prepare fills the template's data sources from the XML just read.
                _report.RegisterData(data, sRegistratedDataSetName );

                _report.Prepare();
            }
            catch (Exception ex)
            {
                _sLastError = ex.Message;
                // On failure the designer is opened on the current report before false is
                // returned.
                _report.Design();
                Trace.TraceInformation("Generate Exception "+ _sLastError + sRegistratedDataSetName);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Same flow as Generate, but the prepared report is exported as HTML into memory and
        /// returned in outString, which is marshalled to the COM caller as a BSTR. outString stays
        /// empty on any failure.
        /// </summary>
        public bool ExportToHTML(IStream xmlData, [MarshalAs(UnmanagedType.BStr)] out string outString )
        {
            outString = "";
            if (_report == null)
            {
                _report = new FastReport.Report();
                _report.Load(_sTemplateFile);
                _report.UseFileCache = false;

            }
            XmlReader xmlDoc = ReadData(xmlData);
            if (xmlDoc == null)
            {
                Trace.TraceInformation("ExportToHTML _xmlDoc == null");
                return false;
            }

            DataSet data = FromXml(xmlDoc);
            if (data == null)
            {
                Trace.TraceInformation("ExportToHTML _data == null " + xmlDoc.ToString());
                return false;
            }
            string sRegistratedDataSetName = null;
            try
            {
                sRegistratedDataSetName = _report.Dictionary.DataSources.Count > 0 ? _report.Dictionary.DataSources[0].ReferenceName : "";
                sRegistratedDataSetName = sRegistratedDataSetName.Substring(0, sRegistratedDataSetName.IndexOf('.') > 0 ? sRegistratedDataSetName.IndexOf('.') : 0); 
                _report.RegisterData(data, sRegistratedDataSetName);
                _report.Prepare();
                HTMLExport htmlExport = new HTMLExport();
                Stream strmHTML = new MemoryStream();
                _report.Export(htmlExport, strmHTML);

                // The export leaves the stream at its end, so it is rewound before the reader
                // reads the HTML back as text.
                strmHTML.Position = 0;

                StreamReader sr = new StreamReader(strmHTML);
                outString = sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                _sLastError = ex.Message;
                Trace.TraceInformation("ExportToHTML Exception " + _sLastError + sRegistratedDataSetName);
                // After a failure the report is thrown away and rebuilt from the template file.
                // Registered data and prepared pages are dropped, so the next call starts from a
                // clean template.
                _report.Dispose();
                _report = new FastReport.Report();
                _report.Load(_sTemplateFile);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses the "Format" parameter, a list of entries separated by ';', each in the form
        /// type:font name:size:style:color, where color is "r,g,b". For example,
        /// "4:Arial:10:BI:0,0,128" gives a bold italic 10-point Arial HeaderFont and a HeaderColor
        /// of (0,0,128). Type 5 sets the footer font and color instead, and types 0 to 3 are read
        /// but change nothing.
        /// </summary>
        void ReadReportFonts()
        { 
            string sFormat = _report.GetParameterValue("Format") as string;
            if (sFormat == null)
                sFormat = "";
            while (sFormat.Length > 0)
            {//process each font
                int delim = sFormat.IndexOf(';');
                string sFormatFont = delim >= 0 ? sFormat.Substring(0, delim) : sFormat;
                // Cutting the processed entry off the front makes the loop end once the text is
                // used up; the last entry may or may not end with a ';'.
                sFormat = delim >= 0 ? sFormat.Substring(delim + 1) : "";

                string[] font = sFormatFont.Split(':');//line style:font name:size:style:color
                int nPlainType =-1;
                int.TryParse(font[0],out nPlainType); // type of text plain table

                string sFontName = font[1];
                int nFontSize = 8;
                int.TryParse(font[2], out nFontSize);
                var fs = FontStyle.Regular;


                string sFontStyle = font[3];
                // Style letters may appear in any order and combine; an empty style field leaves
                // the font regular.
                if (sFontStyle.IndexOf('B') >= 0)
                    fs |= FontStyle.Bold;
                if (sFontStyle.IndexOf('I') >= 0)
                    fs |= FontStyle.Italic;
                if (sFontStyle.IndexOf('U') >= 0)
                    fs |= FontStyle.Underline;
                if (sFontStyle.IndexOf('S') >= 0)
                    fs |= FontStyle.Strikeout;
                string sColor = font[4];
                string[] color = sColor.Split(',');
                int nRed = 0; int.TryParse(color[0], out nRed);
                int nGreen = 0; int.TryParse(color[1], out nGreen);
                int nBlue = 0; int.TryParse(color[2], out nBlue);

                switch (nPlainType)
                {
                    case 4:
                    // The previous font is disposed before it is replaced, so repeated exports do
                    // not pile up GDI font handles.
                    if (HeaderFont != null)
                        HeaderFont.Dispose();
                    HeaderFont = new Font(sFontName, nFontSize, fs);
                    HeaderColor = Color.FromArgb(nRed, nGreen, nBlue);
                    break;
                    case 5:
                    if (FooterFont != null)
                        FooterFont.Dispose();
                    FooterFont = new Font(sFontName, nFontSize, fs);
                    FooterColor = Color.FromArgb(nRed, nGreen, nBlue);
                    break;
                    case 0:
                    break;
                    case 1:
                    break;
                    case 2:
                    break;
                    case 3:
                    break;
                }

                
            }
        }



        /// <summary>
        /// Per-page margins saved by SetMargins, indexed in page order, so RestoreMargins can
        /// return each page's own values.
        /// </summary>
        List<float> _fOldLeftMargin = new List<float>();
        List<float> _fOldTopMargin = new List<float>();
        List<float> _fOldRightMargin = new List<float>();
        List<float> _fOldBottomMargin = new List<float>();
        bool _bMarginsSaved;

        /// <summary>
        /// Reads the "Margins" parameter as "left:top:right:bottom" and applies the four values to
        /// every page. The text must split into exactly four parts; otherwise nothing is saved or
        /// changed.
        /// </summary>
        void SetMargins()
        {
            string str = _report.GetParameterValue("Margins") as string;            

            if (str!=null && str.Length >0)
            {
                string[] arMargins = str.Split(':');
                if (arMargins.Count() == 4)
                {
                    float nLeft;
                    float nRight;
                    float nTop;
                    float nBottom;

                    nLeft = 0;
                    nRight = 0;
                    nTop = 0;
                    nBottom = 0;

                    // A value the current culture cannot read is tried again with dots turned into
                    // commas, and 10 is used if that also fails.
                    if (!float.TryParse(arMargins[0], out nLeft))
                    {//LibreOffice uses 0.00 format time to time                
                        string s = arMargins[0];
                        s = s.Replace('.', ',');
                        if (!float.TryParse(s, out nLeft))
                            nLeft = 10;
                    }

                    if (!float.TryParse(arMargins[1], out nTop))
                    {
                        string s = arMargins[1];
                        s = s.Replace('.', ',');
                        if (!float.TryParse(s, out nTop))
                            nTop = 10;
                    }

                    if (!float.TryParse(arMargins[2], out nRight))
                    {
                        string s = arMargins[2];
                        s = s.Replace('.', ',');
                        if (!float.TryParse(s, out nRight))
                            nRight = 10;
                    }

                    if (!float.TryParse(arMargins[3], out nBottom))
                    {
                        string s = arMargins[3];
                        s = s.Replace('.', ',');
                        if (!float.TryParse(s, out nBottom))
                            nBottom = 10;
                    }

                    PageCollection arPages = _report.Pages;
                    // The lists are cleared first so that index i always matches the i-th page of
                    // this call and not an earlier one.
                    _fOldLeftMargin.Clear();
                    _fOldTopMargin.Clear();
                    _fOldRightMargin.Clear();
                    _fOldBottomMargin.Clear();

                    foreach (ReportPage p in arPages)
                    {
                        // Each page's original margins are saved in page order, so RestoreMargins
                        // gives every page its own back.
                        _fOldLeftMargin.Add(p.LeftMargin);
                        _fOldTopMargin.Add(p.TopMargin);
                        _fOldRightMargin.Add(p.RightMargin);
                        _fOldBottomMargin.Add(p.BottomMargin);
                        // The flag becomes true only if the report has at least one page, so
                        // RestoreMargins does nothing for a page-less report.
                        _bMarginsSaved = true;

                        

                        p.LeftMargin = nLeft;
                        p.TopMargin = nTop;
                        p.RightMargin = nRight;
                        p.BottomMargin = nBottom;
                    }

                }
            }      
        }
        /// <summary>
        /// This gives each page back the margins SetMargins last saved for it. If SetMargins changed
        /// nothing, the pages keep the template's own margins.
        /// </summary>
        void RestoreMargins()
        {
            if (!_bMarginsSaved)
                return;
            // The flag is cleared before restoring, so a second RestoreMargins call without a new
            // SetMargins does nothing. Indexing by position assumes the page count has not changed
            // since SetMargins.
            _bMarginsSaved = false;
            PageCollection arPages = _report.Pages;
            int i = 0;
            foreach (ReportPage p in arPages)
            {
                p.LeftMargin = _fOldLeftMargin[i];
                p.TopMargin = _fOldTopMargin[i];
                p.RightMargin = _fOldRightMargin[i];
                p.BottomMargin = _fOldBottomMargin[i++];
            }
        }



        /// <summary>
        /// Writes the report as HTML to outputFile. With bPaging on, page height comes from the
        /// "PageHeight" parameter and the HTML export shows its page navigator. Templates named
        /// "Custom Table" first get their header font and color from the "Format" parameter. A sort
        /// expression from SetSorting reorders the first data table before it is registered.
        /// </summary>
        public bool ExportToHTMLFile(IStream xmlData, string outputFile, bool bPaging)
        {
            if (_report == null)
            {
                _report = new FastReport.Report();
                _report.Load(_sTemplateFile);
                _report.UseFileCache = false;
 
            }
            // prevHeight holds each page's height before it was overridden. The pages get them back
            // after export, and only when paging is on.
            List<float> prevHeight= null;
//paging option from template
            if (bPaging)//from dll interface            
                prevHeight = SetPageHeight();

            if (GetTemplateName()== "Custom Table")
            {
                ReadReportFonts();
                // "Text1" is the header text object of the Custom Table template; if it is
                // missing, or no type-4 font entry was found, the header keeps its template style.
                FastReport.TextObject to = _report.FindObject("Text1") as FastReport.TextObject;
                if (to != null && HeaderFont != null)
                {
                    to.Font = HeaderFont;
                    to.TextColor = HeaderColor;
                }
            }

            XmlReader xmlDoc = ReadData(xmlData);
            if (xmlDoc == null)
            {
                Trace.TraceInformation("ExportToHTMLFile _xmlDoc == null");
                return false;
            }

            DataSet data = FromXml(xmlDoc);
            if (data == null)
            {
                Trace.TraceInformation("ExportToHTMLFile _data == null " + xmlDoc.ToString());
                return false;
            }
            if (_sSorting.Length > 0)
            {
                
                // DefaultView.Sort takes a DataView sort expression such as "Name ASC, Amount
                // DESC". ToTable copies the rows in that order, and the copy replaces the first
                // table. Because Add appends, the sorted table ends up last when the DataSet has
                // several tables.
                data.Tables[0].DefaultView.Sort = _sSorting;
                DataTable dt = data.Tables[0].DefaultView.ToTable();
                data.Tables.RemoveAt(0);
                data.Tables.Add(dt);
            }
            string sRegistratedDataSetName = null;
            try
            {
                sRegistratedDataSetName = _report.Dictionary.DataSources.Count > 0 ? _report.Dictionary.DataSources[0].ReferenceName : "";
                sRegistratedDataSetName = sRegistratedDataSetName.Substring(0, sRegistratedDataSetName.IndexOf('.') > 0 ? sRegistratedDataSetName.IndexOf('.') : 0); 
                _report.RegisterData(data, sRegistratedDataSetName);
                _report.Prepare();

                HTMLExport htmlExport = new HTMLExport();

                // Navigator follows bPaging, so page controls appear in the HTML only when paging
                // was requested.
                htmlExport.Navigator = bPaging;
 
 
                _report.Export(htmlExport, outputFile);
                if (bPaging )
                {
                    // The heights are put back by page position, using the list SetPageHeight
                    // returned for the same pages.
                    PageCollection pages = _report.Pages;
                    int i = 0;
                    foreach (ReportPage p in pages)
                        p.PaperHeight = prevHeight[i++];
                }
            }
            catch (Exception ex)
            {
                // As in ExportToHTML, a failure rebuilds the report from the template with the
                // file cache off, dropping any registered data.
                if (_report != null)
                {
                    _report.Dispose();
                    _report = new FastReport.Report();
                    _report.Load(_sTemplateFile);
                    _report.UseFileCache = false;
                }
                _sLastError = ex.Message;
                Trace.TraceInformation("ExportToHTMLFile Exception " + _sLastError + sRegistratedDataSetName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses the "Format", "Fill" and "Groups" parameters and then walks every row of the
        /// "_Employees" data source. Any exception is swallowed, so nothing is reported to the
        /// caller.
        /// </summary>
        void DebugReport()
        {
            try
            {
                string sFormat = _report.GetParameterValue("Format") as string;
                if (sFormat == null)
                    sFormat = "";
                while (sFormat.Length > 0)
                {//process each font
                    int delim = sFormat.IndexOf(';');
                    string sFormatFont = delim >= 0 ? sFormat.Substring(0, delim) : sFormat;
                    sFormat = delim >= 0 ? sFormat.Substring(delim + 1) : "";

                    string[] font = sFormatFont.Split(':');//line style:font name:size:style:color
                    int nPlainType = -1;
                    int.TryParse(font[0], out nPlainType); // type of text plain table

                    string sFontName = font[1];
                    int nFontSize = 8;
                    int.TryParse(font[2], out nFontSize);
                    var fs = FontStyle.Regular;


                    string sFontStyle = font[3];
                    if (sFontStyle.IndexOf('B') >= 0)
                        fs |= FontStyle.Bold;
                    if (sFontStyle.IndexOf('I') >= 0)
                        fs |= FontStyle.Italic;
                    if (sFontStyle.IndexOf('U') >= 0)
                        fs |= FontStyle.Underline;
                    if (sFontStyle.IndexOf('S') >= 0)
                        fs |= FontStyle.Strikeout;
                    string sColor = font[4];
                    string[] color = sColor.Split(',');
                    int nRed = 0; int.TryParse(color[0], out nRed);
                    int nGreen = 0; int.TryParse(color[1], out nGreen);
                    int nBlue = 0; int.TryParse(color[2], out nBlue);

                    switch (nPlainType)
                    {
                        case 1:
                            Font f = new Font(sFontName, nFontSize, fs);
                            break;
                        case 2:
                            f = new Font(sFontName, nFontSize, fs);
                            break;
                        case 3:
                            f = new Font(sFontName, nFontSize, fs);
                            break;
                    }


                }

  //format Fill{31,56,100:255,255,255;31,56,100:247,150,70;} 
                string sFill= _report.GetParameterValue("Fill") as string;
                if (sFill == null)
                    return;
                // "Fill" is split at its first ':' into an odd-line part and an even-line part.
                // Each part is read as three comma-separated numbers, in the order red, then the
                // value held in nBlue, then the value held in nGreen.
                int delimCL = sFill.IndexOf(':');
                if (delimCL < 0)
                    return;
                string sLineOdd = sFill.Substring(0, delimCL);
                string sLineEven = sFill.Substring(delimCL + 1);
                for (int iColor = 0; iColor < 2; iColor++)
                {
                    string stemp = iColor == 0 ? sLineOdd : sLineEven; //0 - odd, 1 - even color
                    int delim = stemp.IndexOf(',');
                    string sRed = stemp.Substring(0, delim);
                    stemp = stemp.Substring(delim + 1);
                    int nRed = 0; int.TryParse(sRed, out nRed);

                    delim = stemp.IndexOf(',');
                    string sBlue = stemp.Substring(0, delim);
                    stemp = stemp.Substring(delim + 1);
                    int nBlue = 0; int.TryParse(sBlue, out nBlue);

                    int nGreen = 0; int.TryParse(stemp, out nGreen);
                    if (iColor == 0)
                        Color.FromArgb(nRed, nBlue, nGreen);
                    else
                        Color.FromArgb(nRed, nBlue, nGreen);
                }
                
  //Groups 3:c:s9:m9;2:c:s9:m9;1:c

                string sGroups = _report.GetParameterValue("Groups") as string;
                 if (sGroups == null)
                    sGroups = "";
                // The value read from the parameter is replaced here by a fixed group string, so
                // the parsing below always runs on that string.
                sGroups = "3:c:s9:m9;2:c:s9:m9;-1:c";

                 while (sGroups.Length > 0)
                {                    
                    int delim = sGroups.IndexOf(';');
                    string sGroup = delim >= 0 ? sGroups.Substring(0, delim) : sGroups;
                    sGroups = delim >= 0 ? sGroups.Substring(delim + 1) : "";
                    bool bFirst = true;
                    //123:c:s5,7:m100,230
                    while (sGroup.Length > 0)
                    {
                        int delim2 = sGroup.IndexOf(':');
                        string sTemp = delim2 >=0 ? sGroup.Substring(0, delim2) : sGroup;
                        sGroup = delim2 >=0 ? sGroup.Substring(delim2 + 1) : "";

                        if (bFirst)
                        {
                            int nIndex = 0;
                            if (int.TryParse(sTemp, out nIndex) && nIndex >= 0)
                            {                                
                            }
                        }
                        else
                        {
                            int nGType = -1;
                            // sTemp[0] assumes every item after the first is non-empty; an empty
                            // item, as in "3::s9", would throw, and the outer catch would end the
                            // method.
                            char cType = sTemp[0];
                            switch (cType)
                            {
                                case 'M': nGType = 2; break;
                                case 'm': nGType = 1; break;
                                case 's': nGType = 0; break;
                                case 'a': nGType = 3; break;

                                default:
                                    break;
                            }
                            ArrayList lstGroupingFields = new ArrayList();
                            if (nGType>=0)
                            {//start text parsing for group fields definition
                                string stemp = sTemp.Substring(1);
                                while (stemp.Length > 0)
                                {
                                    int delim3 = stemp.IndexOf(',');
                                    string ssub = delim3 >= 0 ? stemp.Substring(0, delim3) : stemp;
                                    stemp = delim3 >= 0 ? stemp.Substring(delim3 + 1) : "";
                                    int nGrIndex = 0;
                                    if (int.TryParse(ssub, out nGrIndex))
                                       lstGroupingFields.Add( nGrIndex);                                
                                }
                            }
                            
                        }
                        bFirst = false;
                    }
                }

                FastReport.Data.DataSourceBase source = _report.GetDataSource("_Employees");
                // Init opens the data source so HasMoreRows and Next can walk its rows from the
                // first one.
                source.Init();
                int nColOrders = source.Columns.Count;
                ArrayList arSumm = new ArrayList();
                double nSumm = 1;
                arSumm.Add(nSumm);                
                var nSumm2 = arSumm[0];
                double nSv = (double)nSumm2;
                nSv+=2;
                arSumm[0] = nSv;
                nSumm2 = arSumm[0];
                while (source.HasMoreRows)
                {
                    for (int i = 0; i < nColOrders; i++)
                    {
                        FastReport.Data.Column c =  source.Columns[i];
                        // Each cell is read by column and parsed as a double, with 0 used when the
                        // text is not numeric; a null cell would throw at ToString.
                        object o = source[source.Columns[i]];
                        string s = o.ToString();
                        double nv = 0;
                        if (!double.TryParse(s,out nv))
                            nv = 0;
                    }
                    source.Next();
                }
            }
            catch (Exception ex)
            {               
 
            }
 
        }

        /// <summary>
        /// Exports the report's current prepared pages to an Excel 2007 workbook. Prepare is not
        /// called here, so a Generate or other preparing call must come first.
        /// </summary>
        public bool ExportToExcel(string outputFile)
        {
            try
            {
                Excel2007Export ex = new Excel2007Export();
                ex.PageBreaks = false;// paging is not used anyway
                _report.Export(ex, outputFile);
            }
            catch (Exception ex)
            {
                _sLastError = ex.Message;
                Trace.TraceInformation("ExportToExcel Exception "+_sLastError);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Sets every page's paper width from the "PageWidth" parameter and returns the old widths
        /// in page order. Anything under 50, including text that parses in neither form (TryParse
        /// leaves 0), becomes 210. For example, "148" stays 148, but "30" becomes 210.
        /// </summary>
        List<float> SetPageWidth()
        {
            string sWidth = _report.GetParameterValue("PageWidth") as string;
            if (sWidth == null)
                sWidth = "";
            float nNewWidth;
            if (!float.TryParse(sWidth, out nNewWidth))
            {//LibreOffice uses 0.00 format time to time                
                sWidth = sWidth.Replace('.', ',');
                float.TryParse(sWidth, out nNewWidth);
                // The comma retry handles decimals written with a dot when the current culture
                // expects a comma.
                if (nNewWidth < 50)
                    nNewWidth = 210;//default width for A4 paper
            }
            else
                if (nNewWidth < 50)
                    nNewWidth = 210;//default width for A4 paper

            PageCollection arPages = _report.Pages;
            List<float> arOldWidth = new List<float>();
            foreach (ReportPage p in arPages)
            {
                arOldWidth.Add(p.PaperWidth);
                p.PaperWidth = nNewWidth;
            }
            // Each page's previous width is returned in page order.
            return arOldWidth;
        }
        /// <summary>
        /// Same rules as SetPageWidth for "PageHeight", with 297 as the value for anything under
        /// 50; the returned list lets ExportToHTMLFile put the heights back.
        /// </summary>
        List<float> SetPageHeight()
        {
            string sHeight = _report.GetParameterValue("PageHeight") as string;
            if (sHeight == null)
                sHeight = "";
            float nNewHeight;
            if (!float.TryParse(sHeight, out nNewHeight))
            {//LibreOffice uses 0.00 format time to time                
                sHeight = sHeight.Replace('.', ',');
                float.TryParse(sHeight, out nNewHeight);
                if (nNewHeight < 50)
                    nNewHeight = 297;//default height for A4 paper
            }
            else
                if (nNewHeight < 50)
                    nNewHeight = 297;//default height for A4 paper

            PageCollection arPages = _report.Pages;
            List<float> arOldHeight = new List<float>();
            foreach (ReportPage p in arPages)
            {
                arOldHeight.Add(p.PaperHeight);
                p.PaperHeight = nNewHeight;
            }
            return arOldHeight;
        }

        /// <summary>
        /// Applies the "Margins", "PageWidth" and "PageHeight" parameters and an optional footer,
        /// prepares the report, and exports it to outputFile as PDF. Data is not registered here,
        /// so whatever an earlier call registered is used.
        /// </summary>
        public bool ExportToPDF(string outputFile)
        {
            try
            {                
                // Margins and paper size are overridden only for this export and restored
                // afterwards, also when preparing or exporting throws.
                SetMargins();
                
                // Width and height follow the same parsing and the same 210 and 297 values as
                // SetPageWidth and SetPageHeight. Both are applied in one pass here so a single
                // pair of lists can restore them.
                float nNewWidth;
                string sWidth = _report.GetParameterValue("PageWidth") as string;
                if (sWidth == null)
                    sWidth = "";                
                if (!float.TryParse(sWidth, out nNewWidth))
                {//LibreOffice uses 0.00 format time to time                
                    sWidth = sWidth.Replace('.', ',');
                    float.TryParse(sWidth, out nNewWidth);
                    if (nNewWidth < 50)
                        nNewWidth = 210;//default width for A4 paper
                }
                else
                    if (nNewWidth < 50)
                        nNewWidth = 210;//default width for A4 paper

                float nNewHeight;
                string sHeight = _report.GetParameterValue("PageHeight") as string;
                if (sHeight == null)
                    sHeight = "";                
                if (!float.TryParse(sHeight, out nNewHeight))
                {//LibreOffice uses 0.00 format time to time                
                    sHeight = sHeight.Replace('.', ',');
                    float.TryParse(sHeight, out nNewHeight);
                    if (nNewHeight < 50)
                        nNewHeight = 297;//default height for A4 paper
                }
                else
                    if (nNewHeight < 50)
                        nNewHeight = 297;//default height for A4 paper

                PageCollection arPages = _report.Pages;
                List<float> arOldWidth = new List<float>();
                List<float> arOldHeight = new List<float>();
                foreach (ReportPage p in arPages)
                {
                    arOldHeight.Add(p.PaperHeight);
                    arOldWidth.Add(p.PaperWidth);

                    p.PaperHeight = nNewHeight;
                    p.PaperWidth = nNewWidth;
                }                

//set footer of the report   from  "Footer" parameter             

                string sFooter = _report.GetParameterValue("Footer") as string;
                if (sFooter == null)
                    sFooter = "";
                FastReport.TextObject fo = null;
                if (sFooter.Length > 0)
                {
                    fo =  _report.FindObject(sFooter) as FastReport.TextObject;
                    if (fo != null)
                    {
                        fo.Visible = true;
                        // DoublePass makes Prepare run the report twice, so values known only
                        // after a full pass can appear in the footer.
                        _report.DoublePass = true;
                    }
                }

                try
                {
                    _report.Prepare();

                    PDFExport ex = new PDFExport();
                    _report.Export(ex, outputFile);
                }
                finally
                {
                    // The finally block runs even when Prepare or Export throws, so the template
                    // keeps its own sizes, margins and footer visibility for later calls; the
                    // outer catch then records the error.
                    int i = 0;
                    foreach (ReportPage p in arPages)
                    {
                        p.PaperHeight =arOldHeight[i];
                        p.PaperWidth =arOldWidth[i++];
                    }
                    RestoreMargins();
                    if (fo != null)
                    {
                        fo.Visible = false;
                        _report.DoublePass = false;
                    }
                }
                

            }
            catch (Exception ex)
            {
                _sLastError = ex.Message;
                Trace.TraceInformation("ExportToPDF Exception " + _sLastError);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sort expression applied by ExportToHTMLFile; an empty string means no sorting.
        /// </summary>
        string _sSorting="";
        public void SetSorting(string str)
        {
            _sSorting = str;
        }
        
        /// <summary>
        /// A non-empty path replaces the current report with a prepared report loaded from that
        /// file, such as one written by Save. An empty path shows the report already held.
        /// </summary>
        public bool ShowPrepared(string path)
        {
            if (path.Length > 0)
            {
                if (_report != null)
                    _report.Dispose();
                _report = new FastReport.Report();
                _report.LoadPrepared(path);
            }
            return ShowPrepared();
        }
        /// <summary>
        /// Application.Run shows the preview form and blocks until it closes. The report is then
        /// disposed and set to null, so later calls rebuild it from _sTemplateFile.
        /// </summary>
        public bool ShowPrepared()
        {
            try
            {
                Preview p = new Preview();
                p._report = _report;
                Application.Run(p);
                if (_report != null)
                {
                    _report.Dispose();
                    _report = null;
                }
                // Success and the error text come from the Preview form, which reports failures
                // that happen inside the window.
                if (!p.Success)
                {
                    _sLastError = p._sLastError;
                    return false;
                }
            }
            catch (Exception ex)
            {
                _sLastError = ex.Message;
                if (_report != null)
                {
                    // If showing the preview throws, the designer is opened on the report,
                    // provided it still exists.
                    _report.Design();
                }
                Trace.TraceInformation("Generate Exception"+ _sLastError);
                return false;
            }
            return true;

        }
        /// <summary>
        /// Opens the designer on the current report. Design returning false gives false without
        /// setting _sLastError, and with no report at all the method returns true.
        /// </summary>
        public bool Edit()
        {
            try
            {                
                if (_report != null)
                {
                    bool b =_report.Design();
                    if (!b)
                        return false;
                }
            }
            catch (Exception ex)
            {
                _sLastError = ex.Message;                
                return false;
            }
            return true;

        }
        /// <summary>
        /// Prepares the report with its currently registered data and writes the prepared pages to
        /// path, in the form ShowPrepared(path) can load again.
        /// </summary>
        public bool Save(string path)
        {
            try
            {
                _report.Prepare();
                _report.SavePrepared(path);
            }catch (Exception ex)
            {
                _sLastError = ex.Message;                
                return false;
            }

            return true;
        }
        /// <summary>
        /// The message is overwritten by each later failure and never cleared by a successful call,
        /// so it may describe an earlier error.
        /// </summary>
        public string GetLastError()
        {
            return _sLastError;
        }
        public void SetCustom(bool bCustom)
        {
            _bCustom = bCustom;
        }
        /// <summary>
        /// Removes every column from the "_Employees" table data source so AddCustomField can
        /// rebuild its column list.
        /// </summary>
        public void ClearFields()
        {
            FastReport.Data.DataSourceCollection arDataSources = _report.Dictionary.DataSources;
            foreach (FastReport.Base baseItem in arDataSources)
            {                
                FastReport.Data.TableDataSource sourceEmployees = baseItem as FastReport.Data.TableDataSource;

                if (sourceEmployees != null && sourceEmployees.Name == "_Employees")
                {
                    FastReport.ObjectCollection arChilds = new FastReport.ObjectCollection();
                    // The columns are copied into a separate collection first, so removing them
                    // does not change the collection being iterated.
                    sourceEmployees.GetChildObjects(arChilds);
                    foreach (FastReport.Base baseChild in arChilds)
                    {
                        FastReport.Data.Column column = baseChild as FastReport.Data.Column;
                        if (column != null)
                        {
                            sourceEmployees.RemoveChild(column);
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// The root group is kept apart from _arGroups and always returns 0. Repeated root calls
        /// reuse the same object and only update bCount. Other groups return their index in
        /// _arGroups, which also starts at 0, so the caller tells them apart by bRootGroup.
        /// </summary>
        public int AddCustomGroup(bool bCount, bool bRootGroup)
        {
            if (bRootGroup)
            {
                if (_rootGroup == null)                
                    _rootGroup = new ReportGroup();                
               
                _rootGroup.bCount = bCount;
                return 0;
            }

            if (_arGroups == null)            
                _arGroups = new ArrayList();
                        
            ReportGroup rg = new ReportGroup();
            rg.bCount = bCount;
            return _arGroups.Add(rg);
        }
        /// <summary>
        /// iGroupOrder must be an index returned by AddCustomGroup for a non-root group. Before any
        /// such group exists _arGroups is null and the call throws, and an index outside the list
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public void AddCustomSubCount(int iGroupOrder, int iFieldOrder)
        {
            ReportGroup g = _arGroups[iGroupOrder] as ReportGroup;
            if (g != null)
            {
                if (g.arSubCount == null)
                    g.arSubCount = new ArrayList();

                g.arSubCount.Add(iFieldOrder);
            }
        }

        /// <summary>
        /// The field is recorded in _arFields before the report is touched, so it stays recorded
        /// even if adding the column fails. The alias is used only for the report column.
        /// </summary>
        public void AddCustomField(string fieldName, string aliasName, int fieldType)
        {
            ReportField rf = new ReportField();
            rf.sFieldName = fieldName;
            rf.nFieldType = fieldType;
            if (_arFields == null)
                _arFields = new ArrayList();

            _arFields.Add(rf);
            try
            {
                FastReport.Data.DataSourceCollection arDataSources = _report.Dictionary.DataSources;
                foreach (FastReport.Base baseItem in arDataSources)
                {
                    FastReport.Data.TableDataSource sourceEmployees = baseItem as FastReport.Data.TableDataSource;

                    if (sourceEmployees != null && sourceEmployees.Name == "_Employees")
                    {
                        FastReport.Data.Column c = new FastReport.Data.Column();
                        c.Name = fieldName;
                        c.Alias = aliasName;
                        // Type codes: 0 string, 1 int, 2 decimal with number format, 3 DateTime, 4
                        // decimal with currency format. Any other code leaves the column's default
                        // type.
                        switch (fieldType)
                        {
                            case 0:
                                c.DataType = typeof(string);
                                break;
                            case 1:
                                c.DataType = typeof(int);
                                break;
                            case 2:
                                c.DataType = typeof(decimal);
                                c.Format = FastReport.Data.ColumnFormat.Number;
                                break;
                            case 3:
                                c.DataType = typeof(DateTime);
                                break;
                            case 4:
                                c.DataType = typeof(decimal);
                                c.Format = FastReport.Data.ColumnFormat.Currency;
                                break;

                            default:
                                break;

                        }
                        sourceEmployees.AddChild(c);
                    }
                }
            }catch (Exception ex)
            {
                _sLastError = ex.Message;
                return;
            }
        }

        /// <summary>
        /// Copies the whole COM stream into a MemoryStream and returns an XmlReader over it, or
        /// null with _sLastError set on any failure, including a null stream. Stat supplies the
        /// size, and IStream.Read reads from the stream's current position, so the caller must pass
        /// it positioned at the start.
        /// </summary>
        XmlReader ReadData(IStream data)
        {
            try
            {
                MemoryStream memoryStream = new MemoryStream();

                unsafe
                {
                    int n = 0;
                    // The COM Read call writes the number of bytes read through this pointer,
                    // which points at the local n.
                    IntPtr bytesRead = new IntPtr((void*)&n);
                    System.Diagnostics.Trace.TraceInformation("ReadData Stream ");
                    System.Runtime.InteropServices.ComTypes.STATSTG stat;
                    data.Stat(out stat, 0);
                    System.Diagnostics.Trace.TraceInformation("ReadData Stream SZ "+stat.cbSize.ToString());

                    int nLenBuffer = (int)stat.cbSize;

                    byte[] bytesEvaluated = new byte[nLenBuffer + 1];
                    data.Read(bytesEvaluated, nLenBuffer, bytesRead);
                    System.Diagnostics.Trace.TraceInformation("ReadData Stream Len" + stat.cbSize.ToString()+ " "+ bytesRead.ToString());
                    // All nLenBuffer bytes are written, taken from the buffer; the extra byte
                    // allocated at the end is not copied.
                    memoryStream.Write(bytesEvaluated, 0, nLenBuffer);

                }
                memoryStream.Seek(0, SeekOrigin.Begin);
                memoryStream.Position = 0;
                // The reader reads from the start of the in-memory copy, and the COM stream is not
                // needed after this.
                return XmlReader.Create(memoryStream);
            }
            catch (Exception ex)
            {
                _sLastError = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// ReadXml infers tables from the XML when it carries no schema. For example, a root
        /// element holding repeated &lt;Row&gt; elements with &lt;A&gt; and &lt;B&gt; children
        /// gives a table "Row" with columns A and B. Malformed XML sets _sLastError and returns
        /// null.
        /// </summary>
        DataSet FromXml(XmlReader xml)
        {
            try
            {
                DataSet data = new DataSet();
                data.ReadXml(xml);
                return data;
            }
            catch (Exception ex)
            {
                _sLastError = ex.Message;
                System.Diagnostics.Trace.TraceInformation("FromXml "+ _sLastError +" ");
                return null;
            }
        }


    }
}
