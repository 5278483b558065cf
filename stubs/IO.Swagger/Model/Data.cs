// Stands in for the models of the generated client (IO.Swagger) of the statistics data service:
// a dataset's measures, its years range and its data.
using System;
using System.Collections.Generic;

namespace IO.Swagger.Model
{
    public class Measures
    {
        public List<MeasuresMeasure> Measure { get; set; }
    }

    public class MeasuresMeasure
    {
        public int? Id { get; set; }
        public string Name { get; set; }
    }

    public class Years : List<YearsInner>
    {
    }

    public class YearsInner
    {
        public int? FromYear { get; set; }
        public int? ToYear { get; set; }
    }

    public class Data
    {
        public List<DataRawData> RawData { get; set; }
        public List<DataHeaderData> HeaderData { get; set; }
    }

    public class DataRawData
    {
        public int? RowId { get; set; }
        public int? ColId { get; set; }
        public DateTime? Dt { get; set; }
        public double? ObsVal { get; set; }
    }

    public class DataHeaderData
    {
        public int? Id { get; set; }
        public string Elname { get; set; }
    }
}
