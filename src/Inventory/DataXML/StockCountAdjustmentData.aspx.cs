/*
 * Serves AJAX calls for monthly stock-count adjustment documents and writes a JSON body back for
 * each call. Page_Load reads the "action" request parameter, opens the shared database connection,
 * loads date and quantity formats for the requested language, and then dispatches to one handler.
 * Stock data comes from StockCardModule into dtStockCountData and is converted to count units. It
 * is saved as document detail through StockCountAdjustment or POSInventoryPOROModule, and read
 * back as Material lists for rendering. The handlers share the connection, the format settings and
 * both DataTable fields, so GetWeeklyStockCountColumn must run before GetWeeklyStockData, and both
 * must run before anything reads dtStockCountData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using POSMySQL.POSControl;
using MySql.Data.MySqlClient;
using System.Globalization;
using System.IO;
using System.Text;
using InventoryStockCount;
using LoggingErrorMessage;
using POSInventoryStockCardModule;
using POSInventoryPOROModule;

public partial class Inventory_DataXML_StockCountAdjustmentData : System.Web.UI.Page
{
    /// <summary>
    /// Database helper passed to every module call together with conn.
    /// </summary>
    private CDBUtil dbUtil = new CDBUtil();
    /// <summary>
    /// Replaced in Page_Load by EstablishConnection and closed in Page_Unload; every handler and
    /// helper uses this one connection.
    /// </summary>
    private MySqlConnection conn = new MySqlConnection();
    /// <summary>
    /// Column layout filled by GetWeeklyStockCountColumn; GetWeeklyStockData passes it to
    /// StockCardModule, so it must be loaded first.
    /// </summary>
    private DataTable dtStockCountColumn = new DataTable();
    /// <summary>
    /// Per-material stock rows for the period, filled by GetWeeklyStockData and read by
    /// RecalculateStockCount, SaveStockCountMaterial and the parameterless GenerateXMLData; it has
    /// no rows until GetWeeklyStockData runs.
    /// </summary>
    private DataTable dtStockCountData = new DataTable();
    /// <summary>
    /// Built from formatClass.CultureString in Page_Load; if setup throws it stays null, and
    /// ToString with a null provider falls back to the current thread culture.
    /// </summary>
    private CultureInfo culture;
    /// <summary>
    /// Language id from the request, default 1, used only to pick the format settings.
    /// </summary>
    private int langId = 1;
    /// <summary>
    /// Invariant provider so the cancel timestamp text has the same layout whatever the page
    /// culture is.
    /// </summary>
    private IFormatProvider dateProvider = CultureInfo.InvariantCulture;
    /// <summary>
    /// Holds the date, date-time and quantity format strings and the culture name, filled by
    /// posUtil.FormatParam.
    /// </summary>
    private FormatClass formatClass = new FormatClass();
    private UtilityFunction posUtil = new UtilityFunction();

    /// <summary>
    /// Runs setup and one action handler per request; the handler writes the whole response.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing parameter gives null, which passes this test and matches no case; only an
        // empty string skips setup.
        string actionName = Request.Params.Get("action");
        if (actionName != "")
        {
            // Setup errors are logged and not rethrown, so the chosen handler still runs, possibly
            // without a connection or culture.
            try
            {
                conn = dbUtil.EstablishConnection();
                langId = Convert.ToInt32(Request.Params.Get("langId"));
                posUtil.FormatParam(ref formatClass, langId, conn);
                culture = new CultureInfo(formatClass.CultureString);
            }
            catch (Exception ex)
            {
                LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles") + Path.DirectorySeparatorChar, "StockCountWeekly (v.doro)", "PageLoad", ex.ToString());
            }

            // Each case writes its own JSON; an unknown action writes nothing.
            switch (actionName)
            {
                case "load":
                    LoadData();
                    break;
                case "save":
                    SaveData();
                    break;
                case "approve":
                    ApproveDocument();
                    break;
                case "history":
                    StockCountHistory();
                    break;
                case "historyDetail":
                    StockCountHistoryDetail();
                    break;
                case "getCountDate":
                    GetCountDate();
                    break;
                case "cancelDocument":
                    CancelDocument();
                    break;
                // Re-reads the current month from the first day up to now and renders it as a
                // fresh, unsaved grid without touching any document.
                case "pageChange":
                    GetWeeklyStockCountColumn();
                    GetWeeklyStockData(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1), DateTime.Now);
                    GenerateXMLData();
                    break;
                case "updateStockCount":
                    UpdateStockCount();
                    break;
                default: break;
            }
        }
    }

    /// <summary>
    /// Closes the connection opened in Page_Load; this runs for every request, including ones that
    /// had no action.
    /// </summary>
    protected void Page_Unload(object sender, EventArgs e)
    {
        conn.Close();
    }

    /// <summary>
    /// Rewrites the document's detail lines so that each material's system amount ("before")
    /// matches this month's stock data up to operationDate, while the counted amount ("after") is
    /// taken from the adjustment lines already stored.
    /// </summary>
    public void RecalculateStockCount(int invId, int documentId, int staffId, DateTime operationDate)
    {
        Material m = new Material();
        m.DocumentTypeID = 57;
        m.DocumentTypeIdStr = "58,59";
        // Current adjustment lines of the document; each carries its counted amount and large-unit
        // id.
        List<Material> materialAdjustList = m.MaterialAdjustmentList(dbUtil, conn, invId, documentId);
        DateTime operationDateFrom, operationDateTo;
        // The period starts on the first day of the current calendar month, even when
        // operationDate falls in another month.
        operationDateFrom = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        operationDateTo = operationDate;

        GetWeeklyStockCountColumn();
        GetWeeklyStockData(operationDateFrom, operationDateTo);

        // The four arrays run in parallel and are indexed by stock row, not by adjustment line. A
        // row with no matching adjustment keeps 0 in every array. Example: with 3 stock rows and
        // an adjustment only for the material in row 1, materialId becomes {0, id, 0}.
        int[] materialId = new int[dtStockCountData.Rows.Count];
        decimal[] beforeMaterialAmount = new decimal[dtStockCountData.Rows.Count];
        decimal[] afterMaterialAmount = new decimal[dtStockCountData.Rows.Count];
        int[] materialUnitLargeId = new int[dtStockCountData.Rows.Count];

        for (int i = 0; i < materialAdjustList.Count; i++)
        {
            try
            {
                for (int j = 0; j < dtStockCountData.Rows.Count; j++)
                {
                    if (Convert.ToInt32(dtStockCountData.Rows[j]["MaterialID"]) == materialAdjustList[i].MaterialId)
                    {
                        materialId[j] = materialAdjustList[i].MaterialId;
                        // The Summary column, converted into the stock-count unit, becomes the
                        // before amount.
                        beforeMaterialAmount[j] = StockCardModule.ConvertMaterialAmountInStockCountToStockCountUnit(dtStockCountData, j, "Summary");
                        // A negative counted amount is stored as -1, the marker that
                        // GenerateXMLData shows as a blank count; 0 and above pass through
                        // unchanged.
                        afterMaterialAmount[j] = (materialAdjustList[i].MaterialAmount >= 0 ? materialAdjustList[i].MaterialAmount : -1);
                        materialUnitLargeId[j] = materialAdjustList[i].MaterialUnitLargeId;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles/"), "StockCountAdjustmentDataXML.aspx", "Recalculate Stockcount", ex.Message);
            }
        }

        string errorMessage = "";
        // The array overload writes every row in one call; a false result is only logged with
        // errorMessage, and the caller is not told.
        if (!POSInventoryPOROModule.POSInventoryPOROModule.StockCount_AddDocDetail(dbUtil, conn, documentId, invId, materialId, beforeMaterialAmount, afterMaterialAmount, materialUnitLargeId, true, ref errorMessage))
        {
            LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles/"), "StockCountAdjustmentData.aspx", "Recalculate Stockcount", errorMessage);
        }
    }

    /// <summary>
    /// Replies {"countDate": ...} with the server's current date in the language's full date
    /// format.
    /// </summary>
    protected void GetCountDate()
    {
        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write("{\"countDate\":\"" + DateTime.Now.ToString(formatClass.FullDateFormat, culture) + "\"}");
    }

    /// <summary>
    /// Loads one document's lines for the history view; status 2 asks for the backup copy
    /// (getBackup true), and any other status asks for the live lines.
    /// </summary>
    protected void StockCountHistoryDetail()
    {
        int invId = int.Parse(Request.Params.Get("invId"));
        bool getBackup = false;
        int documentStatus = int.Parse(Request.Params.Get("documentStatus"));
        if (documentStatus == 2)
        {
            getBackup = true;
        }
        else
        {
            getBackup = false;
        }
        int documentId = Convert.ToInt32(Request.Params["documentId"]);
        Material m = new Material();
        m.DocumentTypeID = 57;
        m.DocumentTypeIdStr = "58,59";

        StockCountHistory histDetail = new StockCountHistory();
        List<Material> materialHistoryList = histDetail.stockCountAdjustmentHistoryDetail(dbUtil, conn, invId, documentId, getBackup);

        // Uses the list overload with the history remark, so the reply has the same shape as the
        // one LoadData sends for a saved document.
        GenerateXMLData(materialHistoryList, histDetail.Remark, documentId, documentStatus);
    }

    /// <summary>
    /// Builds the range from six separate day, month and year parameters; a combination such as 31
    /// February makes the DateTime constructor throw ArgumentOutOfRangeException before any JSON is
    /// written.
    /// </summary>
    protected void StockCountHistory()
    {
        int dateFrom = int.Parse(Request.Params.Get("dateFrom"));
        int monthFrom = int.Parse(Request.Params.Get("monthFrom"));
        int yearFrom = int.Parse(Request.Params.Get("yearFrom"));
        int dateTo = int.Parse(Request.Params.Get("dateTo"));
        int monthTo = int.Parse(Request.Params.Get("monthTo"));
        int yearTo = int.Parse(Request.Params.Get("yearTo"));
        DateTime dFrom = new DateTime(yearFrom, monthFrom, dateFrom);
        DateTime dTo = new DateTime(yearTo, monthTo, dateTo);
        int invId = int.Parse(Request.Params.Get("invId"));
        StockCountHistory hist = new StockCountHistory();
        List<StockCountHistory> stockCountAdjListHistory = hist.stockCountAdjustmentHistory(dbUtil, conn, invId, dFrom, dTo);
        GenerateHistoryXMLData(stockCountAdjListHistory);
    }

    /// <summary>
    /// Order matters: load the document to get its date, rewrite its detail with
    /// RecalculateStockCount up to that date, then read the daily adjustment list and approve with
    /// it.
    /// </summary>
    protected void ApproveDocument()
    {
        int invId = int.Parse(Request.Params.Get("invId"));
        int staffId = int.Parse(Request.Params.Get("StaffID"));
        int documentId = int.Parse(Request.Params.Get("documentId"));
        string remark = "";
        StockCountWeeklyDoro weeklyStock = new StockCountWeeklyDoro(conn, invId, 57);
        Document d = new Document();
        // Fills d from the database; d.DocumentDate becomes the end of the recalculation period
        // and the approve date of stockAdjust.
        d.DocumentData(conn, documentId, invId);

        Material material = new Material();
        material.DocumentTypeID = 57;
        material.DocumentTypeIdStr = "58,59";
        material.CountMaterials(conn, documentId, invId, false);

        // Runs before MaterialDailyAdjustList, so the list is read after the detail rows have been
        // rewritten.
        RecalculateStockCount(invId, documentId, staffId, d.DocumentDate);

        StockCountAdjustment stockAdjust = new StockCountAdjustment(invId);
        stockAdjust.DocumentId = d.DocumentId;
        stockAdjust.DocumentDate = d.DocumentDate;

        Material m = new Material();
        m.DocumentTypeID = 57;
        m.DocumentTypeIdStr = "58,59";
        List<Material> materialDailyAdjustList = m.MaterialDailyAdjustList(dbUtil, conn, invId, d.DocumentId);

        // Only single quotes are stripped from this remark; double quotes and tabs are kept,
        // unlike in SaveData.
        if (Request.Params["remark"] != null)
        {
            remark = Request.Params["remark"];
            remark = remark.Replace("'", string.Empty);
        }

        // Replies with approve "1" or "0" and a message; this handler sets no content type and
        // does not clear the response.
        if (stockAdjust.ApproveStockCount(dbUtil, conn, invId, staffId, remark, materialDailyAdjustList))
        {
            Response.Write("{\"approve\":\"1\", \"mesg\":\"Approve เรียบร้อย\"}");
        }
        else
        {
            Response.Write("{\"approve\":\"0\", \"mesg\":\"ไม่สามารถ Approve ได้\"}");
        }
    }

    /// <summary>
    /// Stores the cleaned remark and updates the document. Only success writes JSON, with
    /// documentId and shopId read back from stockAdjust; failure writes nothing.
    /// </summary>
    protected void SaveData()
    {
        int invId = int.Parse(Request.Params.Get("invId"));
        int staffId = int.Parse(Request.Params.Get("StaffID"));
        int documentId = int.Parse(Request.Params.Get("documentId"));
        string remark = "";
        if (Request.Params.Get("remark") != null)
        {
            // Double quotes, single quotes and tabs are removed, so the remark cannot end a JSON
            // string early when it is written into later hand-built replies.
            remark = Request.Params["remark"].Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim();
        }

        StockCountAdjustment stockAdjust = new StockCountAdjustment(invId);
        stockAdjust.Remark = remark;
        if (stockAdjust.UpdateStockCount(dbUtil, conn, documentId, invId, staffId))
        {
            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write("{\"save\":\"1\", \"documentId\":\"" + stockAdjust.DocumentId + "\", \"shopId\":\"" + stockAdjust.ShopId + "\"}");
        }
    }

    /// <summary>
    /// Saves the count for one material and replies with the count and the difference, both
    /// formatted for that grid row.
    /// </summary>
    protected void UpdateStockCount()
    {
        int invId = int.Parse(Request.Params.Get("invId"));
        int staffId = int.Parse(Request.Params.Get("StaffID"));
        int documentId = int.Parse(Request.Params.Get("documentId"));
        int materialId = int.Parse(Request.Params.Get("materialId"));
        decimal summaryAmount = decimal.Parse(Request.Params.Get("summaryAmount"));
        decimal countAmount = decimal.Parse(Request.Params.Get("countAmount"));
        int unitLargeId = int.Parse(Request.Params.Get("unitLargeId"));
        string errorMessage = "";
        try
        {
            // A negative count is raised to 0, so this path never stores the -1 "not counted"
            // marker.
            if (countAmount < 0)
                countAmount = 0;
        }
        catch
        {
        }


        // Scalar overload for one material: summaryAmount is the before amount and countAmount the
        // after amount.
        if (POSInventoryPOROModule.POSInventoryPOROModule.StockCount_AddDocDetail(dbUtil, conn, documentId, invId, materialId, summaryAmount, countAmount, unitLargeId, true, ref errorMessage))
        {
            // A zero difference stays a formatted zero with no sign.
            string diffAmount = 0.ToString(formatClass.MaterialQtyFormat, culture);
            // Example: count 8 against summary 10 gives -2, wrapped in a red span; count 12 gives
            // "+2".
            decimal calculatedDiffAmount = countAmount - summaryAmount;

            if (calculatedDiffAmount < 0)
            {
                diffAmount = "<span style='color:red;'>" + calculatedDiffAmount.ToString(formatClass.MaterialQtyFormat, culture) + "</span>";
            }
            else if (calculatedDiffAmount > 0)
            {
                diffAmount = "+" + calculatedDiffAmount.ToString(formatClass.MaterialQtyFormat, culture);
            }

            // diffAmount is inserted as is, so the client receives the span markup inside the JSON
            // string; its single-quoted style attribute does not clash with the double-quoted
            // value.
            StringBuilder sbXML = new StringBuilder("{");
            sbXML.Append("\"update_status\":1,");
            sbXML.Append("\"countAmount\":\"" + countAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\", \"diffAmount\":\"" + diffAmount + "\"");
            sbXML.Append("}");

            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write(sbXML);
        }
        else
        {
            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write("{\"update_status\":0}");
        }

    }

    /// <summary>
    /// Creates the detail lines for the working document from dtStockCountData, which must already
    /// be loaded. Returns false after writing an error reply when SaveCountData fails, and returns
    /// true without writing anything otherwise.
    /// </summary>
    protected bool SaveStockCountMaterial()
    {
        // Only "1" copies the system amount in as the counted amount; any other value, including a
        // missing parameter (null), stores -1 so the material shows as uncounted.
        string autoCount = "0"; //0=อ่าน qty ที่นับได้ // 1=ไม่อ่าน qty ที่นับได้
        try
        {
            autoCount = Request.Params["autoCount"];
        }
        catch (Exception e) { }

        List<Material> materialConvertList = new List<Material>();
        for (int i = 0; i < dtStockCountData.Rows.Count; i++)
        {
            // Summary converted into the count unit; it always becomes MaterialCurrAmount, and
            // with autoCount "1" it also becomes the counted amount.
            decimal materialAmount = StockCardModule.ConvertMaterialAmountInStockCountToStockCountUnit(dtStockCountData, i, "Summary");
            Material m = new Material();
            m.MaterialId = int.Parse(dtStockCountData.Rows[i]["MaterialID"].ToString());
            m.MaterialAmount = (autoCount == "1" ? materialAmount : -1);
            m.MaterialCurrAmount = materialAmount;
            m.MaterialUnitLargeId = int.Parse(dtStockCountData.Rows[i]["UnitLargeID"].ToString());
            materialConvertList.Add(m);
        }

        string remark = "";
        if (Request.Params.Get("remark") != null)
        {
            remark = Request.Params["remark"];
            remark = remark.Replace("'", string.Empty);
        }

        int invId = int.Parse(Request.Params.Get("invId"));
        int staffId = int.Parse(Request.Params.Get("StaffID"));
        StockCountWeeklyDoro weeklyStock = new StockCountWeeklyDoro(conn, invId, 57);
        // The document id comes from CheckApproveDocument, not from a request parameter.
        Document d = weeklyStock.CheckApproveDocument();

        StockCountAdjustment stockAdjust = new StockCountAdjustment(invId);
        stockAdjust.Remark = remark;
        stockAdjust.DocumentId = d.DocumentId;

        // On failure, the module's RefResultText is logged, and the client gets save "0", a
        // message and the log path.
        if (!stockAdjust.SaveCountData(dbUtil, conn, staffId, materialConvertList))
        {
            LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(Server.MapPath("../../LogFiles/"), "StockCountAdjustmentDataXML.aspx", "SaveCountData", stockAdjust.RefResultText);

            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write("{\"save\":\"0\", \"mesg\":\"Error! ไม่สามารถทำการบันทึกข้อมูลได้\", \"logPath\":\"../../LogFiles/StockCountAdjustmentDataXML.txt\"}");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Entry point for the count screen. It needs a transfer document completed in the current
    /// calendar month and year; otherwise it replies approve "99" with a message and does nothing
    /// else.
    /// </summary>
    protected void LoadData()
    {
        int invId = int.Parse(Request.Params.Get("invId"));
        int staffId = int.Parse(Request.Params.Get("StaffID"));

        StockCountAdjustment stockAdjust = new StockCountAdjustment(invId);
        DateTime completeDate = DateTime.Now;
        bool isTransferred = stockAdjust.CheckTransferDocument(dbUtil, conn, invId, ref completeDate);
        // Looks up the working document; the DocumentId and DocumentStatus read below come from
        // stockAdjust after this call.
        bool hasDocument = stockAdjust.GetWorkingStockDocument(dbUtil, conn);

        DateTime operationDateFrom, operationDateTo;
        operationDateFrom = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        operationDateTo = DateTime.Now;

        // Month and year are both compared, so a transfer completed in the same month of an
        // earlier year does not qualify.
        if (isTransferred && completeDate.Month == DateTime.Now.Month && completeDate.Year == DateTime.Now.Year)
        {
            Material m = new Material();
            m.DocumentTypeID = 57;
            m.DocumentTypeIdStr = "58,59";

            // For an existing document: when GetWorkingStockDocument returned false, the detail is
            // first recalculated up to now, and then the stored adjustment lines are rendered.
            if (stockAdjust.DocumentId != 0)
            {
                if (!hasDocument)
                {
                    RecalculateStockCount(invId, stockAdjust.DocumentId, staffId, operationDateTo);
                }
                List<Material> materialAdjustList = m.MaterialAdjustmentList(dbUtil, conn, invId, stockAdjust.DocumentId);

                GenerateXMLData(materialAdjustList, m.Remark, stockAdjust.DocumentId, stockAdjust.DocumentStatus);
            }
            else
            {
                // For no document yet: load this month's stock. With rows, save the lines and call
                // LoadData again, which repeats the checks and the lookup from the start. With no
                // rows, render the empty grid.
                GetWeeklyStockCountColumn();
                GetWeeklyStockData(operationDateFrom, operationDateTo);

                if (dtStockCountData.Rows.Count > 0)
                {
                    // When saving fails, SaveStockCountMaterial has already written the error
                    // reply, so nothing more is written here.
                    if (SaveStockCountMaterial())
                    {
                        LoadData();
                    }
                }
                else
                {
                    GenerateXMLData();
                }
            }
        }
        else
        {
            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write("{\"approve\":\"99\", \"mesg\":\"คุณต้องทำการยกยอดของเดือนที่แล้วก่อนจึงจะสามารถทำการนับสต๊อกของเดือนนี้ได้\"}");
            return;
        }
    }

    /// <summary>
    /// Cancels through CancelStockCountDocument and then stamps CancelDate and VoidBy on the
    /// document row; when the cancel fails the reply is just {}.
    /// </summary>
    protected void CancelDocument()
    {
        int invId = int.Parse(Request.Params.Get("invId"));
        int staff_id = int.Parse(Request.Params.Get("StaffID"));
        int documentId = int.Parse(Request.Params.Get("documentId"));
        CancelDocument cancelDoc = new CancelDocument(documentId, invId, 57, staff_id);
        StringBuilder sb = new StringBuilder();
        sb.Append("{");
        if (cancelDoc.CancelStockCountDocument(dbUtil, conn))
        {
            // Runs only after a successful cancel, so a failed cancel leaves CancelDate and VoidBy
            // as they were.
            UpdateDocument(documentId, invId, 57, staff_id);
            sb.Append("\"cancel\":\"1\", \"msg\":\"ยกเลิกการนับสต๊อกเรียบร้อย...\"");
        }
        sb.Append("}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(sb.ToString());
    }


    /// <summary>
    /// Parameterized update that matches on document id, shop id and document type together;
    /// callers pass invId as shopId.
    /// </summary>
    private void UpdateDocument(int documentId, int shopId, int documentTypeId, int staffId)
    {
        string updateDocumentCancelDateCommand = "update document set CancelDate=@cancelDate,  VoidBy=@voidBy "
          + " where DocumentID=@documentId " + " and ShopID=@shopId " + " and DocumentTypeID=@documentTypeId";
        MySqlParameter paramCancelDate = new MySqlParameter("@cancelDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", dateProvider));
        MySqlParameter paramVoidBy = new MySqlParameter("@voidBy", staffId);
        MySqlParameter paramDocumentId = new MySqlParameter("@documentId", documentId);
        MySqlParameter paramShopId = new MySqlParameter("@shopId", shopId);
        MySqlParameter paramDocumentTypeId = new MySqlParameter("@documentTypeId", documentTypeId);
        MySqlCommand commandUpdateDocumentCancelDate = new MySqlCommand(updateDocumentCancelDateCommand, conn);
        commandUpdateDocumentCancelDate.Parameters.Add(paramCancelDate);
        commandUpdateDocumentCancelDate.Parameters.Add(paramVoidBy);
        commandUpdateDocumentCancelDate.Parameters.Add(paramDocumentId);
        commandUpdateDocumentCancelDate.Parameters.Add(paramShopId);
        commandUpdateDocumentCancelDate.Parameters.Add(paramDocumentTypeId);
        // The affected-row count is not checked; when no row matches, nothing changes and no error
        // is raised.
        commandUpdateDocumentCancelDate.ExecuteNonQuery();
    }

    /// <summary>
    /// Must run before GetWeeklyStockData, which passes this layout to WeeklyStockCountViewDetail.
    /// </summary>
    protected void GetWeeklyStockCountColumn()
    {
        dtStockCountColumn = StockCardModule.StockCountColumn(dbUtil, conn);
    }

    /// <summary>
    /// invId is read from the request again here, so every caller depends on that parameter being
    /// present and numeric.
    /// </summary>
    protected void GetWeeklyStockData(DateTime dateFrom, DateTime dateTo)
    {
        int invId = int.Parse(Request.Params.Get("invId"));
        dtStockCountData = StockCardModule.WeeklyStockCountViewDetail(dbUtil, conn, dtStockCountColumn, invId, dateFrom, dateTo, 1, 1, 1, 1, "1");
    }

    /// <summary>
    /// Renders dtStockCountData as a fresh, unsaved grid. The count fields are prefilled with the
    /// system amount, the difference and cost fields are empty, and documentStatus and documentId
    /// are 0 in each row and at the top level.
    /// </summary>
    protected void GenerateXMLData()
    {
        StringBuilder sbXML = new StringBuilder();

        sbXML.Append("{");
        sbXML.Append("\"page\":\"1\",\"total\":\"\",\"records\":\"\",");
        if (dtStockCountData.Rows.Count > 0)
        {
            sbXML.Append("\"rows\":[");
            for (int i = 0; i <= dtStockCountData.Rows.Count - 1; i++)
            {
                // unitSmallAmount is the raw Summary value, while summary, mcountremain and
                // mcountamount use the converted amount.
                decimal unitSmallAmount = Convert.ToDecimal(dtStockCountData.Rows[i]["Summary"]);
                decimal materialAmount = StockCardModule.ConvertMaterialAmountInStockCountToStockCountUnit(dtStockCountData, i, "Summary");
                string materialAmountStr = materialAmount.ToString(formatClass.MaterialQtyFormat, culture);
                sbXML.Append("{");
                sbXML.Append("\"id\":\"" + (i + 1) + "\",");
                // Quotes and tabs are removed from text values so that a value cannot close its
                // JSON string early.
                sbXML.Append("\"mcode\": \"" + dtStockCountData.Rows[i]["MaterialCode"].ToString().Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim() + "\",");
                sbXML.Append("\"mname\":\"" + dtStockCountData.Rows[i]["MaterialName"].ToString().Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim() + "\",");
                sbXML.Append("\"summary\":\"" + materialAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                sbXML.Append("\"unitSmallAmount\":\"" + unitSmallAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                sbXML.Append("\"mcountremain\":\"" + materialAmountStr + "\",");
                sbXML.Append("\"mcountamount\":\"" + materialAmountStr + "\",");
                sbXML.Append("\"mdiffdisplay\":\"\",");
                sbXML.Append("\"mdiff\":\"\",");
                sbXML.Append("\"munit\":\"" + dtStockCountData.Rows[i]["StockCountUnitName"].ToString().Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim() + "\",");
                sbXML.Append("\"mcostperunit\":\"\",");
                sbXML.Append("\"mtotalcost\":\"\",");
                sbXML.Append("\"mid\":\"" + dtStockCountData.Rows[i]["MaterialID"].ToString() + "\",");
                sbXML.Append("\"munitlargeid\":\"" + dtStockCountData.Rows[i]["UnitLargeID"].ToString() + "\",");
                sbXML.Append("\"countunitid\":\"" + dtStockCountData.Rows[i]["UnitSmallID"].ToString() + "\",");
                sbXML.Append("\"documentStatus\":\"0\",\"documentId\": 0");
                sbXML.Append("}");

                // A comma goes only between objects and none after the last, which keeps the array
                // valid.
                if (i < dtStockCountData.Rows.Count - 1)
                {
                    sbXML.Append(",");
                }
            }

            sbXML.Append("],\"remark\":\"\", \"found\":true");
        }
        else { sbXML.Append("\"found\":false"); }

        sbXML.Append(",\"documentStatus\":0,\"documentId\":0}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(sbXML.ToString());
    }

    /// <summary>
    /// Renders a saved document's Material list. A MaterialAmount at or below -1 marks an uncounted
    /// material: its count and difference are shown empty, and UnitSmallAmount is reset to 0 on the
    /// list item itself.
    /// </summary>
    protected void GenerateXMLData(List<Material> materialList, string remark, int documentId, int documentStatus)
    {
        StringBuilder sbXML = new StringBuilder();

        sbXML.Append("{");
        sbXML.Append("\"page\":1,\"total\":0,\"records\":0,");

        if (materialList.Count > 0)
        {
            sbXML.Append("\"rows\":[");
            for (int i = 0; i <= materialList.Count - 1; i++)
            {
                decimal materialAmount = materialList[i].MaterialAmount;
                string materialAmountStr = materialAmount.ToString(formatClass.MaterialQtyFormat, culture);
                decimal diffAmount = materialList[i].DiffAmount;
                string diffAmountStr = diffAmount.ToString(formatClass.MaterialQtyFormat, culture);
                // Example: amount -1 gives blank count and difference. DiffAmount 2 gives "+2",
                // and -3 is wrapped in a span. A difference of 0 stays a formatted zero. mdiff
                // always carries the plain number.
                if (materialList[i].MaterialAmount <= -1)
                {
                    materialAmountStr = "";
                    diffAmountStr = "";
                    materialList[i].UnitSmallAmount = 0;
                }
                else if (materialList[i].DiffAmount > 0)
                {
                    diffAmountStr = "+" + materialList[i].DiffAmount.ToString(formatClass.MaterialQtyFormat, culture);
                }
                else if (materialList[i].DiffAmount < 0)
                {
                    diffAmountStr = "<span>" + materialList[i].DiffAmount.ToString(formatClass.MaterialQtyFormat, culture) + "</span>";
                }

                sbXML.Append("{");
                sbXML.Append("\"id\":" + (i + 1) + ",");
                sbXML.Append("\"mcode\": \"" + materialList[i].MaterialCode.Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim() + "\",");
                sbXML.Append("\"mname\":\"" + materialList[i].MaterialName.Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim() + "\",");
                // Both summary and mcountremain come from ProductDiscountAmount on the list item.
                sbXML.Append("\"summary\":\"" + materialList[i].ProductDiscountAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                sbXML.Append("\"unitSmallAmount\":\"" + materialList[i].UnitSmallAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                sbXML.Append("\"mcountremain\":\"" + materialList[i].ProductDiscountAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                sbXML.Append("\"mcountamount\":\"" + materialAmountStr + "\",");
                sbXML.Append("\"mdiffdisplay\":\"" + diffAmountStr + "\",");
                sbXML.Append("\"mdiff\":\"" + materialList[i].DiffAmount.ToString(formatClass.MaterialQtyFormat, culture) + "\",");
                sbXML.Append("\"munit\":\"" + materialList[i].MaterialUnitName.Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim() + "\",");
                sbXML.Append("\"mcostperunit\":\"\",");
                sbXML.Append("\"mtotalcost\":\"\",");
                sbXML.Append("\"mid\":\"" + materialList[i].MaterialId.ToString() + "\",");
                sbXML.Append("\"munitlargeid\":\"" + materialList[i].MaterialUnitLargeId.ToString() + "\",");
                sbXML.Append("\"countunitid\":\"" + materialList[i].MaterialUnitSmallId.ToString() + "\",");
                // documentStatus and documentId are written as JSON numbers here, unlike the
                // quoted strings in the parameterless overload.
                sbXML.Append("\"documentStatus\":" + materialList[i].DocumentStatus + ", ");
                sbXML.Append("\"documentId\":" + materialList[i].DocumentId + "");
                sbXML.Append("}");

                if (i < materialList.Count - 1)
                {
                    sbXML.Append(",");
                }
            }

            // With an empty list the rows key is left out, but found is still written as true
            // below.
            sbXML.Append("],");
        }

        // A null remark becomes empty; newlines are stripped here too, unlike in the row text
        // fields.
        if (remark == null)
        {
            remark = "";
        }
        sbXML.Append("\"remark\":\"" + remark.Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Replace("\n", string.Empty).Trim() + "\", \"found\":true,\"documentStatus\":" + documentStatus + ",\"documentId\":" + documentId);
        sbXML.Append("}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(sbXML.ToString());
    }

    /// <summary>
    /// Renders the history grid with one object per document: count date, approve time, the
    /// creating and approving staff, status, ids and remark.
    /// </summary>
    protected void GenerateHistoryXMLData(List<StockCountHistory> stockCountHistoryList)
    {
        StringBuilder sbXML = new StringBuilder();

        sbXML.Append("{");
        sbXML.Append("\"page\":\"1\",\"total\":\"1\",\"records\":\"\",");

        // The rows array is written even when the list is empty.
        if (stockCountHistoryList.Count >= 0)
        {
            sbXML.Append("\"rows\":[");

            string strStatus = "";
            for (int i = 0; i <= stockCountHistoryList.Count - 1; i++)
            {
                string strDateApproved;
                if (stockCountHistoryList[i].DocumentStatus == 1)
                {
                    strStatus = "1";
                }
                else if (stockCountHistoryList[i].DocumentStatus == 2)
                {
                    strStatus = "2";
                }
                else if (stockCountHistoryList[i].DocumentStatus == 99)
                {
                    strStatus = "99";
                }

                // An ApproveDate equal to DateTime.MinValue is shown as "-" instead of a date.
                if (stockCountHistoryList[i].ApproveDate > DateTime.MinValue)
                {
                    strDateApproved = stockCountHistoryList[i].ApproveDate.ToString(formatClass.FullDateTimeFormat, culture);
                }
                else
                {
                    strDateApproved = "-";
                }

                sbXML.Append("{");
                sbXML.Append("\"id\" : \"" + (i + 1).ToString() + "\",");
                sbXML.Append("\"countdate\": \"" + stockCountHistoryList[i].DocumentDate.ToString(formatClass.FullDateFormat, culture) + "\",");
                sbXML.Append("\"updateDate\": \"" + strDateApproved + "\",");
                // Code, first name and last name are joined with spaces and then trimmed, so a
                // missing part leaves no leading or trailing space.
                sbXML.Append("\"staffname\":\"" + (stockCountHistoryList[i].StaffCode + " "
                                                + stockCountHistoryList[i].StaffFirstName + " "
                                                + stockCountHistoryList[i].StaffLastName).Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim() + "\",");
                sbXML.Append("\"approveStaffName\":\"" + (stockCountHistoryList[i].ApproveStaffCode + " "
                                                + stockCountHistoryList[i].ApproveStaffFirstName + " "
                                                + stockCountHistoryList[i].ApproveStaffLastName).Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Trim() + "\",");
                sbXML.Append("\"status\":\"" + strStatus + "\",");

                sbXML.Append("\"documentId\":\"" + stockCountHistoryList[i].DocumentId.ToString() + "\",");
                sbXML.Append("\"inv\":\"" + stockCountHistoryList[i].ShopId.ToString() + "\",");
                sbXML.Append("\"documentStatus\":\"" + strStatus + "\",");

                // stock_date_hide uses ToShortDateString with the thread culture, not the page's
                // format settings.
                sbXML.Append("\"stock_date_hide\":\"" + stockCountHistoryList[i].DocumentDate.ToShortDateString() + "\",");
                sbXML.Append("\"remark\":\"" + stockCountHistoryList[i].Remark.Replace("\"", string.Empty).Replace("'", string.Empty).Replace("\t", string.Empty).Replace("\n", string.Empty).Trim() + "\"");
                sbXML.Append("}");

                if (i < stockCountHistoryList.Count - 1)
                {
                    sbXML.Append(",");
                }
            }

            sbXML.Append("]");
        }

        sbXML.Append("}");

        Response.Clear();
        Response.ContentType = "application/json";
        Response.Write(sbXML.ToString());
    }

}
