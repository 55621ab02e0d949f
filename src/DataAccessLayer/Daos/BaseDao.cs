/*
 * Runs SQL text or stored procedures inside a transaction supplied by the caller, either filling a
 * DataSet or returning the affected row count. Both methods reject a null transaction, cast its
 * connection and transaction to the SqlClient types, and add each dictionary entry as a parameter
 * named by its key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Bralavia.Buckets.Application.DataAccessLayer.Daos
{
    public class BaseDao
    {
        /// <summary>
        /// A maxRows of zero or less fills every row of every result set; a positive value fills at
        /// most that many rows, starting at record 0, into a table named "Table". For example,
        /// maxRows 50 over a 200-row result gives 50 rows.
        /// </summary>
        public virtual DataSet ExecuteAdapterFill(
            IDbTransaction transaction,
            string commandText,
            int maxRows = 0,
            CommandType commandType = CommandType.Text,
            IDictionary<string, object> parameters = null)
        {
            var result = new DataSet();

            // The check comes before the casts below, which would otherwise fail on the null
            // transaction's Connection.
            if (transaction == null)
            {
                throw new Exception("IDbTransaction null");
            }

            // The casts throw InvalidCastException unless the transaction is a SqlTransaction;
            // binding the command to it lets the query see that transaction's uncommitted work.
            using (var cmd = new SqlCommand(commandText, (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                cmd.CommandText = commandText;
                cmd.CommandType = commandType;

                if (parameters != null)
                {
                    foreach (var kvp in parameters)
                    {
                        // AddWithValue infers each parameter's SQL type from the value's runtime
                        // type; keys must match the parameter names used in the command text.
                        cmd.Parameters.AddWithValue(kvp.Key, kvp.Value);
                    }
                }

                using (var sqlDataAdapter = new SqlDataAdapter(cmd))
                {
                    if (maxRows <= 0)
                    {
                        sqlDataAdapter.Fill(result);
                    }
                    else
                    {
                        sqlDataAdapter.Fill(result, 0, maxRows, "Table");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the row count reported by SQL Server: the number of affected rows for INSERT,
        /// UPDATE and DELETE, and -1 for other statements.
        /// </summary>
        public virtual int ExecuteNonQuery(
            IDbTransaction transaction,
            string commandText,
            CommandType commandType = CommandType.Text,
            IDictionary<string, object> parameters = null)
        {
            if (transaction == null)
            {
                throw new Exception("IDbTransaction null");
            }

            using (var cmd = new SqlCommand(commandText, (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                cmd.CommandText = commandText;
                cmd.CommandType = commandType;
                if (parameters != null)
                {
                    foreach (var kvp in parameters)
                    {
                        cmd.Parameters.AddWithValue(kvp.Key, kvp.Value);
                    }
                }

                return cmd.ExecuteNonQuery();
            }
        }
    }
}
