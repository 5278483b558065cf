/*
 * Walks the user through choosing a publication, a dataset and, for type1 datasets, a measure
 * through a generated REST client whose base address comes from the ApiLink app setting. It then
 * fetches the year range and data and writes them to an Excel sheet. Each choice is checked in a
 * retry loop before the next API call uses it. Raw records are grouped by row id into sheet rows,
 * with one column per header entry. The workbook is saved as export.xlsx in the working directory
 * and passed to Process.Start.
 */
using IO.Swagger.Model;
using OpenXmlExcel;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

namespace TestAppClient
{
    class Program
    {
        /// <summary>
        /// Values match the numeric Type of a dataset, which is cast to this enum. Only type1
        /// changes the flow, by adding the measure prompt.
        /// </summary>
        enum sType
        {
            type1=1,
            type2=2,
            type3=3,
            type4=4
        }

        static void Main(string[] args)
        {
            Console.WriteLine("Пример создания excel файла с помощью Open API");

            // -1 marks an id not yet chosen. MeasureID stays -1 for every dataset type except
            // type1, and is still passed to YearsGet and DataGet.
            int PublicationID = -1;
            int DatasetsID = -1;
            sType TypeData;
            int MeasureID = -1;
            string userinput = "";
            string DataName = "";

            IO.Swagger.Api.DefaultApi api = new IO.Swagger.Api.DefaultApi(ConfigurationManager.AppSettings["ApiLink"]);

            //Получение списка действующих публикаций
            Console.WriteLine("*** Publications ***");
            Publications publications = api.PublicationsGet();

            foreach (var pub in publications)
            {
                Console.WriteLine(string.Format("id:{0} name:{1}, NoActive: {2} ", pub.Id, pub.CategoryName, pub.NoActive));
            }

            Console.WriteLine("Type Publications ID:");
            while (true)
            {
                userinput = Console.ReadLine();

                // Only an input that parses, matches a listed publication and has NoActive equal
                // to 0 ends the loop. Anything else prints Error and asks again.
                if (int.TryParse(userinput, out PublicationID) && publications.Find(m => m.Id == PublicationID) is PublicationsInner obj && obj.NoActive == 0)
                    break;
                else
                    Console.WriteLine("Error...");
            }

            //Получение списка наборов данных для публикации
            Console.WriteLine("*** Datasets ***");
            Datasets datasets = api.DatasetsGet(PublicationID);

            foreach (var ds in datasets)
            {
                Console.WriteLine(string.Format("id:{0} name:{1} type:{2}", ds.Id, ds.Name, ds.Type));
            }

            Console.WriteLine("Type DatasetsID:");
            while (true)
            {
                userinput = Console.ReadLine();

                if (int.TryParse(userinput, out DatasetsID))
                {
                    if (datasets.Find(m => m.Id == DatasetsID) is DatasetsInner d)
                    {
                        // The cast is not range-checked. A type of 7 gives an sType that is simply
                        // not type1, so no measure is asked for.
                        TypeData = (sType)d.Type.Value;
                        DataName = d.Name;
                        break;
                    }
                }

                Console.WriteLine("Error...");
            }

            //Если нужна только текущая кассификация получаем ID текущей классификации
            if (TypeData == sType.type1)
            {
                //Получение списка классификаций
                Console.WriteLine("*** Measures ***");
                Measures measureList = api.MeasuresGet(DatasetsID);
                foreach(var measure in measureList.Measure)
                {
                    Console.WriteLine(string.Format("id:{0} name:{1}", measure.Id, measure.Name));
                }
                Console.WriteLine("Type MeasureID:");
                while (true)
                {
                    userinput = Console.ReadLine();

                    // Any integer ends the loop. It is not compared against the listed measure
                    // ids.
                    if(int.TryParse(userinput, out MeasureID))
                    {
                        break;
                    }
                    else
                        Console.WriteLine("Error...");
                }
            }

            Console.WriteLine();
            //Получение диапазона дат
            Console.WriteLine("*** Years range ***");
            int FromYear = 0;
            int ToYear = 0;

            Years years = api.YearsGet(DatasetsID, MeasureID);

            // Only the first Years entry is read; an empty list, or an entry without both bounds,
            // means there is no data to request.
            if (years.Count == 0 || years[0].FromYear == null || years[0].ToYear == null)
            {
                Console.WriteLine("Ошибка, данных не найдено");
            }
            else
            {
                FromYear = years[0].FromYear.Value;
                ToYear = years[0].ToYear.Value;

                //Получение данных для выбранного набора данных
                Data data = api.DataGet(FromYear, ToYear, DatasetsID, PublicationID, MeasureID);

                // An empty result prints the error, and no workbook is created.
                if(data.RawData.Count==0)
                {
                    Console.WriteLine("Ошибка, данных не найдено");
                }
                else
                {
                    Console.WriteLine(string.Format("All data - ok! From: {0} to: {1} Rows: {2}", FromYear, ToYear, data.RawData.Count));

                    //Генерация excel файла
                    ExcelWorkBook excelWorkBook = new ExcelWorkBook();
                    excelWorkBook.GenerateXLSX(@"export.xlsx");
                    var wsData = excelWorkBook.CreateExcelWorksheet(@"data");
                    CellProperty CellPropHeader = new CellProperty { Font = new Font("Arial", 11, FontStyle.Bold) };

                    //Получаем заголовки
                    wsData.InsertCellInWorksheet(1, 1, "Дата", CellPropHeader);
                    // col starts at 2 and is pre-incremented, so the first header goes to column 3
                    // and column 2 stays blank. For example, headers A and B land in columns 3 and
                    // 4. The same start is used for data rows.
                    int col = 2;
                    foreach (var header in data.HeaderData)
                    {
                        wsData.InsertCellInWorksheet(1, ++col, header.Elname, CellPropHeader);
                    }

                    // Группируем строки
                    int row = 2;
                    // GroupBy keeps the order in which each RowId first appears, so sheet rows
                    // follow that order from row 2 down.
                    var rows = (from m in data.RawData group m by m.RowId into g select g);
                    foreach (var gr in rows)
                    {
                        var cols = gr.ToList();
                        // This looks up the first raw record with this RowId, which is the same
                        // record as the group's first element. Its Dt fills column 1.
                        var dt = data.RawData.FirstOrDefault(m => m.RowId == gr.Key).Dt;

                        wsData.InsertCellInWorksheet(row, 1, dt, null);
                        col = 2;
                        foreach (var header in data.HeaderData)
                        {
                            // If several records in the row share a ColId, only the first is
                            // written. Writing an empty string when none matches keeps later
                            // values under their own headers.
                            var cell = cols.FirstOrDefault(m => m.ColId == header.Id);
                            if (cell != null)
                            {
                                wsData.InsertCellInWorksheet(row, ++col, cell.ObsVal, null);
                            }
                            else
                            {
                                wsData.InsertCellInWorksheet(row, ++col, "", null); ///Если в наборе данных не будет значения для ячейки будет пустая
                            }
                        }
                        row++;
                    }

                    // Save must come before Close so the inserted cells are written to
                    // export.xlsx.
                    excelWorkBook.Save();
                    excelWorkBook.Close();

                    Console.WriteLine("All Done. Data stored to export.xlsx");

                    //Запускаем программный просмотр файла
                    Process.Start("export.xlsx");
                }
            }
        }
    }
}
