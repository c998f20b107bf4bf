/*
 * Lists a shop's stock counts over a date range with the staff who entered and approved each, and
 * loads one count's lines and remark for display. The list is a single query; the detail reuses
 * Material.MaterialAdjustmentList and copies the remark it leaves on its instance.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace InventoryStockCount
{
    public class StockCountHistory
    {
        public int DocumentId { get; set; }
        public int ShopId { get; set; }
        public DateTime DocumentDate { get; set; }
        public int DocumentStatus { get; set; }
        public DateTime ApproveDate { get; set; }
        public string StaffCode { get; set; }
        public string StaffFirstName { get; set; }
        public string StaffLastName { get; set; }
        public string ApproveStaffCode { get; set; }
        public string ApproveStaffFirstName { get; set; }
        public string ApproveStaffLastName { get; set; }
        public string Remark { get; set; }

        // The shop's stock counts (57) dated in [dateFrom, dateTo], with who made and who approved them.
        public List<StockCountHistory> stockCountAdjustmentHistory(CDBUtil dbUtil, MySqlConnection conn, int invId, DateTime dateFrom, DateTime dateTo)
        {
            // Left joins keep a count whose input or approve staff is missing; Convert.ToString
            // then turns the NULL names into empty strings.
            MySqlCommand command = new MySqlCommand("select d.DocumentID, d.ShopID, d.DocumentDate, d.DocumentStatus, d.ApproveDate, d.Remark,"
                + " s.StaffCode, s.StaffFirstName, s.StaffLastName, a.StaffCode as ApproveStaffCode, a.StaffFirstName as ApproveStaffFirstName,"
                + " a.StaffLastName as ApproveStaffLastName from document d left join staffs s on s.StaffID=d.InputBy left join staffs a on a.StaffID=d.ApproveBy"
                + " where d.ShopID=@shopId and d.DocumentTypeID=57 and d.DocumentDate between @dateFrom and @dateTo order by d.DocumentDate, d.DocumentID", conn);
            command.Parameters.Add(new MySqlParameter("@shopId", invId));
            // Both ends are cut to the day and between is inclusive, so a count dated on dateTo is
            // listed.
            command.Parameters.Add(new MySqlParameter("@dateFrom", dateFrom.Date));
            command.Parameters.Add(new MySqlParameter("@dateTo", dateTo.Date));
            List<StockCountHistory> historyList = new List<StockCountHistory>();
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Each row becomes a new instance; the instance the method runs on is left
                    // untouched.
                    StockCountHistory h = new StockCountHistory();
                    h.DocumentId = reader.GetInt32("DocumentID");
                    h.ShopId = reader.GetInt32("ShopID");
                    h.DocumentDate = reader.GetDateTime("DocumentDate");
                    h.DocumentStatus = reader.GetInt32("DocumentStatus");
                    // A count not yet approved has no ApproveDate; DateTime.MinValue stands for
                    // it.
                    h.ApproveDate = (reader["ApproveDate"] == DBNull.Value ? DateTime.MinValue : reader.GetDateTime("ApproveDate"));
                    h.StaffCode = Convert.ToString(reader["StaffCode"]);
                    h.StaffFirstName = Convert.ToString(reader["StaffFirstName"]);
                    h.StaffLastName = Convert.ToString(reader["StaffLastName"]);
                    h.ApproveStaffCode = Convert.ToString(reader["ApproveStaffCode"]);
                    h.ApproveStaffFirstName = Convert.ToString(reader["ApproveStaffFirstName"]);
                    h.ApproveStaffLastName = Convert.ToString(reader["ApproveStaffLastName"]);
                    h.Remark = Convert.ToString(reader["Remark"]);
                    historyList.Add(h);
                }
            }
            return historyList;
        }

        // The count's lines as MaterialAdjustmentList gives them; they stay in place on approval, whatever getBackup says.
        public List<Material> stockCountAdjustmentHistoryDetail(CDBUtil dbUtil, MySqlConnection conn, int invId, int documentId, bool getBackup)
        {
            Material m = new Material();
            // MaterialAdjustmentList filters on this type, so it has to be set before the call.
            m.DocumentTypeID = 57;
            List<Material> materialList = m.MaterialAdjustmentList(dbUtil, conn, invId, documentId);
            // The list method writes the remark to m itself, not to its lines, so it is read from
            // m.
            Remark = m.Remark;
            return materialList;
        }
    }
}
