using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace TestAppClientNew
{
    /// <summary>
    /// Использовать токстовое имя с Description
    /// Иметь возможность изменения разделителя
    /// Иметь возможность изменения формата даты
    /// 
    /// </summary>
    public class CsvWriter : IDisposable
    {
        StreamWriter _writer;
        public string delimiter { get; set; } = ";";
        public string quote { get; set; } = "\"";
        public string dateFormat { get; set; } = "dd.MM.yyyy";

        public CsvWriter(Stream sw)
        {
            _writer = new StreamWriter(sw);
        }

        public CsvWriter(string fileName) {
            // An existing file is overwritten, not appended to, and the text is written in code
            // page 1251.
            _writer = new StreamWriter(fileName, false, Encoding.GetEncoding(1251));
        }

        /// <summary>
        /// Функция формирует из поля класса его описание читаемым текстом по атрибуту Description
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fld"></param>
        /// <returns></returns>
        private string GetNameFromTP<T>(FieldInfo fld)
        {
            // Auto-property backing fields are named "<Name>k__BackingField", so splitting on '<'
            // and '>' yields three parts with the property name in the middle; any other field
            // name yields one part and is written as is.
            var s = fld.Name.Split('<', '>');
            if (s.Length == 3)
            {
                // GetProperty looks up only public properties, so a backing field of a non-public
                // property gives null here.
                var d = Attribute.GetCustomAttribute(typeof(T).GetProperty(s[1]), typeof(DescriptionAttribute)) as DescriptionAttribute;
                if (d != null)
                {
                    return EscapingStr(d.Description);
                }
                else
                {
                    return s[1];
                }
            }
            else
            {
                return fld.Name;
            }
        }

        /// <summary>
        /// Обрамление строки кавычками если необходимо и дублирование кавычек для содержания их в ячейке
        /// </summary>
        public string EscapingStr(string val)
        {
            // Every value passed here is always quoted, and any quote inside it is doubled;
            // for example, 'a"b' becomes '"a""b"'.
            return quote + val.Replace(quote, quote + quote) + quote;
        }

        /// <summary>
        /// Запись заголовка исходя из полей класса и его описанием по атрибуту
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public bool WriteHeader<T>()
        {
            // The header and each row list the same fields, so their column order is the same only
            // while both use the same reflection query on the same type.
            FieldInfo[] fields = typeof(T).GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
            _writer.WriteLine(
                string.Join(delimiter, fields.Select(m => GetNameFromTP<T>(m)).ToArray())
                );
            return true;
        }

        /// <summary>
        /// Запись строки данных из объекта полменно заполненного
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool WriteRow<T>(T data)
        {
            var values = new List<string>();

            // Only instance non-public fields are read, so with auto-properties every property is
            // written through its backing field.
            FieldInfo[] fieldInfos = typeof(T).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField);

            foreach (var fieldInfo in fieldInfos)
            {
                // A null string becomes an empty cell with no quotes, while an empty string
                // becomes a pair of quotes.
                if (fieldInfo.FieldType == typeof(string))
                {
                    var value = fieldInfo.GetValue(data)?.ToString();
                    if (value == null)
                    {
                        values.Add("");
                    }
                    else
                    {
                        values.Add(EscapingStr(value));
                    }
                }
                else if (fieldInfo.FieldType == typeof(DateTime))
                {
                    var dt = fieldInfo.GetValue(data);
                    // A non-nullable DateTime field never reads back as null, so this check adds
                    // nothing for the date branch.
                    if ( dt == null)
                        values.Add("");
                    DateTime d = Convert.ToDateTime(dt);

                    values.Add(quote + d.ToString(dateFormat) + quote);
                }
                else
                {
                    // Numbers, including decimal? values, are written with the current culture's
                    // format and without quotes; a null nullable value gives an empty cell.
                    values.Add($"{fieldInfo.GetValue(data)}");
                }
            }
            _writer.WriteLine(string.Join(delimiter, values.ToArray()));
            return true;
        }

        public void Dispose()
        {
            // Only the writer is closed here; closing it also closes the stream it wraps,
            // including one passed in by the caller.
            if(_writer != null)
            {
                _writer.Close();
            }
        }
    }
}
