// Stand-in for the content gateway: the data it serves, held in memory and loaded at start from a
// small text file (data/gateway.txt). Field values are typed after UniversalFieldHelper.
using System;
using System.Collections.Generic;
using System.IO;
using BriroVio.Middleware.FieldTypes;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;

namespace BriroVio.ContentGatewayServer
{
    public class GatewayData
    {
        public readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        /// <summary>
        /// The other lines of the file (news, directory, history, ...), by their first word.
        /// </summary>
        public readonly Dictionary<string, List<string[]>> Lines = new Dictionary<string, List<string[]>>();
        public readonly Dictionary<int, SortedDictionary<string, SortedDictionary<int, IFieldType>>> Tables =
            new Dictionary<int, SortedDictionary<string, SortedDictionary<int, IFieldType>>>();

        public static GatewayData Load(string fileName)
        {
            GatewayData data = new GatewayData();
            foreach (string line in File.ReadAllLines(fileName))
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                {
                    continue;
                }
                switch (words[0])
                {
                    case "user":
                        data.Users[words[1]] = words[2];
                        break;
                    case "record":
                        data.Update(int.Parse(words[1]), words[2], words, 3);
                        data.All("record").Add(words);
                        break;
                    default:
                        data.All(words[0]).Add(words);
                        break;
                }
            }
            return data;
        }

        public List<string[]> All(string keyword)
        {
            List<string[]> lines;
            if (!Lines.TryGetValue(keyword, out lines))
            {
                Lines[keyword] = lines = new List<string[]>();
            }
            return lines;
        }

        /// <summary>
        /// The words of a line from index on, joined again.
        /// </summary>
        public static string Text(string[] words, int index)
        {
            return string.Join(" ", words, index, words.Length - index);
        }

        /// <summary>
        /// Sets fields of a record (creating it) from words "id=value" from index on. Returns the
        /// fields that were set.
        /// </summary>
        public SortedDictionary<int, IFieldType> Update(int table, string symbol, string[] words, int index)
        {
            SortedDictionary<string, SortedDictionary<int, IFieldType>> records;
            if (!Tables.TryGetValue(table, out records))
            {
                Tables[table] = records = new SortedDictionary<string, SortedDictionary<int, IFieldType>>(StringComparer.Ordinal);
            }
            SortedDictionary<int, IFieldType> record;
            if (!records.TryGetValue(symbol, out record))
            {
                records[symbol] = record = new SortedDictionary<int, IFieldType>();
            }
            SortedDictionary<int, IFieldType> changed = new SortedDictionary<int, IFieldType>();
            foreach (KeyValuePair<int, string> value in Values(words, index))
            {
                changed[value.Key] = record[value.Key] = ParseField(value.Key, value.Value);
            }
            return changed;
        }

        /// <summary>
        /// The "id=value" words from index on; a word without '=' continues the value before it.
        /// </summary>
        public static List<KeyValuePair<int, string>> Values(string[] words, int index)
        {
            List<KeyValuePair<int, string>> values = new List<KeyValuePair<int, string>>();
            for (int i = index; i < words.Length; i++)
            {
                int equals = words[i].IndexOf('=');
                if (equals > 0)
                {
                    values.Add(new KeyValuePair<int, string>(int.Parse(words[i].Substring(0, equals)), words[i].Substring(equals + 1)));
                }
                else
                {
                    KeyValuePair<int, string> last = values[values.Count - 1];
                    values[values.Count - 1] = new KeyValuePair<int, string>(last.Key, last.Value + " " + words[i]);
                }
            }
            return values;
        }

        public static IFieldType ParseField(int fieldId, string text)
        {
            IFieldType field = FieldTypeFactory.Instance.Create((FieldTypeEnum)UniversalFieldHelper.g_universalFieldHelperList[fieldId].Type);
            TRational trational = field as TRational;
            if (trational != null)
            {
                // A price is given without tick and trends, and sent as unchanged.
                Rational value = new Rational();
                value.FromString(text);
                trational.Set(value, Tick.TickUnchanged, Trend.TrendUnchanged, Trend.TrendUnchanged);
            }
            else
            {
                ((BaseFieldType)field).FromString(text);
            }
            return field;
        }
    }
}
