// Stand-in for SQL Server's System.Data.SqlClient: a command whose T-SQL text TSqlBatch runs on
// PostgreSQL.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace System.Data.SqlClient
{
    public sealed class SqlCommand : DbCommand
    {
        private readonly SqlParameterCollection _parameters = new SqlParameterCollection();

        public SqlCommand(string commandText, SqlConnection connection)
            : this(commandText, connection, null)
        {
        }

        public SqlCommand(string commandText, SqlConnection connection, SqlTransaction transaction)
        {
            CommandText = commandText;
            Connection = connection;
            Transaction = transaction;
            CommandType = CommandType.Text;
        }

        public override string CommandText { get; set; }

        /// <summary>
        /// Starts at 0 and has no effect, unlike SqlClient, whose default is 30 seconds and which
        /// stops longer commands with a timeout error.
        /// </summary>
        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SqlConnection Connection { get; set; }

        public new SqlTransaction Transaction { get; set; }

        public new SqlParameterCollection Parameters => _parameters;

        protected override DbConnection DbConnection
        {
            get { return Connection; }
            set { Connection = (SqlConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return Transaction; }
            set { Transaction = (SqlTransaction)value; }
        }

        protected override DbParameterCollection DbParameterCollection => _parameters;

        /// <summary>
        /// Does nothing, unlike SqlClient, which tries to stop a running command.
        /// </summary>
        public override void Cancel()
        {
        }

        /// <summary>
        /// Does nothing, unlike SqlClient, which prepares the command on the server.
        /// </summary>
        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlParameter();
        }

        public override int ExecuteNonQuery()
        {
            return Run().RecordsAffected;
        }

        public override object ExecuteScalar()
        {
            var results = Run().Results;
            return results.Count > 0 && results[0].Rows.Count > 0 ? results[0].Rows[0][0] : null;
        }

        /// <summary>
        /// The behavior argument is ignored, so CloseConnection, for one, leaves the connection
        /// open when the reader closes, unlike SqlClient.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var results = Run().Results;
            return new DataTableReader(results.Count > 0 ? results.ToArray() : new[] { new DataTable() });
        }

        private TSqlBatch Run()
        {
            // Stored procedures are refused, unlike SqlClient, which runs
            // CommandType.StoredProcedure.
            if (CommandType != CommandType.Text)
            {
                throw new NotSupportedException("Only text commands are supported.");
            }
            var batch = new TSqlBatch(Connection.Inner, _parameters);
            batch.Execute(CommandText);
            return batch;
        }
    }

    public sealed class SqlParameter : DbParameter
    {
        private SqlDbType? _sqlDbType;

        public SqlParameter()
        {
            Direction = ParameterDirection.Input;
            SourceVersion = DataRowVersion.Current;
        }

        /// <summary>
        /// The type given, else the one that SqlClient infers from the value.
        /// </summary>
        public SqlDbType SqlDbType
        {
            get { return _sqlDbType ?? TSqlBatch.InferSqlDbType(Value); }
            set { _sqlDbType = value; }
        }

        /// <summary>
        /// Kept apart from SqlDbType: setting one leaves the other unchanged, unlike SqlClient,
        /// where each follows the other.
        /// </summary>
        public override DbType DbType { get; set; }

        public override ParameterDirection Direction { get; set; }

        public override bool IsNullable { get; set; }

        public override string ParameterName { get; set; }

        public override int Size { get; set; }

        public override string SourceColumn { get; set; }

        public override bool SourceColumnNullMapping { get; set; }

        public override object Value { get; set; }

        public override void ResetDbType()
        {
            _sqlDbType = null;
        }
    }

    public sealed class SqlParameterCollection : DbParameterCollection
    {
        private readonly List<SqlParameter> _items = new List<SqlParameter>();

        public SqlParameter Add(string parameterName, SqlDbType sqlDbType)
        {
            var parameter = new SqlParameter { ParameterName = parameterName, SqlDbType = sqlDbType };
            _items.Add(parameter);
            return parameter;
        }

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new SqlParameter { ParameterName = parameterName, Value = value };
            _items.Add(parameter);
            return parameter;
        }

        public new SqlParameter this[string parameterName] => _items[IndexOf(parameterName)];

        public override int Count => _items.Count;

        public override object SyncRoot => _items;

        public override int Add(object value)
        {
            _items.Add((SqlParameter)value);
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var value in values)
            {
                Add(value);
            }
        }

        public override void Clear()
        {
            _items.Clear();
        }

        public override bool Contains(object value)
        {
            return _items.Contains(value as SqlParameter);
        }

        public override bool Contains(string value)
        {
            return IndexOf(value) >= 0;
        }

        public override void CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)_items).CopyTo(array, index);
        }

        public override System.Collections.IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public override int IndexOf(object value)
        {
            return _items.IndexOf(value as SqlParameter);
        }

        public override int IndexOf(string parameterName)
        {
            return _items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value)
        {
            _items.Insert(index, (SqlParameter)value);
        }

        public override void Remove(object value)
        {
            _items.Remove(value as SqlParameter);
        }

        public override void RemoveAt(int index)
        {
            _items.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            _items.RemoveAt(IndexOf(parameterName));
        }

        protected override DbParameter GetParameter(int index)
        {
            return _items[index];
        }

        protected override DbParameter GetParameter(string parameterName)
        {
            return this[parameterName];
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            _items[index] = (SqlParameter)value;
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            _items[IndexOf(parameterName)] = (SqlParameter)value;
        }
    }

    /// <summary>
    /// Fills and updates through DbDataAdapter; rows are sent one at a time.
    /// </summary>
    public sealed class SqlDataAdapter : DbDataAdapter
    {
        public SqlDataAdapter()
        {
        }

        public SqlDataAdapter(SqlCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public new SqlCommand SelectCommand
        {
            get { return (SqlCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }

        public new SqlCommand InsertCommand
        {
            get { return (SqlCommand)base.InsertCommand; }
            set { base.InsertCommand = value; }
        }

        /// <summary>
        /// Any size is accepted; rows still go one at a time.
        /// </summary>
        public override int UpdateBatchSize
        {
            // Reads always give 1 whatever was set, unlike SqlClient, which returns the stored
            // value.
            get { return 1; }
            set { }
        }
    }
}
