// Stands in for the models of the generated client (IO.Swagger) of the statistics data service:
// publications and their datasets.
using System.Collections.Generic;

namespace IO.Swagger.Model
{
    public class Publications : List<PublicationsInner>
    {
    }

    public class PublicationsInner
    {
        public int? Id { get; set; }
        public string CategoryName { get; set; }
        public int? NoActive { get; set; }
    }

    public class Datasets : List<DatasetsInner>
    {
    }

    public class DatasetsInner
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public int? Type { get; set; }
    }
}
