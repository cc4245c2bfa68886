// Stands in for Microsoft.Data.SqlClient: each type wraps its System.Data.SqlClient namesake, so the same
// T-SQL goes to the same server; what SQL Server alone answers still needs one. Disposal is also async, for `await using`.
using System;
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
        }
    }

    public sealed class SqlConnection : IDisposable, IAsyncDisposable
    {
        internal readonly Classic.SqlConnection Inner;

        public SqlConnection(string connectionString) => Inner = new Classic.SqlConnection(connectionString);

        public Task OpenAsync(CancellationToken cancellationToken) =>
            SqlException.Wrap(async () => { await Inner.OpenAsync(cancellationToken).ConfigureAwait(false); return true; });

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

        public SqlCommand(string commandText, SqlConnection connection)
        {
            inner = new Classic.SqlCommand(commandText, connection.Inner);
            Parameters = new SqlParameterCollection(inner.Parameters);
        }

        public int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }

        public SqlParameterCollection Parameters { get; }

        public Task<object> ExecuteScalarAsync(CancellationToken cancellationToken) =>
            SqlException.Wrap(() => inner.ExecuteScalarAsync(cancellationToken));

        public Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken) =>
            SqlException.Wrap(() => inner.ExecuteNonQueryAsync(cancellationToken));

        public Task<SqlDataReader> ExecuteReaderAsync(CancellationToken cancellationToken) =>
            SqlException.Wrap(async () => new SqlDataReader(await inner.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false)));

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

        public void AddWithValue(string parameterName, object value) => inner.AddWithValue(parameterName, value);
    }

    public sealed class SqlDataReader : IDisposable, IAsyncDisposable
    {
        private readonly Classic.SqlDataReader inner;

        internal SqlDataReader(Classic.SqlDataReader inner) => this.inner = inner;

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
