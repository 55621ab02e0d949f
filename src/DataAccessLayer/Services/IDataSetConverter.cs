namespace Bralavia.Buckets.Application.DataAccessLayer.Services
{
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Interface for conversion from DataSet into a list of object.
    /// </summary>
    public interface IDataSetConverter
    {
        /// <summary>
        /// Convert table data to list of ancestor T.
        /// </summary>
        /// <typeparam name="T">Class inheritance.</typeparam>
        /// <param name="table">Table data</param>
        /// <returns>List of items.</returns>
        IList<T> Convert<T>(DataTable table) where T : class, new();
    }
}
