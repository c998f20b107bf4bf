/*
 * Integration tests that call the stock count data page over HTTP and check its JSON answers
 * against the MySQL database behind it. xUnit builds a new instance for each test, so the
 * constructor reloads data.sql before every test, and parallel runs are turned off because all
 * tests share one database. Get appends the query to a fixed page address carrying language 2,
 * shop 1 and staff 2; Sql runs a statement or script and returns the first column of the first
 * row.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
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
        // Language 2 is expected to answer the date in the en-US form of day, full month name and
        // year.
        Assert.Equal(DateTime.Now.ToString("dd MMMM yyyy", new CultureInfo("en-US")), (string)Get("action=getCountDate")["countDate"]);
    }

    [Fact]
    public void PageChangeCountsOnlyTheShopsApprovedDocumentsOfThisMonthInTheCountUnit()
    {
        JArray rows = (JArray)Get("action=pageChange")["rows"];
        // Milk: 2 boxes carried forward less 0.5 taken away; Sugar: last month's increase left out; Tea: the unapproved increase left out.
        Assert.Equal(new[] { "1.50", "3.00", "1.00" }, rows.Select(r => (string)r["summary"]));
        // unitSmallAmount is the summary times the count unit's ratio: 1.5 × 12 = 18, 3 × 1000 =
        // 3,000 and 1 × 12 = 12.
        Assert.Equal(new[] { "18.00", "3,000.00", "12.00" }, rows.Select(r => (string)r["unitSmallAmount"]));
    }

    [Fact]
    public void LoadOpensTheMonthsCountOnceAndAnswersItAfterwards()
    {
        // A remark longer than the column stops the count's creation: the load answers save 0 and opens nothing.
        Assert.Equal("0", (string)Get("action=load&remark=" + new string('x', 501))["save"]);
        Assert.Equal(0L, Sql("select count(*) from document where DocumentTypeID=57 and DocumentStatus=1"));

        // With autoCount each counted amount starts at the system amount, so mcountamount equals
        // summary line by line.
        JObject first = Get("action=load&autoCount=1");
        Assert.Equal(1, (int)first["documentStatus"]);
        Assert.Equal(new[] { "1.50", "3.00", "1.00" }, first["rows"].Select(r => (string)r["summary"]));
        Assert.Equal(new[] { "1.50", "3.00", "1.00" }, first["rows"].Select(r => (string)r["mcountamount"]));

        // A second load finds the working count instead of opening another, so the id matches and
        // only one status 1 count exists.
        Assert.Equal((int)first["documentId"], (int)Get("action=load")["documentId"]);
        Assert.Equal(1L, Sql("select count(*) from document where DocumentTypeID=57 and DocumentStatus=1"));
    }

    [Fact]
    public void LoadBeforeThisMonthsCarryForwardAnswersApprove99()
    {
        // Document 1 is moved into the previous month, so the load finds no carry-forward for this
        // month, answers 99 and opens no count.
        Sql("update document set DocumentDate=DocumentDate - interval 1 month where DocumentID=1");
        Assert.Equal("99", (string)Get("action=load")["approve"]);
        Assert.Equal(0L, Sql("select count(*) from document where DocumentTypeID=57 and DocumentStatus=1"));
    }

    [Fact]
    public void UpdateStockCountReplacesTheLineAndTakesANegativeCountAsZero()
    {
        int documentId = (int)Get("action=load")["documentId"];
        JObject answer = Get("action=updateStockCount&documentId=" + documentId + "&materialId=3&summaryAmount=1&countAmount=-2&unitLargeId=1");
        Assert.Equal(1, (int)answer["update_status"]);
        // The negative count is stored as 0, so the difference is 0 − 1 = −1 and the line is
        // replaced, not added.
        Assert.Equal("0.00", (string)answer["countAmount"]);
        Assert.Contains("-1.00", (string)answer["diffAmount"]);
        Assert.Equal("1:0.0000", Sql("select concat(count(*), ':', max(ProductAmount)) from docdetail where DocumentID=" + documentId + " and ProductID=3"));
    }

    [Fact]
    public void SaveKeepsTheRemark()
    {
        int documentId = (int)Get("action=load")["documentId"];
        // %20 decodes to a space, so the remark stored is Shelf B.
        JObject answer = Get("action=save&documentId=" + documentId + "&remark=Shelf%20B");
        Assert.Equal("1", (string)answer["save"]);
        Assert.Equal(documentId.ToString(), (string)answer["documentId"]);
        Assert.Equal("1", (string)answer["shopId"]);
        Assert.Equal("Shelf B", Sql("select Remark from document where DocumentID=" + documentId));
    }

    [Fact]
    public void ApprovePostsTheIncreasesAsA58AndTheDecreasesAsA59Once()
    {
        int documentId = (int)Get("action=load")["documentId"];
        // Milk is counted 2 against 1.5, and Sugar 2.75 against 3 in its own unit 2.
        Get("action=updateStockCount&documentId=" + documentId + "&materialId=1&summaryAmount=1.5&countAmount=2&unitLargeId=1");
        Get("action=updateStockCount&documentId=" + documentId + "&materialId=2&summaryAmount=3&countAmount=2.75&unitLargeId=2");

        Assert.Equal("1", (string)Get("action=approve&documentId=" + documentId)["approve"]);
        Assert.Equal(2, Convert.ToInt32(Sql("select DocumentStatus from document where DocumentID=" + documentId)));
        // Tea, not counted, posts nothing.
        Assert.Equal("58:1:0.5000:1,59:2:0.2500:2", Sql("select group_concat(concat(d.DocumentTypeID, ':', dd.ProductID, ':', dd.ProductAmount, ':', dd.UnitID)"
            + " order by d.DocumentTypeID) from document d join docdetail dd on dd.DocumentID=d.DocumentID where d.DocumentStatus=2 and d.DocumentID>" + documentId));

        // A second approval finds no working count, answers 0 and leaves only the 58 and the 59
        // after the count.
        Assert.Equal("0", (string)Get("action=approve&documentId=" + documentId)["approve"]);
        Assert.Equal(2L, Sql("select count(*) from document where DocumentID>" + documentId));
    }

    [Fact]
    public void CancelDocumentCancelsOnlyAWorkingCount()
    {
        int documentId = (int)Get("action=load")["documentId"];
        Assert.Equal("1", (string)Get("action=cancelDocument&documentId=" + documentId)["cancel"]);
        // VoidBy 2 is the staff id from the page address, and the last field checks that a cancel
        // time was set.
        Assert.Equal("99:2:1", Sql("select concat(DocumentStatus, ':', VoidBy, ':', CancelDate is not null) from document where DocumentID=" + documentId));

        // Document 6 is an approved count: the answer is an empty object and its status stays 2.
        Assert.Empty(Get("action=cancelDocument&documentId=6"));
        Assert.Equal(2, Convert.ToInt32(Sql("select DocumentStatus from document where DocumentID=6")));
    }

    [Fact]
    public void HistoryListsTheShopsCountsInTheRangeWithTheirStaff()
    {
        Get("action=load");
        // The range is the whole previous month, from its first to its last day, so the count the
        // load opens today is left out and only document 6 remains.
        DateTime from = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(-1);
        DateTime to = from.AddMonths(1).AddDays(-1);
        JArray rows = (JArray)Get("action=history&dateFrom=1&monthFrom=" + from.Month + "&yearFrom=" + from.Year
            + "&dateTo=" + to.Day + "&monthTo=" + to.Month + "&yearTo=" + to.Year)["rows"];
        Assert.Equal("6", (string)Assert.Single(rows)["documentId"]);
        // Staff names come back as code, first name and last name joined by spaces.
        Assert.Equal("S01 Anna Lee", (string)rows[0]["staffname"]);
        Assert.Equal("S02 Ben Kim", (string)rows[0]["approveStaffName"]);
        Assert.Equal("2", (string)rows[0]["status"]);
    }

    [Fact]
    public void HistoryDetailAnswersTheCountsLinesAndRemark()
    {
        JObject answer = Get("action=historyDetail&documentId=6&documentStatus=2");
        Assert.Equal("Month end", (string)answer["remark"]);
        JToken line = Assert.Single(answer["rows"]);
        // 2.00 counted against 2.50 in the system gives the −0.50 difference.
        Assert.Equal("2.50", (string)line["summary"]);
        Assert.Equal("2.00", (string)line["mcountamount"]);
        Assert.Equal("-0.50", (string)line["mdiff"]);
    }
}
