// Stand-in for SQL Server's System.Data.SqlClient: a connection to a PostgreSQL server through
// Npgsql. The connection string is Npgsql's.
using System.Data;
using System.Data.Common;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner;

        public SqlConnection(string connectionString)
        {
            Inner = new NpgsqlConnection(connectionString);
        }

        public override string ConnectionString
        {
            get { return Inner.ConnectionString; }
            set { Inner.ConnectionString = value; }
        }

        public override string Database => Inner.Database;

        public override string DataSource => Inner.DataSource;

        public override string ServerVersion => Inner.ServerVersion;

        public override ConnectionState State => Inner.State;

        public override void Open()
        {
            Inner.Open();
        }

        public override void Close()
        {
            Inner.Close();
        }

        public new SqlTransaction BeginTransaction()
        {
            return new SqlTransaction(this, Inner.BeginTransaction());
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlTransaction(this, Inner.BeginTransaction(isolationLevel));
        }

        public override void ChangeDatabase(string databaseName)
        {
            Inner.ChangeDatabase(databaseName);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCommand(null, this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Stand-in for SQL Server's transaction: commands on its connection run inside it.
    /// </summary>
    public sealed class SqlTransaction : DbTransaction
    {
        private readonly NpgsqlTransaction _inner;

        /// <summary>
        /// Here a command with no Transaction set still runs inside this transaction, whereas
        /// SqlClient throws when the connection has a pending local transaction.
        /// </summary>
        internal SqlTransaction(SqlConnection connection, NpgsqlTransaction inner)
        {
            Connection = connection;
            _inner = inner;
        }

        /// <summary>
        /// Stays set after Commit or Rollback, unlike SqlClient, where it becomes null once the
        /// transaction is finished.
        /// </summary>
        public new SqlConnection Connection { get; }

        protected override DbConnection DbConnection => Connection;

        public override IsolationLevel IsolationLevel => _inner.IsolationLevel;

        public override void Commit()
        {
            _inner.Commit();
        }

        public override void Rollback()
        {
            _inner.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
