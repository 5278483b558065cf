// Stand-in for the FastReport .NET engine's Report class (not the engine itself: no script, no
// renderer). It loads and saves the plain .frx subset, binds DataSet tables to the dictionary's
// data sources, fills the bands' text objects into prepared pages, saves and loads those pages,
// and hands them to an export or to the preview control.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using FastReport.Data;
using FastReport.Export;
using FastReport.Preview;

namespace FastReport
{
    public class Report : Base, IDisposable
    {
        internal List<ReportPage> PreparedPages = new List<ReportPage>();

        public ReportInfo ReportInfo { get; private set; } = new ReportInfo();
        public Dictionary Dictionary { get; private set; } = new Dictionary();
        /// <summary>
        /// UseFileCache and DoublePass are only stored: Prepare never reads them, whereas the
        /// engine caches prepared pages in files or runs the report twice.
        /// </summary>
        public bool UseFileCache { get; set; }
        public bool DoublePass { get; set; }
        public PreviewControl Preview { get; set; }

        public PageCollection Pages
        {
            get
            {
                PageCollection pages = new PageCollection();
                pages.AddRange(Items.OfType<ReportPage>());
                return pages;
            }
        }

        public ParameterCollection Parameters
        {
            get { return Dictionary.Parameters; }
        }

        public void Load(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            Items.Clear();
            ReportInfo = new ReportInfo();
            Dictionary = new Dictionary();
            Frx.Read(this, doc.DocumentElement);
        }

        public void Save(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(Frx.Write(doc, this, null));
            doc.Save(fileName);
        }

        public void LoadPrepared(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            PreparedPages = doc.DocumentElement.ChildNodes.OfType<XmlElement>().Select(e =>
            {
                ReportPage page = new ReportPage();
                Frx.Read(page, e);
                return page;
            }).ToList();
        }

        public void SavePrepared(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("PreparedPages");
            foreach (ReportPage page in PreparedPages)
                root.AppendChild(Frx.Write(doc, page, null));
            doc.AppendChild(root);
            doc.Save(fileName);
        }

        public DataSourceBase GetDataSource(string name)
        {
            return Dictionary.DataSources.Find(d => d.Name == name);
        }

        public void SetParameterValue(string name, object value)
        {
            // Only a parameter that already exists can be set here, while the engine creates a
            // parameter that is missing.
            Parameters.FindByName(name).Value = value;
        }

        public object GetParameterValue(string name)
        {
            Parameter p = Parameters.FindByName(name);
            return p != null ? p.Value : null;
        }

        public Base FindObject(string name)
        {
            return AllObjects().FirstOrDefault(o => o.Name == name);
        }

        // Each table binds to the data source whose reference name is "name.Table", or whose name is
        // the table's name.
        public void RegisterData(DataSet data, string name)
        {
            // Only data sources already in the dictionary are bound, and a table that matches none
            // is skipped, whereas the engine registers a new data source for such a table.
            foreach (DataTable table in data.Tables)
                foreach (DataSourceBase source in Dictionary.DataSources)
                    if (source.ReferenceName == name + "." + table.TableName || source.Name == table.TableName)
                        source.Table = table;
        }

        // Stands for the designer: no window is opened.
        public bool Design()
        {
            return true;
        }

