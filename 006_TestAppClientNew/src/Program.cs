/*
 * Fetches a category list and two filtered data sets from the service client and writes each to
 * its own CSV file through CsvWriter. The category file uses the client's CategoryNewCategory type
 * directly. Each data file joins the returned row data with its links on four ids and projects
 * every match into RowModel. RowModel's Description attributes supply the readable header cells.
 */
using IO.Swagger.Api;
using IO.Swagger.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Text;

namespace TestAppClientNew
{
    class Program
    {
        static void Main(string[] args)
        {
            // Code page 1251 is the same encoding CsvWriter uses when it is given a file name, so
            // Cyrillic text is encoded the same way on the console and in the files.
            Console.OutputEncoding = Encoding.GetEncoding(1251);
            Console.WriteLine("Пример работы с API Сервиса получения данных с помощью методов categoryNew и dataNew ");
            // Создаем клиента метода сервиса запросом к сборке
            var apiInstance = new DefaultApi(ConfigurationManager.AppSettings["ApiLink"]);

            // Запрашиваем справочник
            var resultC = apiInstance.CategoryNewGet();

            // Записываем справочник categoryNew в CSV
            using (var business_entities_csv = new CsvWriter("categoryNew.csv"))
                {
                    // Запись заголовка
                    business_entities_csv.WriteHeader<CategoryNewCategory>();
                    // Запись строк
                    foreach (CategoryNewCategory be in resultC.Category)
                    {
                        // Each category becomes one line whose cells follow the same field order
                        // WriteHeader used, so values stay under their headers.
                        business_entities_csv.WriteRow<CategoryNewCategory>(be);
                    }
                }


            Console.WriteLine($"**** Получаем данные одним запросом" +
                $"\r\n  пример: \"Денежно - кредитная статистика - Структура денежной массы\" - \"Денежный агрегат М2 + Широкая денежная масса\" " +
                $"\r\nc 2021 по 2023 ****");
            // The numeric arguments are passed to the client unchanged; the list holds nullable
            // ints because that is the element type the call takes.
            var result = apiInstance.DataNewGet(5, 2021, 2023,
                new List<int?>(new int?[] { 7, 8 }));
            // Записываем данные с CSV в один файл
            using (var business_entities_csv = new CsvWriter("data.csv"))
            {
                // Запись заголовка - объявляем класс модели для читаемых заголовков из Description
                business_entities_csv.WriteHeader<RowModel>();
                // Запись строк - объединяем в строках модели данных и модель связок и преобразуем объекты в объекты модели description 
                var resultGet = result.RowData.Join(
                     result.Links,
                     p => new { p.IndicatorId, p.Measure1Id, p.Measure2Id, p.UnitId },
                    c => new { c.IndicatorId, c.Measure1Id, c.Measure2Id, c.UnitId },
                    (p, c) => new RowModel()
                     {
                         date = p.Date,
                         periodicity = p.Periodicity,
                         indicator_name=c.IndicatorName,
                         measure1_name = c.Measure1Name,
                         measure2_name = c.Measure2Name,
                         obs_val = p.ObsVal,
                         un_name = c.UnName
                     }
                    );
                // The Join is deferred and only runs here, inside the using block. It is an inner
                // join: a data row with no link of equal IndicatorId, Measure1Id, Measure2Id and
                // UnitId is dropped, and a row matching two links is written twice.
                foreach (var be in resultGet)
                {
                    business_entities_csv.WriteRow(be);
                }
            }

            Console.WriteLine($"**** Получаем данные одним запросом с большей фильтрацией:" +
                $"\r\n Статистика процентных ставок - По депозитам - В целом по Российской Федерации" +
                $"\r\nc 2021 по 2023 ****");
            // Same call as above with two more id lists, which narrow the request further.
            var result2 = apiInstance.DataNewGet(18, 2021, 2023,
                new List<int?>(new int?[] { 38 }),
                new List<int?>(new int?[] { 3, 4 }),
                new List<int?>(new int?[] { 9, 10})
                );

            using (var business_entities_csv = new CsvWriter("data2.csv"))
            {
                business_entities_csv.WriteHeader<RowModel>();
                // Anonymous-type keys compare by the values of all four ids, so nullable ids match
                // only when both sides are equal or both are null.
                var resultGet = result2.RowData.Join(
                     result2.Links,
                     p => new { p.IndicatorId, p.Measure1Id, p.Measure2Id, p.UnitId },
                    c => new { c.IndicatorId, c.Measure1Id, c.Measure2Id, c.UnitId },
                    (p, c) => new RowModel()
                     {
                         date = p.Date,
                         periodicity = p.Periodicity,
                         indicator_name = c.IndicatorName,
                         measure1_name = c.Measure1Name,
                         measure2_name = c.Measure2Name,
                         obs_val = p.ObsVal,
                         un_name = c.UnName
                     }
                    );
                foreach (var be in resultGet)
                {
                    business_entities_csv.WriteRow(be);
                }
            }

            Console.WriteLine($"Все гтово...");
        }
    }

    /// <summary>
    /// Модель для записи циклом в CSV при записи выгрузки
    /// Используется для использования заголовка с Description вместо явного исопльзования классов DataNewRowData и DataNewLinks
    /// </summary>
    public class RowModel
    {
        /// <summary>
        /// The header reads the hidden backing field of each auto-property, recovers the property
        /// name from between its angle brackets and writes this Description text quoted.
        /// </summary>
        [Description("отчетная дата")]
        public string date { get; set; }
        [Description("периодичность")]
        public string periodicity { get; set; }
        [Description("наименование показателя")]
        public string indicator_name { get; set; }
        [Description("наименование первого разреза")]
        public string measure1_name { get; set; }
        [Description("наименование второго разреза")]
        public string measure2_name { get; set; }
        [Description("значение наблюдения")]
        public decimal? obs_val { get; set; }
        [Description("наименование единицы измерения")]
        public string un_name { get; set; }
    }
}
