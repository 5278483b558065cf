// Stands in for the generated client (IO.Swagger) of the statistics data service: GETs the
// service's routes under basePath and reads the JSON answers with Newtonsoft.Json.
using IO.Swagger.Model;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace IO.Swagger.Api
{
    public class DefaultApi
    {
        private readonly string basePath;

        public DefaultApi(string basePath)
        {
            this.basePath = basePath.TrimEnd('/');
        }

        public Publications PublicationsGet()
        {
            return Get<Publications>("/publications");
        }

        public Datasets DatasetsGet(int? publicationId)
        {
            return Get<Datasets>("/datasets", "publicationId", publicationId);
        }

        public Measures MeasuresGet(int? datasetId)
        {
            return Get<Measures>("/measures", "datasetId", datasetId);
        }

        public Years YearsGet(int? datasetId, int? measureId)
        {
            return Get<Years>("/years", "datasetId", datasetId, "measureId", measureId);
        }

        public Data DataGet(int? y1, int? y2, int? datasetId, int? publicationId, int? measureId)
        {
            return Get<Data>("/data", "y1", y1, "y2", y2, "publicationId", publicationId, "datasetId", datasetId, "measureId", measureId);
        }

        public CategoryNew CategoryNewGet()
        {
            return Get<CategoryNew>("/categoryNew");
        }

        public DataNew DataNewGet(int? category, int? y1, int? y2, List<int?> iIds, List<int?> m1Ids = null, List<int?> m2Ids = null)
        {
            return Get<DataNew>("/dataNew", "category", category, "y1", y1, "y2", y2, "i_ids", iIds, "m1_ids", m1Ids, "m2_ids", m2Ids);
        }

        /// <summary>
        /// Query parameters come in name, value pairs; a null value is left out and a list
        /// repeats its name once per id.
        /// </summary>
        private T Get<T>(string route, params object[] query)
        {
            var parts = new List<string>();
            for (int i = 0; i < query.Length; i += 2)
            {
                var values = query[i + 1] as IEnumerable ?? new[] { query[i + 1] };
                foreach (var value in values)
                {
                    if (value != null)
                        parts.Add(query[i] + "=" + value);
                }
            }

            // An HTTP error status comes out as WebClient's WebException, unlike the generated
            // client, which throws its own ApiException carrying the status code.
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                string url = basePath + route + (parts.Count == 0 ? "" : "?" + string.Join("&", parts));
                return JsonConvert.DeserializeObject<T>(client.DownloadString(url));
            }
        }
    }
}