        /// <summary>
        /// Returns nothing, unlike the engine's Prepare, which returns a bool telling whether the
        /// report was prepared.
        /// </summary>
        public void Prepare()
        {
            PreparedPages.Clear();
            foreach (ReportPage page in Pages)
            {
                ReportPage sheet = null;
                float y = 0;
                BandBase header = page.Items.OfType<PageHeaderBand>().FirstOrDefault();
                BandBase footer = page.Items.OfType<PageFooterBand>().FirstOrDefault();
                float bottom = (page.PaperHeight - page.TopMargin - page.BottomMargin) * ReportPage.Mm - (footer != null ? footer.Height : 0);

                void Place(IEnumerable<TextObject> texts, float top)
                {
                    foreach (TextObject t in texts.Where(t => t.Visible))
                        sheet.AddChild(new TextObject { Name = t.Name, Left = page.LeftMargin * ReportPage.Mm + t.Left, Top = page.TopMargin * ReportPage.Mm + top + t.Top,
                            Width = t.Width, Height = t.Height, Text = Calc(t.Text), Font = t.Font, TextColor = t.TextColor });
                }
                void Print(IEnumerable<TextObject> texts, float height)
                {
                    if (sheet == null || y > 0 && y + height > bottom)
                    {
                        if (sheet != null && footer != null)
                            Place(footer.Texts, bottom);
                        sheet = new ReportPage { PaperWidth = page.PaperWidth, PaperHeight = page.PaperHeight, LeftMargin = page.LeftMargin,
                            TopMargin = page.TopMargin, RightMargin = page.RightMargin, BottomMargin = page.BottomMargin };
                        PreparedPages.Add(sheet);
                        y = 0;
                        if (header != null)
                            Print(header.Texts, header.Height);
                    }
                    Place(texts, y);
                    y += height;
                }

                Print(new TextObject[0], 0);
                foreach (BandBase band in page.Items.OfType<BandBase>())
                {
                    if (band is ReportTitleBand)
                        Print(band.Texts, band.Height);
                    DataBand data = band as DataBand;
                    if (data == null)
                        continue;
                    DataSourceBase source = GetDataSource(data.DataSource) ?? throw new Exception("Unknown data source: " + data.DataSource);
                    List<Column> columns = source.Columns;
                    float width = (page.PaperWidth - page.LeftMargin - page.RightMargin) * ReportPage.Mm / Math.Max(columns.Count, 1);
                    IEnumerable<TextObject> Cells(Func<Column, string> text) => columns.Select((c, i) => new TextObject { Left = i * width, Width = width, Height = band.Height, Text = text(c) });
                    bool table = !data.Texts.Any();
                    if (table)
                        Print(Cells(c => c.Alias), band.Height);
                    for (source.Init(); source.HasMoreRows; source.Next())
                        Print(table ? Cells(c => "[" + source.Name + "." + c.Name + "]") : data.Texts, band.Height);
                }
                if (footer != null)
                    Place(footer.Texts, bottom);
            }
        }

        // Replaces each [Parameter] and [Source.Column] in the text by its value.
        string Calc(string text)
        {
            return Regex.Replace(text ?? "", @"\[([^\[\]]+)\]", m =>
            {
                string name = m.Groups[1].Value;
                Parameter p = Parameters.FindByName(name);
                if (p != null)
                    return Convert.ToString(p.Value);
                int dot = name.IndexOf('.');
                DataSourceBase source = dot > 0 ? GetDataSource(name.Substring(0, dot)) : null;
                Column column = source != null ? source.Columns.Find(c => c.Name == name.Substring(dot + 1)) : null;
                if (column == null)
                    throw new Exception("Unknown name in expression: " + m.Value);
                return source.Text(column);
            });
        }

        public void Export(ExportBase export, Stream stream)
        {
            if (PreparedPages.Count == 0)
                throw new Exception("The report is not prepared");
            export.Export(this, stream);
        }

        public void Export(ExportBase export, string fileName)
        {
            MemoryStream stream = new MemoryStream();
            Export(export, stream);
            File.WriteAllBytes(fileName, stream.ToArray());
        }

        // Shows the prepared pages in the preview control set in Preview.
        public void ShowPrepared()
        {
            if (PreparedPages.Count == 0)
                throw new Exception("The report is not prepared");
            // With Preview left unset this fails, whereas the engine opens its own preview window
            // when no control is set.
            Preview.Show(this);
        }

        public void Dispose()
        {
            Items.Clear();
            PreparedPages.Clear();
        }
    }
}
