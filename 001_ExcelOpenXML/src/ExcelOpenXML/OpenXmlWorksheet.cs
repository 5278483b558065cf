using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using A = DocumentFormat.OpenXml.Drawing;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace ExcelOpenXML
{
    /// <summary>
    /// A worksheet being written: rows, column definitions, merged ranges and one bar chart drawn
    /// from key/value pairs. Elements go where the worksheet schema orders them: cols before
    /// sheetData, then mergeCells, then drawing.
    /// </summary>
    internal class OpenXmlWorksheet : IOpenXmlWorksheet
    {
        private readonly Dictionary<string, IOpenXmlColumn> _columns;
        private readonly List<string> _chartKeys;
        private readonly List<double> _chartValues;
        private ChartPart _chartPart;
        private int _chartType;
        private string _chartTitle;
        /// <summary>
        /// A LegendPositionValues code.
        /// </summary>
        private int _legendPosition = (int)C.LegendPositionValues.Right;
        private bool _showLabels;
        private bool _showValue;
        private bool _showName;
        private bool _showPercentage;

        public OpenXmlWorksheet(Worksheet worksheet)
        {
            Worksheet = worksheet;
            _columns = new Dictionary<string, IOpenXmlColumn>();
            _chartKeys = new List<string>();
            _chartValues = new List<double>();
        }

        public Worksheet Worksheet { get; set; }

        public IOpenXmlDocument Parent { get; set; }

        /// <summary>
        /// Appends a row numbered one past the rows already in the sheet data.
        /// </summary>
        public IOpenXmlRow AddRow()
        {
            SheetData sheetData = Worksheet.GetFirstChild<SheetData>();
            Row row = new Row() { RowIndex = (uint)(sheetData.Elements<Row>().Count() + 1) };
            sheetData.Append(row);

            OpenXmlRow openXmlRow = new OpenXmlRow(row);
            openXmlRow.Parent = this;
            return openXmlRow;
        }

        /// <summary>
        /// Defines the sheet column sColumnName (letters such as "B") with the heading columnName,
        /// which AddCell writes when asked for a header cell.
        /// </summary>
        public IOpenXmlColumn AddColumn(string columnName, string sColumnName)
        {
            Columns columns = Worksheet.GetFirstChild<Columns>();
            if (columns == null)
            {
                columns = Worksheet.InsertBefore(new Columns(), Worksheet.GetFirstChild<SheetData>());
            }

            uint index = ColumnNumber(sColumnName);
            Column column = new Column() { Min = index, Max = index, Width = 20, CustomWidth = true };
            columns.Append(column);

            OpenXmlColumn openXmlColumn = new OpenXmlColumn(column, columnName);
            openXmlColumn.Parent = this;
            _columns[sColumnName] = openXmlColumn;
            return openXmlColumn;
        }

        /// <summary>
        /// The columns added so far, keyed by their sheet column letters.
        /// </summary>
        public Dictionary<string, IOpenXmlColumn> ColumnMapping()
        {
            return _columns;
        }

        public void MergeCells(IOpenXmlCell cell1, IOpenXmlCell cell2)
        {
            MergeCells mergeCells = Worksheet.GetFirstChild<MergeCells>();
            if (mergeCells == null)
            {
                mergeCells = Worksheet.InsertAfter(new MergeCells(), Worksheet.GetFirstChild<SheetData>());
            }

            mergeCells.Append(new MergeCell() { Reference = cell1.GetName() + ":" + cell2.GetName() });
        }

        /// <summary>
        /// Adds the drawing and chart parts and anchors the chart over columns F to M. chartType is
        /// a BarDirectionValues code: 0 horizontal bars, 1 vertical columns.
        /// </summary>
        public void AddBarChart(int chartType)
        {
            _chartType = chartType;

            WorksheetPart worksheetPart = Worksheet.WorksheetPart;
            DrawingsPart drawingsPart = worksheetPart.AddNewPart<DrawingsPart>();
            _chartPart = drawingsPart.AddNewPart<ChartPart>();
            Worksheet.Append(new Drawing() { Id = worksheetPart.GetIdOfPart(drawingsPart) });

            drawingsPart.WorksheetDrawing = new Xdr.WorksheetDrawing(
                new Xdr.TwoCellAnchor(
                    new Xdr.FromMarker(new Xdr.ColumnId("5"), new Xdr.ColumnOffset("0"), new Xdr.RowId("1"), new Xdr.RowOffset("0")),
                    new Xdr.ToMarker(new Xdr.ColumnId("13"), new Xdr.ColumnOffset("0"), new Xdr.RowId("20"), new Xdr.RowOffset("0")),
                    new Xdr.GraphicFrame(
                        new Xdr.NonVisualGraphicFrameProperties(
                            new Xdr.NonVisualDrawingProperties() { Id = 2U, Name = "Chart 1" },
                            new Xdr.NonVisualGraphicFrameDrawingProperties()),
                        new Xdr.Transform(new A.Offset() { X = 0, Y = 0 }, new A.Extents() { Cx = 0, Cy = 0 }),
                        new A.Graphic(new A.GraphicData(new C.ChartReference() { Id = drawingsPart.GetIdOfPart(_chartPart) })
                        {
                            Uri = "http://schemas.openxmlformats.org/drawingml/2006/chart"
                        })) { Macro = "" },
                    new Xdr.ClientData()));

            BuildChart();
        }

        public void AddChartIntData(string key, int data)
        {
            AddChartDoubleData(key, data);
        }

        public void AddChartDoubleData(string key, double data)
        {
            _chartKeys.Add(key);
            _chartValues.Add(data);
            BuildChart();
        }

        public void SetChartTitle(string title)
        {
            _chartTitle = title;
            BuildChart();
        }

        /// <summary>
        /// pos is a LegendPositionValues code: 0 bottom, 1 top right, 2 left, 3 right, 4 top. Other
        /// values give the right.
        /// </summary>
        public void SetLegendPosition(int pos)
        {
            _legendPosition = Enum.IsDefined(typeof(C.LegendPositionValues), pos) ? pos : (int)C.LegendPositionValues.Right;
            BuildChart();
        }

        /// <summary>
        /// bShow false leaves the bars unlabelled; otherwise each label shows the value, the key
        /// and the percentage as asked.
        /// </summary>
        public void SetLabelOptions(bool bShow, bool bValue, bool bName, bool bPercentage)
        {
            _showLabels = bShow;
            _showValue = bValue;
            _showName = bName;
            _showPercentage = bPercentage;
            BuildChart();
        }

        /// <summary>
        /// Letters to a one-based column number, ignoring any row digits: "B" gives 2, "AA3" 27.
        /// </summary>
        internal static uint ColumnNumber(string reference)
        {
            uint number = 0;
            foreach (char c in reference.ToUpperInvariant().Where(char.IsLetter))
            {
                number = number * 26 + (uint)(c - 'A' + 1);
            }

            return number;
        }

        /// <summary>
        /// Rebuilds the chart from the pairs and options held so far, so the setters may come in
        /// any order. Does nothing before AddBarChart.
        /// </summary>
        private void BuildChart()
        {
            if (_chartPart == null)
            {
                return;
            }

            C.StringLiteral keys = new C.StringLiteral(new C.PointCount() { Val = (uint)_chartKeys.Count });
            C.NumberLiteral values = new C.NumberLiteral(new C.PointCount() { Val = (uint)_chartValues.Count });
            for (int i = 0; i < _chartKeys.Count; i++)
            {
                keys.Append(new C.StringPoint(new C.NumericValue(_chartKeys[i])) { Index = (uint)i });
                values.Append(new C.NumericPoint(new C.NumericValue(_chartValues[i].ToString(CultureInfo.InvariantCulture))) { Index = (uint)i });
            }

            bool horizontal = _chartType == (int)C.BarDirectionValues.Bar;
            C.BarChart barChart = new C.BarChart(
                new C.BarDirection() { Val = horizontal ? C.BarDirectionValues.Bar : C.BarDirectionValues.Column },
                new C.BarGrouping() { Val = C.BarGroupingValues.Clustered },
                new C.VaryColors() { Val = true },
                new C.BarChartSeries(new C.Index() { Val = 0U }, new C.Order() { Val = 0U },
                    new C.CategoryAxisData(keys), new C.Values(values)));
            if (_showLabels)
            {
                barChart.Append(new C.DataLabels(new C.ShowLegendKey() { Val = false }, new C.ShowValue() { Val = _showValue },
                    new C.ShowCategoryName() { Val = _showName }, new C.ShowSeriesName() { Val = false },
                    new C.ShowPercent() { Val = _showPercentage }, new C.ShowBubbleSize() { Val = false }));
            }
            barChart.Append(new C.AxisId() { Val = 1U }, new C.AxisId() { Val = 2U });

            C.Chart chart = new C.Chart();
            if (_chartTitle != null)
            {
                chart.Append(new C.Title(new C.ChartText(new C.RichText(new A.BodyProperties(), new A.ListStyle(),
                    new A.Paragraph(new A.Run(new A.Text(_chartTitle))))), new C.Overlay() { Val = false }));
            }
            chart.Append(new C.AutoTitleDeleted() { Val = _chartTitle == null });
            chart.Append(new C.PlotArea(new C.Layout(), barChart,
                new C.CategoryAxis(new C.AxisId() { Val = 1U }, new C.Scaling(new C.Orientation() { Val = C.OrientationValues.MinMax }),
                    new C.Delete() { Val = false }, new C.AxisPosition() { Val = horizontal ? C.AxisPositionValues.Left : C.AxisPositionValues.Bottom },
                    new C.CrossingAxis() { Val = 2U }),
                new C.ValueAxis(new C.AxisId() { Val = 2U }, new C.Scaling(new C.Orientation() { Val = C.OrientationValues.MinMax }),
                    new C.Delete() { Val = false }, new C.AxisPosition() { Val = horizontal ? C.AxisPositionValues.Bottom : C.AxisPositionValues.Left },
                    new C.MajorGridlines(), new C.CrossingAxis() { Val = 1U })));
            chart.Append(new C.Legend(new C.LegendPosition() { Val = (C.LegendPositionValues)_legendPosition }, new C.Overlay() { Val = false }));
            chart.Append(new C.PlotVisibleOnly() { Val = true });

            _chartPart.ChartSpace = new C.ChartSpace(chart);
        }
    }
}
