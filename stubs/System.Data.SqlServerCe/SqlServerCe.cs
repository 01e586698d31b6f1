// Stand-in for SQL Server CE (System.Data.SqlServerCe), which is Windows-only and can't be had here.
// It holds only the members that BPEST calls and hands the real work to SQLite through
// Mono.Data.Sqlite: a database file is an SQLite file at the connection string's data source.
// The connection string's password is read and not applied: SQLite here has no encryption.
using System;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public class SqlCeException : Exception
	{
		public SqlCeException(Exception inner) : base(inner.Message, inner)
		{
		}

		/// <summary>
		/// Runs the work and turns SQLite's errors into SqlCeException, as the callers catch.
		/// </summary>
		internal static T Run<T>(Func<T> work)
		{
			try
			{
				return work();
			}
			catch (SqliteException e)
			{
				throw new SqlCeException(e);
			}
		}
	}

	public class SqlCeConnection
	{
		internal readonly SqliteConnection Inner;

		public SqlCeConnection(string connectionString)
		{
			Inner = Sqlite(connectionString, true);
		}

		/// <summary>
		/// Reads data source and password from a connection string such as
		/// data source = "\Program Files\x.bbl";password="". The device path becomes a full path.
		/// </summary>
		internal static string DataSource(string connectionString)
		{
			DbConnectionStringBuilder ce = new DbConnectionStringBuilder();
			ce.ConnectionString = connectionString;
			return Path.GetFullPath((string)ce["data source"]);
		}

		internal static SqliteConnection Sqlite(string connectionString, bool failIfMissing)
		{
			SqliteConnectionStringBuilder lite = new SqliteConnectionStringBuilder();
			lite.DataSource = DataSource(connectionString);
			lite.FailIfMissing = failIfMissing;
			return new SqliteConnection(lite.ConnectionString);
		}

		public void Open()
		{
			SqlCeException.Run(() => { Inner.Open(); return 0; });
		}

		public void Close()
		{
			Inner.Close();
		}
	}

	public class SqlCeCommand
	{
		public SqlCeConnection Connection { get; set; }
		public string CommandText { get; set; }

		public SqlCeCommand()
		{
		}

		public SqlCeCommand(string commandText)
		{
			CommandText = commandText;
		}

		public SqlCeCommand(string commandText, SqlCeConnection connection)
		{
			CommandText = commandText;
			Connection = connection;
		}

		public int ExecuteNonQuery()
		{
			using (SqliteCommand command = new SqliteCommand(CommandText, Connection.Inner))
			{
				return SqlCeException.Run(command.ExecuteNonQuery);
			}
		}

		public SqlCeDataReader ExecuteReader(CommandBehavior behavior)
		{
			SqliteCommand command = new SqliteCommand(CommandText, Connection.Inner);
			return new SqlCeDataReader(SqlCeException.Run(() => command.ExecuteReader(behavior)));
		}
	}

	public class SqlCeDataReader
	{
		private readonly SqliteDataReader reader;

		internal SqlCeDataReader(SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public bool Read()
		{
			return reader.Read();
		}

		public string GetString(int ordinal)
		{
			return reader.GetString(ordinal);
		}

		public void Close()
		{
			reader.Close();
		}
	}

	public class SqlCeEngine
	{
		private readonly string connectionString;

		public SqlCeEngine(string connectionString)
		{
			this.connectionString = connectionString;
		}

		/// <summary>
		/// Creates the empty database file that the connection string names.
		/// </summary>
		public void CreateDatabase()
		{
			SqliteConnection created = SqlCeConnection.Sqlite(connectionString, false);
			SqlCeException.Run(() => { created.Open(); return 0; });
			created.Close();
		}

		/// <summary>
		/// Writes a new, compacted copy of this database to the destination's data source.
		/// </summary>
		public void Compact(string destinationConnectionString)
		{
			string destination = SqlCeConnection.DataSource(destinationConnectionString);
			SqliteConnection source = SqlCeConnection.Sqlite(connectionString, true);
			try
			{
				SqlCeException.Run(() =>
				{
					source.Open();
					using (SqliteCommand vacuum = new SqliteCommand("VACUUM INTO @destination", source))
					{
						vacuum.Parameters.AddWithValue("@destination", destination);
						return vacuum.ExecuteNonQuery();
					}
				});
			}
			finally
			{
				source.Close();
			}
		}
	}
}
