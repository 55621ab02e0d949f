/*
 * Builds JSON-like text for logging from lists and objects: each list overload writes its items
 * between square brackets separated by a comma and space, and the object overload writes each
 * non-null public property as Name : 'value' between braces. Every builder appends a separator
 * after each entry and strips the last one at the end, so empty input still yields "[]" or "{}".
 * The output is not strict JSON, since names are unquoted and values are single-quoted text from
 * ToString.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Bralavia.Buckets.Application.Services.ExtensionsMethods;

/// <summary>
/// ObjectBase extension methods
/// </summary>
public static class ObjectBaseExtensions
{
    /// <summary>
    /// 2 is for the last comma + space that should be removed
    /// </summary>
    private const int SEPARATOR_LENGTH = 2;

    /// <summary>
    /// List to json
    /// </summary>
    /// <param name="data"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static string ToJson<T>(this IList<T> data) where T : class, new()
    {
        var stringBuilder = new StringBuilder();

        stringBuilder.Append("[");

        if (data != null)
        {
            foreach (var item in data)
            {
                // Each item is cast back to T so the generic object overload below writes it,
                // giving one brace block per element.
                stringBuilder.Append(ToJson((T)Convert.ChangeType(item, typeof(T))));
                stringBuilder.Append(", ");
            }

            // Length 1 means only the opening bracket is present, so an empty list keeps "[" and
            // ends as "[]"; otherwise the trailing ", " is cut.
            if (stringBuilder.Length > 1)
            {
                stringBuilder.Remove(stringBuilder.Length - SEPARATOR_LENGTH, SEPARATOR_LENGTH);
            }
        }

        stringBuilder.Append("]");

        return stringBuilder.ToString();
    }

    /// <summary>
    /// ToJson from object
    /// </summary>
    /// <param name="objectToJson"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static string ToJson<T>(T objectToJson) where T : class, new()
    {
        var stringBuilder = new StringBuilder();

        stringBuilder.Append("{");

        foreach (var prop in typeof(T).GetProperties())
        {
            var val = prop.GetValue(objectToJson, null);

            if (val != null)
            {
                // Values come from the value's ToString, so a property holding a list shows its
                // type name rather than its items; value-type properties are never null and so
                // always appear.
                stringBuilder.Append(string.Format("{0} : '{1}', ", prop.Name, val));
            }
        }

        if (stringBuilder.Length > 1)
        {
            stringBuilder.Remove(stringBuilder.Length - SEPARATOR_LENGTH, SEPARATOR_LENGTH);
        }

        stringBuilder.Append("}");

        return stringBuilder.ToString();
    }

    /// <summary>
    /// IList of long toJson
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public static string ToJson(this IList<long> data)
    {
        var stringBuilder = new StringBuilder();

        stringBuilder.Append("[");

        if (data != null)
        {
            foreach (var id in data)
            {
                // For ids 3 and 7 the builder holds "[3, 7, " before trimming and "[3, 7]" after.
                stringBuilder.Append(id.ToString());
                stringBuilder.Append(", ");
            }

            if (stringBuilder.Length > 1)
            {
                stringBuilder.Remove(stringBuilder.Length - SEPARATOR_LENGTH, SEPARATOR_LENGTH);
            }
        }

        stringBuilder.Append("]");

        return stringBuilder.ToString();
    }

    /// <summary>
    /// IEnumerable to json
    /// </summary>
    /// <param name="list"></param>
    /// <returns></returns>
    public static string ToJson(this IEnumerable list)
    {
        var stringBuilder = new StringBuilder();

        stringBuilder.Append("[");

        if (list != null)
        {
            foreach (object item in list)
            {
                // Null items are written as empty text.
                stringBuilder.Append(item?.ToString() + ", ");
            }

            if (stringBuilder.Length > 1)
            {
                stringBuilder.Remove(stringBuilder.Length - SEPARATOR_LENGTH, SEPARATOR_LENGTH);
            }
        }

        stringBuilder.Append("]");

        return stringBuilder.ToString();
    }
}
