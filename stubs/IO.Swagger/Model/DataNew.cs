// Stands in for the models of the generated client (IO.Swagger) of the statistics data service:
// the categoryNew reference and the dataNew rows with their links (names of the ids).
using System.Collections.Generic;

namespace IO.Swagger.Model
{
    public class CategoryNew
    {
        public List<CategoryNewCategory> Category { get; set; }
    }

    public class CategoryNewCategory
    {
        public int? CategoryId { get; set; }
        public string CategoryName { get; set; }
        public int? IndicatorId { get; set; }
        public string IndicatorName { get; set; }
    }

    public class DataNew
    {
        public List<DataNewRowData> RowData { get; set; }
        public List<DataNewLinks> Links { get; set; }
    }

    public class DataNewRowData
    {
        public int? IndicatorId { get; set; }
        public int? Measure1Id { get; set; }
        public int? Measure2Id { get; set; }
        public int? UnitId { get; set; }
        public string Date { get; set; }
        public string Periodicity { get; set; }
        public decimal? ObsVal { get; set; }
    }

    public class DataNewLinks
    {
        public int? IndicatorId { get; set; }
        public int? Measure1Id { get; set; }
        public int? Measure2Id { get; set; }
        public int? UnitId { get; set; }
        public string IndicatorName { get; set; }
        public string Measure1Name { get; set; }
        public string Measure2Name { get; set; }
        public string UnName { get; set; }
    }
}
