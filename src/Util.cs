using System.Data.SqlClient;
using Microsoft.Win32;
using System.Data;

namespace Gov.VA.RAMS.RAMSUtil
{
    public class Util
    {
        private string _sqlInstance = null;
        private string _sqlConn = null;
        private SqlConnection _sqlConnection = null;

        /* Return the current SQL Connection. */
        public SqlConnection SQLConnection
        {
            get { return _sqlConnection; }
        }

        /* Return SQL Connection string. Set/Update before use. */
        public string SQLConnectionString
        {
            get { return _sqlConn; }
            set { _sqlConn = value; }
        }

        /* Get or set the SQL instance name. */
        public string SQLInstance
        {
            get { return _sqlInstance; }
            set { _sqlInstance = value; }
        }

        /* Execute a non-query (action) sql command */
        public int RunSQL(string sqlQuery)
        {

            // Open sql bridge if not opened
            if (_sqlConnection == null)
            {
                // The connection string is read only here, at first use, so changing
                // SQLConnectionString afterwards does not affect a connection RunSQL already
                // holds.
                _sqlConnection = new SqlConnection(_sqlConn);
            }

            // Execute command
            var sqlCommand = new SqlCommand();
            sqlCommand.CommandText = sqlQuery;
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.Connection = _sqlConnection;

            // Open connection of not opened
            if (_sqlConnection.State == ConnectionState.Closed)
            {
                // Only the Closed state triggers Open, so a connection left open by an earlier
                // call is reused as is.
                _sqlConnection.Open();
            }

            // Note: Connection shoudlnt be closed after action queries

            return sqlCommand.ExecuteNonQuery();
        }

        /* Execute a query sql command, and return the resulting reader*/
        public SqlDataReader RunSQLResturnDS(string sqlQuery)
        {

            var sqlConnection = new SqlConnection(_sqlConn);

            // Execute command
            var sqlCommand = new SqlCommand();
            sqlCommand.CommandText = sqlQuery;
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.Connection = sqlConnection;

            // Open sql bridge
            sqlConnection.Open();

            // This closes the connection when the reader is closed, so no need to close connection below 
            return sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
        }

        /* Close an open SQL Connection */
        public void CloseSQLConnection()
        {
            // Close sql bridge if opened
            if (_sqlConnection != null && _sqlConnection.State != ConnectionState.Closed)
            {
                _sqlConnection.Close();

            }

        }
    }
}
