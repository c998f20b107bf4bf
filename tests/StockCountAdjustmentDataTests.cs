using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StockCountAdjustmentDataTests
{
    private const string Page = "http://127.0.0.1:8080/Inventory/DataXML/StockCountAdjustmentData.aspx?langId=2&invId=1&StaffID=2&";
    private const string ConnectionString = "Server=localhost;Database=pos;Uid=pos;Pwd=pos;SslMode=None";

    public StockCountAdjustmentDataTests()
    {
        Sql(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.sql")));
    }

    private static JObject Get(string query)
    {
        using (WebClient client = new WebClient())
        {
            client.Encoding = Encoding.UTF8;
            return JObject.Parse(client.DownloadString(Page + query));
        }
    }

    private static object Sql(string sql)
    {
        using (MySqlConnection conn = new MySqlConnection(ConnectionString))
        {
            conn.Open();
            return new MySqlCommand(sql, conn).ExecuteScalar();
        }
    }

    [Fact]
    public void GetCountDateAnswersTodayInTheLanguagesFormat()
    {
        Assert.Equal(DateTime.Now.ToString("dd MMMM yyyy", new CultureInfo("en-US")), (string)Get("action=getCountDate")["countDate"]);
    }
}
