/*
 * Runs a shop's stock count of document type 57 through its life: finding or creating the working
 * count (status 1), writing its lines, keeping its remark, and approving it (status 2) while
 * posting the differences as approved documents of types 58 and 59. The instance carries
 * DocumentId, DocumentDate and Remark between calls, and RefResultText holds the message of the
 * last failed save or posting. ApproveStockCount uses the DocumentId and DocumentDate already
 * held, which GetWorkingStockDocument loads; AddDocument writes the held Remark into each new
 * header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace InventoryStockCount
{
    public class StockCountAdjustment
    {
        public int ShopId { get; set; }
        public int DocumentId { get; set; }
        public DateTime DocumentDate { get; set; }
        public int DocumentStatus { get; set; }
        public string Remark { get; set; }
        public string RefResultText { get; set; }

        public StockCountAdjustment(int invId)
        {
            ShopId = invId;
        }

        // True when the shop has an approved carry-forward (type 10); completeDate is the newest one's date.
        public bool CheckTransferDocument(CDBUtil dbUtil, MySqlConnection conn, int invId, ref DateTime completeDate)
        {
            // max over no matching rows gives NULL, which comes back as DBNull; completeDate is
            // then left as the caller passed it.
            MySqlCommand command = new MySqlCommand("select max(DocumentDate) from document where ShopID=@shopId and DocumentTypeID=10 and DocumentStatus=2", conn);
            command.Parameters.Add(new MySqlParameter("@shopId", invId));
            object newest = command.ExecuteScalar();
            if (newest == DBNull.Value)
            {
                return false;
            }
            completeDate = Convert.ToDateTime(newest);
            return true;
        }

        public bool GetWorkingStockDocument(CDBUtil dbUtil, MySqlConnection conn)
        {
            // Looks for the newest status 1 document of type 57; a DocumentId of 0 means the shop
            // has no working count, and the held fields stay as they were.
            Document d = new StockCountWeeklyDoro(conn, ShopId, 57).CheckApproveDocument();
            if (d.DocumentId == 0)
            {
                return false;
            }
            DocumentId = d.DocumentId;
            DocumentDate = d.DocumentDate;
            DocumentStatus = 1;
            return true;
        }

        // Creates the working count unless DocumentId is set, then writes its lines: system and counted amounts.
        public bool SaveCountData(CDBUtil dbUtil, MySqlConnection conn, int staffId, List<Material> materialList)
        {
            string errorMessage = "";
            try
            {
                if (DocumentId == 0)
                {
                    // A new count is dated today with status 1, so it gets no approver; only this
                    // creation sits in the try, since StockCount_AddDocDetail reports its own
                    // errors through errorMessage.
                    DocumentId = AddDocument(conn, 57, 1, DateTime.Today, staffId);
                }
            }
            catch (Exception ex)
            {
                RefResultText = ex.Message;
                return false;
            }
            // MaterialCurrAmount goes in as the before amount, stored as ProductDiscount, and
            // MaterialAmount as the after amount, stored as ProductAmount.
            if (!POSInventoryPOROModule.POSInventoryPOROModule.StockCount_AddDocDetail(dbUtil, conn, DocumentId, ShopId, materialList.Select(m => m.MaterialId).ToArray(),
                materialList.Select(m => m.MaterialCurrAmount).ToArray(), materialList.Select(m => m.MaterialAmount).ToArray(),
                materialList.Select(m => m.MaterialUnitLargeId).ToArray(), true, ref errorMessage))
            {
                RefResultText = errorMessage;
                return false;
            }
            return true;
        }

        public bool UpdateStockCount(CDBUtil dbUtil, MySqlConnection conn, int documentId, int invId, int staffId)
        {
            // Only the remark and the update stamp change, and only while the count is still
            // working; DocumentId is taken over even when no row matches.
            MySqlCommand command = new MySqlCommand("update document set Remark=@remark, UpdateBy=@staffId, UpdateDate=@updateDate"
                + " where DocumentID=@documentId and ShopID=@shopId and DocumentTypeID=57 and DocumentStatus=1", conn);
            command.Parameters.Add(new MySqlParameter("@remark", Remark));
            command.Parameters.Add(new MySqlParameter("@staffId", staffId));
            command.Parameters.Add(new MySqlParameter("@updateDate", DateTime.Now));
            command.Parameters.Add(new MySqlParameter("@documentId", documentId));
            command.Parameters.Add(new MySqlParameter("@shopId", invId));
            DocumentId = documentId;
            return command.ExecuteNonQuery() > 0;
        }

        // Approves the working count, then posts its differences: one 58 for the increases, one 59 for the decreases.
        public bool ApproveStockCount(CDBUtil dbUtil, MySqlConnection conn, int invId, int staffId, string remark, List<Material> materialList)
        {
            Remark = remark;
            MySqlCommand command = new MySqlCommand("update document set DocumentStatus=2, ApproveBy=@staffId, ApproveDate=@approveDate, Remark=@remark"
                + " where DocumentID=@documentId and ShopID=@shopId and DocumentTypeID=57 and DocumentStatus=1", conn);
            command.Parameters.Add(new MySqlParameter("@staffId", staffId));
            command.Parameters.Add(new MySqlParameter("@approveDate", DateTime.Now));
            command.Parameters.Add(new MySqlParameter("@remark", Remark));
            command.Parameters.Add(new MySqlParameter("@documentId", DocumentId));
            command.Parameters.Add(new MySqlParameter("@shopId", invId));
            // Zero rows means the document is not a working count of this shop: nothing is posted,
            // so a second approval of the same count adds no documents.
            if (command.ExecuteNonQuery() == 0)
            {
                return false;
            }

            string errorMessage = "";
            foreach (int documentTypeId in new int[] { 58, 59 })
            {
                // Pass 58 takes the lines counted above the system amount, pass 59 those below;
                // lines with DiffAmount 0, uncounted ones included, go to neither, and a pass with
                // no lines creates no header.
                List<Material> lines = materialList.FindAll(m => (documentTypeId == 58 ? m.DiffAmount > 0 : m.DiffAmount < 0));
                if (lines.Count == 0)
                {
                    continue;
                }
                // Each posting is created already approved and dated with the count's
                // DocumentDate.
                int postedDocumentId = AddDocument(conn, documentTypeId, 2, DocumentDate, staffId);
                // The posted amount is the size of the difference with a zero before amount:
                // counted 2 against 1.5 posts 0.5 on the 58, counted 2.75 against 3 posts 0.25 on
                // the 59, each in the line's own unit.
                if (!POSInventoryPOROModule.POSInventoryPOROModule.StockCount_AddDocDetail(dbUtil, conn, postedDocumentId, invId, lines.Select(m => m.MaterialId).ToArray(),
                    new decimal[lines.Count], lines.Select(m => Math.Abs(m.DiffAmount)).ToArray(),
                    lines.Select(m => m.MaterialUnitLargeId).ToArray(), true, ref errorMessage))
                {
                    RefResultText = errorMessage;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Inserts a header for ShopId with the held Remark and returns its auto-increment id; the
        /// date keeps only its day part, and approver and approve time are filled only for status
        /// 2, NULL otherwise.
        /// </summary>
        private int AddDocument(MySqlConnection conn, int documentTypeId, int documentStatus, DateTime documentDate, int staffId)
        {
            MySqlCommand command = new MySqlCommand("insert into document (ShopID, DocumentTypeID, DocumentDate, DocumentStatus, Remark, InputBy, ApproveBy, ApproveDate)"
                + " values (@shopId, @documentTypeId, @documentDate, @documentStatus, @remark, @staffId, @approveBy, @approveDate)", conn);
            command.Parameters.Add(new MySqlParameter("@shopId", ShopId));
            command.Parameters.Add(new MySqlParameter("@documentTypeId", documentTypeId));
            command.Parameters.Add(new MySqlParameter("@documentDate", documentDate.Date));
            command.Parameters.Add(new MySqlParameter("@documentStatus", documentStatus));
            command.Parameters.Add(new MySqlParameter("@remark", Remark));
            command.Parameters.Add(new MySqlParameter("@staffId", staffId));
            command.Parameters.Add(new MySqlParameter("@approveBy", documentStatus == 2 ? (object)staffId : DBNull.Value));
            command.Parameters.Add(new MySqlParameter("@approveDate", documentStatus == 2 ? (object)DateTime.Now : DBNull.Value));
            command.ExecuteNonQuery();
            return (int)command.LastInsertedId;
        }
    }
}
