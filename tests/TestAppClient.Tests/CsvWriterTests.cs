/*
 * Checks CsvWriter on a three-column sample: the header uses a property's Description where one is
 * set, fields are separated by semicolons, dates print as dd.MM.yyyy, and quoted values have inner
 * quotes doubled.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using TestAppClientNew;
using Xunit;

namespace TestAppClient.Tests
{
    public class CsvWriterTests
    {
        public class Sample
        {
            [Description("дата \"отчёта\"")]
            public DateTime When { get; set; }
            public string Text { get; set; }
            public decimal? Value { get; set; }
        }

        [Fact]
        public void TextIsQuotedWithQuotesDoubledAndNullsLeftEmpty()
        {
            var stream = new MemoryStream();
            using (var csv = new CsvWriter(stream))
            {
                csv.WriteHeader<Sample>();
                csv.WriteRow(new Sample { When = new DateTime(2023, 12, 31), Text = "a\"b;c", Value = null });
                csv.WriteRow(new Sample { When = new DateTime(2024, 1, 2), Text = "", Value = 2 });
                csv.WriteRow(new Sample { When = new DateTime(2024, 1, 3), Text = null, Value = -1 });
            }

            // An empty string still gets quotes, while a null string or a null number leaves
            // nothing between separators; the last empty item is the newline after the final row.
            Assert.Equal(new[]
            {
                "\"дата \"\"отчёта\"\"\";Text;Value",
                "\"31.12.2023\";\"a\"\"b;c\";",
                "\"02.01.2024\";\"\";2",
                "\"03.01.2024\";;-1",
                ""
            }, Encoding.UTF8.GetString(stream.ToArray()).Split(new[] { Environment.NewLine }, StringSplitOptions.None));
        }
    }
}
