/*
 * Gives every model deriving from ObjectBase<T> a ToString that returns the same JSON-like text as
 * the extension helpers, walking the public properties of T by reflection. Nested IObjectBase
 * values are written through their own ToString, other non-string collections go through the
 * IEnumerable extension, and properties declared with a type from a namespace ending in
 * .CoreFramework are written as non-serializable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using Bralavia.Buckets.Application.Services.ExtensionsMethods;
using Bralavia.Buckets.Application.Services.Interfaces;

namespace Bralavia.Buckets.Application.Services;

/// <summary>
/// Abstract class for service
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class ObjectBase<T> : IObjectBase
{
    /// <summary>
    /// 2 is for the last comma + space that should be removed
    /// </summary>
    private const int SEPARATOR_LENGTH = 2;

    /// <summary>
    /// Override ToString
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        // Properties are read from typeof(T), so a class passing itself as T, as the models do,
        // has all its public properties written.
        return ToJson((T)Convert.ChangeType(this, typeof(T)));
    }

    /// <summary>
    /// ToJson serializer
    /// </summary>
    /// <param name="objectToJson"></param>
    /// <returns></returns>
    protected virtual string ToJson(T objectToJson)
    {
        var stringBuilder = new StringBuilder();

        stringBuilder.Append("{");

        foreach (var prop in typeof(T).GetProperties())
        {
            var val = prop.GetValue(objectToJson, null);

            if (val != null)
            {
                var objectBase = val as IObjectBase;

                if (objectBase != null)
                {
                    val = objectBase.ToString();
                }

                // The objectBase check keeps a nested model, already turned into a string above,
                // from being enumerated into characters; string properties are excluded because a
                // string is itself an IEnumerable.
                if (val is IEnumerable valEnum && (prop.PropertyType != typeof(string)) && (objectBase == null))
                {
                    val = valEnum.ToJson();
                }

                var prefNamespaceAssembly = prop.PropertyType.Namespace;

                if (prefNamespaceAssembly.EndsWith(".CoreFramework"))
                {
                    val = @"non-serializable";
                }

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
}
