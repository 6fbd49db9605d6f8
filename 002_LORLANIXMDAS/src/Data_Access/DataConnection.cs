using System;
using System.IO.IsolatedStorage;
using System.Data;
using System.Data.SqlClient;
using CrystalDecisions.Shared;

namespace LORLANIX.MDAS.Data_Access
{
	public class DataConnection
	{
        private string connectionString;
        private string connectionError;
        private string userName;
        private string userPassword;
        private SqlConnection conn = new SqlConnection();
        private SqlConnection conn2 = new SqlConnection();
        private string databaseName = "winrecs_2_8_4";
        private string serverName = "dbserver.example";

        /// <summary>
        /// Server login name.
        /// </summary>
        private static string serverLoginName = "<DB_LOGIN_NAME>";

        /// <summary>
        /// Server login password.
        /// </summary>
        private static string serverLoginPassword = "<DB_LOGIN_PASSWORD>";
 
        public DataConnection()
		{
		}

        /// <summary>
        /// Initialize the server name and database name.
        /// </summary>
        public string DCInitialize(string DBName, string Server)
        {
            databaseName = DBName;
            serverName = Server;
            MainConnection();
            return connectionError;
        }

        /// <summary>
        /// Returns the database name.
        /// </summary>
        public string DatabaseName
        {
            get { return databaseName; }
        }

        /// <summary>
        /// Returns the server name.
        /// </summary>
        public string ServerName
        {
            get { return serverName;}
        }

        /// <summary>
        /// Set/Get the User Name to be used to login the current user 
        /// in the SQL Server for checking purpose.
        /// </summary>
        public string UserName
        {
            get {return userName;}
            set {userName = value;}
        }

        /// <summary>
        /// Set/Get the User Password to be used to login the current user 
        /// in the SQL Server for checking purpose.
        /// </summary>
        public string UserPassword
        {
            get { return userPassword; }
            set { userPassword = value; }
        }

        /// <summary>
        /// Opens a connection to a SQL Server database.
        /// </summary>
        /// <returns>The connection to the MDAS WinRECS Server database.</returns>
        public SqlConnection MainConnection()
        {
            try
            {
                // An open connection is reused as it is, so new names from DCInitialize take
                // effect only after it has closed.
                if (conn.State != ConnectionState.Open )
                {
                    connectionString = "Data Source=" + serverName + ";Initial Catalog=" +
                        databaseName + ";Persist Security Info=True;User ID=" + serverLoginName +
                        ";Password=" + serverLoginPassword;
                    conn.ConnectionString = connectionString;
                    conn.Open();
                }
                connectionError = "";

            }
            catch (Exception ex)
            {
                // Errors are not thrown. The connection is still returned, possibly closed, and
                // callers read connectionError instead; DCInitialize returns an empty string on
                // success.
                connectionError = ex.Message;
            }
            return (conn);
        }

        /// <summary>
        /// Opens a connection to a passed SQL Server database.
        /// </summary>
        /// <param name="DBName">Database Name</param>
        /// <param name="Server">Server Name</param>
        /// <returns>The connection to the passed SQL Server database.</returns>
        public SqlConnection QuickConnection(string DBName, string Server)
        {
            if (conn2.State == System.Data.ConnectionState.Open)
            {
                // The connection is reopened only when the database or server differs. Server is
                // compared as plain text, so a different spelling of the same server also forces a
                // reopen.
                if (conn2.Database != DBName || conn2.DataSource != Server)
                    conn2.Close();
            }

            if (conn2.State != System.Data.ConnectionState.Open)
            {
                // Unlike MainConnection, failures here throw to the caller. The shared
                // connectionString field is also overwritten.
                connectionString = "Data Source=" + Server + ";Initial Catalog=" +
                    DBName + ";Persist Security Info=True;User ID=" + serverLoginName +
                    ";Password=" + serverLoginPassword;
                conn2.ConnectionString = connectionString;
                conn2.Open();
            }
            return (conn2);
        }

