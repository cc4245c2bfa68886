// Stands in for Microsoft.Data.SqlClient: each type wraps its System.Data.SqlClient namesake, so the same
// T-SQL goes to the same server; what SQL Server alone answers still needs one. Disposal is also async, for `await using`.
// When SQLSERVER_DATA names a folder, a connection opens SqlServerStandIn there instead (see its header).
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Classic = System.Data.SqlClient;

namespace Microsoft.Data.SqlClient
{
    public sealed class SqlConnectionEncryptOption
    {
        public static readonly SqlConnectionEncryptOption Optional = new SqlConnectionEncryptOption(false);
        public static readonly SqlConnectionEncryptOption Mandatory = new SqlConnectionEncryptOption(true);

        private SqlConnectionEncryptOption(bool encrypt) => Encrypt = encrypt;

        internal bool Encrypt { get; }
    }

    public sealed class SqlConnectionStringBuilder
    {
        private readonly Classic.SqlConnectionStringBuilder inner;

        public SqlConnectionStringBuilder() => inner = new Classic.SqlConnectionStringBuilder();

        public SqlConnectionStringBuilder(string connectionString) => inner = new Classic.SqlConnectionStringBuilder(connectionString);

        public string DataSource { get => inner.DataSource; set => inner.DataSource = value; }
        public string InitialCatalog { get => inner.InitialCatalog; set => inner.InitialCatalog = value; }
        public SqlConnectionEncryptOption Encrypt
        {
            // A new builder reports Optional, as System.Data.SqlClient's Encrypt defaults to
            // false; current Microsoft.Data.SqlClient defaults to Mandatory, and this stub has no
            // Strict.
            get => inner.Encrypt ? SqlConnectionEncryptOption.Mandatory : SqlConnectionEncryptOption.Optional;
            set => inner.Encrypt = value.Encrypt;
        }
        public bool TrustServerCertificate { get => inner.TrustServerCertificate; set => inner.TrustServerCertificate = value; }
        public int ConnectTimeout { get => inner.ConnectTimeout; set => inner.ConnectTimeout = value; }
        public string ApplicationName { get => inner.ApplicationName; set => inner.ApplicationName = value; }
        public bool IntegratedSecurity { get => inner.IntegratedSecurity; set => inner.IntegratedSecurity = value; }
        public string UserID { get => inner.UserID; set => inner.UserID = value; }
        public string Password { get => inner.Password; set => inner.Password = value; }
        public string ConnectionString => inner.ConnectionString;
    }

    public sealed class SqlException : DbException
    {
        internal SqlException(Classic.SqlException inner) : base(inner.Message, inner) => Number = inner.Number;

        internal SqlException(string message, int number) : base(message) => Number = number;

        public int Number { get; }

        /// <summary>Runs a call, passing on System.Data.SqlClient's error as this one.</summary>
        internal static async Task<T> Wrap<T>(Func<Task<T>> call)
        {
            try
            {
                return await call().ConfigureAwait(false);
            }
            catch (Classic.SqlException ex)
            {
                throw new SqlException(ex);
            }
            catch (Mono.Data.Sqlite.SqliteException ex)
            {
                throw new SqlException(ex.Message, (int)ex.ErrorCode);
            }
        }
    }

    public sealed class SqlConnection : IDisposable, IAsyncDisposable
    {
        internal readonly Classic.SqlConnection Inner;
        internal SqlServerStandIn StandIn;

        public SqlConnection(string connectionString) => Inner = new Classic.SqlConnection(connectionString);

        public Task OpenAsync(CancellationToken cancellationToken) => SqlServerStandIn.Folder is null
            ? SqlException.Wrap(async () => { await Inner.OpenAsync(cancellationToken).ConfigureAwait(false); return true; })
            : SqlException.Wrap(() => Task.FromResult(StandIn = new SqlServerStandIn(Inner.ConnectionString)));

        public void Dispose() => Inner.Dispose();

        public ValueTask DisposeAsync()
        {
            Dispose();
            return default;
        }
    }

    public sealed class SqlCommand : IDisposable, IAsyncDisposable
    {
        private readonly Classic.SqlCommand inner;
        private readonly SqlConnection connection;

        public SqlCommand(string commandText, SqlConnection connection)
        {
            this.connection = connection;
            inner = new Classic.SqlCommand(commandText, connection.Inner);
            Parameters = new SqlParameterCollection(inner.Parameters);
        }

        public int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }

        public SqlParameterCollection Parameters { get; }

        public Task<object> ExecuteScalarAsync(CancellationToken cancellationToken) => connection.StandIn is null
            ? SqlException.Wrap(() => inner.ExecuteScalarAsync(cancellationToken))
            : SqlException.Wrap(() => Task.FromResult(StandIn() is var result && result is DataTable rows ? rows.Rows[0][0] : result));

        public Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken) => connection.StandIn is null
            ? SqlException.Wrap(() => inner.ExecuteNonQueryAsync(cancellationToken))
            : SqlException.Wrap(() => { StandIn(); return Task.FromResult(-1); });

        public Task<SqlDataReader> ExecuteReaderAsync(CancellationToken cancellationToken) => connection.StandIn is null
            ? SqlException.Wrap(async () => new SqlDataReader(await inner.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false)))
            : SqlException.Wrap(() => Task.FromResult(new SqlDataReader(((DataTable)StandIn()).CreateDataReader())));

        private object StandIn() => connection.StandIn.Execute(inner.CommandText, inner.Parameters);

        public void Dispose() => inner.Dispose();

        public ValueTask DisposeAsync()
        {
            Dispose();
            return default;
        }
    }

    public sealed class SqlParameterCollection
    {
        private readonly Classic.SqlParameterCollection inner;

        internal SqlParameterCollection(Classic.SqlParameterCollection inner) => this.inner = inner;

        /// <summary>
        /// Returns nothing here; the library's AddWithValue returns the SqlParameter it adds.
        /// </summary>
        public void AddWithValue(string parameterName, object value) => inner.AddWithValue(parameterName, value);
    }

    public sealed class SqlDataReader : IDisposable, IAsyncDisposable
    {
        private readonly DbDataReader inner;

        internal SqlDataReader(DbDataReader inner) => this.inner = inner;

        public Task<bool> ReadAsync(CancellationToken cancellationToken) =>
            SqlException.Wrap(() => inner.ReadAsync(cancellationToken));

        public string GetString(int ordinal) => inner.GetString(ordinal);

        public void Dispose() => inner.Dispose();

        public ValueTask DisposeAsync()
        {
            Dispose();
            return default;
        }
    }
}
