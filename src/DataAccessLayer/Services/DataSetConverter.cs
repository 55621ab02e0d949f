using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Bralavia.Buckets.Application.DataAccessLayer.Services;

/// <summary>
/// DataSetConverter class
/// </summary>
public class DataSetConverter : IDataSetConverter
{
    /// <summary>
    /// Private class for tuple data
    /// </summary>
    /// <typeparam name="T1"></typeparam>
    /// <typeparam name="T2"></typeparam>
    private sealed class Tuple<T1, T2>
    {
        /// <summary>
        /// Tuple constructor
        /// </summary>
        public Tuple()
        {
        }

        /// <summary>
        /// Tuple constructor
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        public Tuple(T1 value1, T2 value2)
        {
            Value1 = value1;
            Value2 = value2;
        }

        /// <summary>
        /// Tuple value 1
        /// </summary>
        public T1 Value1 { get; set; }

        /// <summary>
        /// Tuple value 2
        /// </summary>
        public T2 Value2 { get; set; }
    }

    /// <summary>
    /// Convert a table to an IList
    /// </summary>
    /// <param name="table"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public IList<T> Convert<T>(DataTable table) where T : class, new()
    {
        // Column-to-property pairs are resolved once per table and reused for every row.
        var listProperties = new List<Tuple<DataColumn, PropertyInfo>>();
        var listResults = new List<T>();

        // A null table returns an empty list, never null.
        if (table == null)
        {
            return listResults;
        }

        foreach (var propObj in typeof(T).GetProperties())
        {
            // Matching is by property name against column name; properties without a column, or
            // without a setter, keep their default value.
            if (propObj.CanWrite && table.Columns.Contains(propObj.Name))
            {
                listProperties.Add(new Tuple<DataColumn, PropertyInfo>(table.Columns[propObj.Name], propObj));
            }
        }

        foreach (DataRow dataRow in table.Rows)
        {
            // Null rows are kept as null entries so the result has one entry per table row.
            if (dataRow == null)
            {
                listResults.Add(null);
            }
            else
            {
                var item = new T();

                foreach (var tuple in listProperties)
                {
                    var val = dataRow[tuple.Value1];

                    // DBNull becomes null, so a nullable or reference property receives null;
                    // SetValue throws if the property is a non-nullable value type.
                    if (val is DBNull)
                    {
                        val = null;
                    }

                    // The column value is set as is, so its type must already match the property
                    // type or SetValue throws.
                    tuple.Value2.SetValue(item, val, null);
                }

                listResults.Add(item);
            }
        }

        return listResults;
    }
}
