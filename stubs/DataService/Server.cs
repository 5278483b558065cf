// Stands in for the statistics data service (https://www.cbr.ru/dataservice) that the generated
// client IO.Swagger calls: the routes it answers, from data.json beside the assembly.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace DataService
{
    public class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JObject data;

        public Server(int port)
        {
            data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")));
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                int status = 200;
                JToken answer;
                try
                {
                    string path = context.Request.Url.AbsolutePath;
                    answer = Answer(path.Substring(path.LastIndexOf('/') + 1), context.Request.QueryString);
                    if (answer == null)
                        status = 404;
                }
                catch (FormatException e)
                {
                    status = 400;
                    answer = e.Message;
                }

                byte[] body = Encoding.UTF8.GetBytes(answer?.ToString() ?? "");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private JToken Answer(string route, NameValueCollection q)
        {
            switch (route)
            {
                case "publications":
                    return data["publications"];
                case "datasets":
                    return new JArray(data["datasets"].Where(d => Is(d["publicationId"], q["publicationId"])));
                case "measures":
                    return new JObject { ["measure"] = new JArray(data["measures"].Where(m => Is(m["datasetId"], q["datasetId"]))) };
                case "years":
                    var years = Observations(q).Select(o => ((DateTime)o["dt"]).Year).ToList();
                    return new JArray(new JObject { ["fromYear"] = years.Count == 0 ? null : (int?)years.Min(), ["toYear"] = years.Count == 0 ? null : (int?)years.Max() });
                case "data":
                    return new JObject
                    {
                        ["rawData"] = new JArray(Observations(q).Where(o => InYears(((DateTime)o["dt"]).Year, q))),
                        ["headerData"] = new JArray(data["headers"].Where(h => Is(h["datasetId"], q["datasetId"])))
                    };
                case "categoryNew":
                    return new JObject { ["category"] = data["categories"] };
                case "dataNew":
                    var indicators = data["categories"].Where(c => Is(c["categoryId"], q["category"])).Select(c => (int?)c["indicatorId"]).ToList();
                    var rows = data["rowData"].Where(r => indicators.Contains((int?)r["indicatorId"])
                        && InYears(DateTime.ParseExact((string)r["date"], "dd.MM.yyyy", CultureInfo.InvariantCulture).Year, q)
                        && In(r["indicatorId"], q.GetValues("i_ids")) && In(r["measure1Id"], q.GetValues("m1_ids")) && In(r["measure2Id"], q.GetValues("m2_ids"))).ToList();
                    string[] keys = { "indicatorId", "measure1Id", "measure2Id", "unitId" };
                    return new JObject
                    {
                        ["rowData"] = new JArray(rows),
                        ["links"] = new JArray(data["links"].Where(l => rows.Any(r => keys.All(k => JToken.DeepEquals(l[k], r[k])))))
                    };
            }

            return null;
        }

        /// <summary>
        /// Records of the dataset, when it belongs to the publication; the measure filters only
        /// records that have a measure.
        /// </summary>
        private IEnumerable<JToken> Observations(NameValueCollection q)
        {
            var datasets = data["datasets"].Where(d => Is(d["id"], q["datasetId"]) && Is(d["publicationId"], q["publicationId"])).Select(d => (int?)d["id"]).ToList();
            return data["observations"].Where(o => datasets.Contains((int?)o["datasetId"])
                && (o["measureId"] == null || Is(o["measureId"], q["measureId"])));
        }

        private static bool Is(JToken value, string wanted)
        {
            return wanted == null || (int?)value == int.Parse(wanted);
        }

        private static bool In(JToken value, string[] wanted)
        {
            return wanted == null || wanted.Select(w => (int?)int.Parse(w)).Contains((int?)value);
        }

        private static bool InYears(int year, NameValueCollection q)
        {
            return (q["y1"] == null || year >= int.Parse(q["y1"])) && (q["y2"] == null || year <= int.Parse(q["y2"]));
        }
    }
}
