using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace Weltezo.Data
{
    public static class SqliteHelper
    {

        public static DbConnection CreateDatabase(string dbFile)
        {
            // CreateFile makes an empty database file, and the connection is then opened and
            // configured exactly as for an existing file.
            SQLiteConnection.CreateFile(dbFile);
            return ConnectToDatabase(dbFile);
        }

        public static DbConnection ConnectToDatabase(string dbFile)
        {
            SQLiteConnection connection = new SQLiteConnection(string.Format("Data Source={0};Version=3;", dbFile));
            connection.Open();
            try
            {
                RunSql(connection, "PRAGMA synchronous=NORMAL ;");
                RunSql(connection, "PRAGMA journal_mode=WAL ;");
                RunSql(connection, "PRAGMA foreign_keys=true ;");
                return connection;
            }
            catch (SQLiteException ex)
            {
                connection.Close();
                throw ex;
            }
        }

        public static void AttachDatabase(DbConnection connection, string dbFile, string alias)
        {
            // The path goes in as a parameter, but the alias is written as a single-quoted literal
            // with quotes doubled, so o'x becomes 'o''x'. A null alias becomes the empty string.
            RunSql(connection, string.Format("ATTACH DATABASE @path as '{0}';", (alias ?? string.Empty).Replace("'", "''")), new SQLiteParameter("@path", dbFile));
            RunSql(connection, string.Format("PRAGMA {0}.synchronous=NORMAL ;", QuoteIdentifier(alias)));
            RunSql(connection, string.Format("PRAGMA {0}.journal_mode=WAL ;", QuoteIdentifier(alias)));
            RunSql(connection, string.Format("PRAGMA {0}.foreign_keys=true ;", QuoteIdentifier(alias)));
        }

        private static string QuoteIdentifier(string name)
        {
            // Double quotes inside the name are doubled, so a"b becomes "a""b". A null name is
            // treated as empty.
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        public static void RunSql(DbConnection connection, String sql, params SQLiteParameter[] args)
        {
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.AddRange(args);
                command.ExecuteNonQuery();
            }
        }

        public static void StreamToDataCell(DbDataReader reader, int index, System.IO.Stream stream)
        {
            // The cast means only a SQLiteDataReader positioned on a row can be passed here.
            SQLiteDataReader sqliteReader = (SQLiteDataReader)reader;
            // The false argument opens the blob for writing. SQLite blob I/O can't change a blob's
            // size, so the cell must already hold at least as many bytes as are written.
            SQLiteBlob blob = sqliteReader.GetBlob(index, false);
            byte[] buffer = new byte[65000];
            int offset = 0;
            // Stops early if the stream ends before Length bytes are read, e.g. when it does not
            // start at position 0.
            while (offset < stream.Length)
            {
                int chunk = stream.Read(buffer, 0, buffer.Length);
                if (chunk <= 0)
                {
                    break;
                }
                // Writes chunk bytes at blob position offset. For example, a 150000-byte stream at
                // position 0 goes in as 65000, 65000 and 20000 bytes at offsets 0, 65000 and
                // 130000.
                blob.Write(buffer, chunk, offset);
                offset += chunk;
            }
            blob.Close();
        }

        public static void StreamFromDataCell(DbDataReader reader, int index, Stream stream)
        {
            SQLiteDataReader sqliteReader = (SQLiteDataReader)reader;
            // The blob is opened read-only, and all of it, GetCount bytes, is copied to the
            // stream's current position.
            SQLiteBlob blob = sqliteReader.GetBlob(index, true);
            int streamLength = blob.GetCount();
            int offset = 0;
            byte[] buffer = new byte[65000];
            while (offset < streamLength)
            {
                // The last chunk is the remainder: a 70000-byte blob reads 65000 bytes at offset
                // 0, then 5000 bytes at offset 65000.
                int chunk = streamLength - offset;
                if (chunk > 65000)
                {
                    chunk = 65000;
                }
                blob.Read(buffer, chunk, offset);
                offset += chunk;
                stream.Write(buffer, 0, chunk);
            }
            blob.Close();
        }

        /// <summary>
        /// Runs sqlCommand as a non-query. Then, if streamCommand is non-empty, it runs that as a
        /// reader opened with KeyInfo and hands StreamingAction the reader after a single Read.
        /// </summary>
        public static void RunSql(DbConnection dbConnection, String sqlCommand, String streamCommand, Action<DbDataReader> StreamingAction)
        {
            using (DbCommand command = dbConnection.CreateCommand())
            {
                command.CommandText = sqlCommand;
                command.ExecuteNonQuery();
            }

            // Separate stream command for this cos the behaviour of non-query is not understood how it interacts with SequentialAccess
            if (!String.IsNullOrEmpty(streamCommand))
            {
                using (DbCommand command = dbConnection.CreateCommand())
                {
                    command.CommandText = streamCommand;
                    using (DbDataReader reader = command.ExecuteReader(CommandBehavior.KeyInfo))
                    {
                        // Only one Read is made, and the action is called once whether or not that
                        // Read found a row.
                        reader.Read();
                        StreamingAction(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Calls ReadAction once per result row, with the reader on that row; an empty result means
        /// no calls. The reader is disposed when the loop ends, so the action must not keep it.
        /// </summary>
        public static void RunSql(DbConnection dbConnection, String sqlCommand, Action<DbDataReader> ReadAction)
        {
            using (DbCommand command = dbConnection.CreateCommand())
            {
                command.CommandText = sqlCommand;
                using (DbDataReader reader = command.ExecuteReader(CommandBehavior.KeyInfo))
                {
                    while (reader.Read())
                    {
                        ReadAction(reader);
                    }
                }
            }
        }


    }
}