        /// <summary>
        /// Checks the program key against the key derived from today's date.
        /// </summary>
        public bool CheckPassword(string ProgramPassword)
        {
            bool PasswordIsOK = false;
            string NumberString;
            System.Text.StringBuilder myString = new System.Text.StringBuilder("");
            // The key depends on the local date of the call, so the same password passes only on
            // the day it was made for.
            int i = System.Convert.ToInt32(System.DateTime.Today.ToOADate());

            i *= i;
            // Only the first eight digits of the squared day number are used, so the square must
            // have at least eight digits.
            NumberString = i.ToString().Substring(0, 8).ToString();

            for (int j = 1; j <= NumberString.Length; j++)
            {
                int TheCharacter = System.Convert.ToInt32(NumberString.ToString().Substring(j - 1, 1));
                // Digits is the last two digits of NumberString; it is the same on every pass and
                // is recomputed each time.
                int Digits = System.Convert.ToInt32(NumberString.ToString().Substring(NumberString.Length - 2, 2));
                myString = myString.Append(GetLetter(TheCharacter, j, Digits));
            }
            // A null or shorter password fails. Only the first eight characters are compared, so
            // anything after them is ignored.
            if (ProgramPassword != null && ProgramPassword.Length >= 8 &&
                myString.ToString() == ProgramPassword.ToString().Substring(0, 8).ToString())
                PasswordIsOK = true;
            System.Console.WriteLine("Program Authentication: " + (PasswordIsOK ? "passed" : "failed"));
            return PasswordIsOK;
        }

        /// <summary>
        /// Used by CheckPassword to create the key string.
        /// </summary>
        private string GetLetter(int TheCharacter, int OffSet, int CalcDigits)
        {
            decimal Lyear;
            decimal Counter = 0;
            decimal Left;
            decimal Right;
            decimal FirstChar = System.Convert.ToDecimal(TheCharacter);
            decimal NumberOffset = System.Convert.ToDecimal(OffSet);
            decimal Numbers = System.Convert.ToDecimal(CalcDigits);

            // Left and Right are the first and last digits of CalcDigits. For 47: Left 4, Right 7,
            // Lyear 29. For 5 there is only one digit, so both are 5.
            Left = System.Convert.ToInt32(Numbers.ToString().Substring(0, 1));
            Right = System.Convert.ToInt32(Numbers.ToString().Substring(Numbers.ToString().Length - 1, 1));
            Lyear = (Left * Right) + 1;

            // The offset grows with position, so the same digit gives different letters at
            // different positions.
            NumberOffset = NumberOffset * (Right + 1);
            FirstChar = FirstChar + NumberOffset + Lyear;
            // The first loop raises the value to at least 65, the second halves it down to 90 or
            // less, and the final check lifts it back to 65 or more. The result is always an
            // uppercase ASCII letter.
            while (FirstChar < 65)
            {
                FirstChar = (FirstChar * 2) + NumberOffset;
            }

            while (FirstChar > 90)
            {
                Counter = Counter + 1;
                Lyear = Lyear - Counter;

                FirstChar = (FirstChar / 2) + Lyear + NumberOffset;
                FirstChar = System.Convert.ToInt32(decimal.Round(FirstChar,1));
            }
            if (FirstChar < 65)
            {
                // At most 65 + 8 + 9 = 82, so this fallback stays within 'A' to 'Z'.
                FirstChar = 65 + ((NumberOffset / (Right + 1))) + Left;
                FirstChar = System.Convert.ToInt32(decimal.Round(FirstChar,1));
            }
            TheCharacter = System.Convert.ToInt32(decimal.Round(FirstChar,1));
            return System.Convert.ToChar(TheCharacter).ToString();
        }

        /// <summary>
        /// Used to get the connection info used by the Crystal Reports properties
        /// window.
        /// </summary>
        /// <returns>Connection information for the CrConnectionInfo property.</returns>
        public ConnectionInfo GetCrystalConnection()
        {
            ConnectionInfo CrConnectionInfo = new ConnectionInfo();
            // Takes the current field values, which may differ from what an already open conn is
            // using.
            CrConnectionInfo.ServerName = this.serverName;
            CrConnectionInfo.DatabaseName = this.databaseName;
            CrConnectionInfo.UserID = serverLoginName;
            CrConnectionInfo.Password = serverLoginPassword;
            return CrConnectionInfo;
        }
    }
}
