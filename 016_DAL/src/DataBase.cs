using System;
using System.IO;
using Microsoft.Data.Sqlite;

namespace DAL
{
    /// <summary>
    /// The program's SQLite database: opened or created by the start, its schema (Schema.sql) applied each run.
    /// </summary>
    public static class DataBase
    {
        public static string ConnectionString = "";

        public static void Initialize(string DataBasePath, string SchemaPath)
        {
            ConnectionString = new SqliteConnectionStringBuilder { DataSource = DataBasePath }.ToString();
            using (SqliteConnection con = Open())
            using (SqliteCommand cmd = con.CreateCommand())
            {
                cmd.CommandText = File.ReadAllText(SchemaPath);
                cmd.ExecuteNonQuery();
            }
        }

        public static SqliteConnection Open()
        {
            SqliteConnection con = new SqliteConnection(ConnectionString);
            con.Open();
            return con;
        }

        /// <summary>
        /// Runs one statement with its values as parameters; false when it fails.
        /// </summary>
        public static bool Execute(string sql, params object[] values)
        {
            try
            {
                using (SqliteConnection con = Open())
                using (SqliteCommand cmd = Command(con, sql, values))
                {
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Makes a command on an open connection, each value given as a parameter (@p0, @p1 …).
        /// </summary>
        public static SqliteCommand Command(SqliteConnection con, string sql, params object[] values)
        {
            SqliteCommand cmd = con.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                object v = values[i];
                if (v is Enum)
                {
                    v = Convert.ToInt64(v);
                }
                cmd.Parameters.AddWithValue("@p" + i, v ?? DBNull.Value);
            }
            return cmd;
        }
    }
}
