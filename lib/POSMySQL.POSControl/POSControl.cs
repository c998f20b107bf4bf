/*
 * Opens database connections from configuration and reads a language's display formats.
 */
using System.Configuration;
using MySql.Data.MySqlClient;

namespace POSMySQL.POSControl
{
    public class CDBUtil
    {
        public MySqlConnection EstablishConnection()
        {
            // The connection string comes from the pos entry of the configuration; the connection
            // is returned open and the caller must close it.
            MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["pos"].ConnectionString);
            conn.Open();
            return conn;
        }
    }

    public class FormatClass
    {
        /// <summary>
        /// Culture name and format strings for dates, date-times and material quantities, as stored
        /// per language.
        /// </summary>
        public string CultureString { get; set; }
        public string FullDateFormat { get; set; }
        public string FullDateTimeFormat { get; set; }
        public string MaterialQtyFormat { get; set; }
    }

    public class UtilityFunction
    {
        /// <summary>
        /// Fills the four formats from the language row of langId; with no such row the object
        /// keeps what it had.
        /// </summary>
        public void FormatParam(ref FormatClass formatClass, int langId, MySqlConnection conn)
        {
            MySqlCommand command = new MySqlCommand("select CultureString, FullDateFormat, FullDateTimeFormat, MaterialQtyFormat from language where LangID=@langId", conn);
            command.Parameters.Add(new MySqlParameter("@langId", langId));
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    formatClass.CultureString = reader.GetString("CultureString");
                    formatClass.FullDateFormat = reader.GetString("FullDateFormat");
                    formatClass.FullDateTimeFormat = reader.GetString("FullDateTimeFormat");
                    formatClass.MaterialQtyFormat = reader.GetString("MaterialQtyFormat");
                }
            }
        }
    }
}
