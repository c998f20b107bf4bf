/*
 * Reads document headers from the document table, finds a shop's working document of a given type
 * and cancels one. CheckApproveDocument takes the highest DocumentID with status 1 for the shop
 * and type, then hands it to Document.DocumentData to load the id and date; CancelDocument moves a
 * document from status 1 to status 99. Every query is scoped to the shop id passed in, so the same
 * DocumentID under another shop is never read or changed.
 */
using System;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace InventoryStockCount
{
    public class Document
    {
        public int DocumentId { get; set; }
        public DateTime DocumentDate { get; set; }

        /// <summary>
        /// Fills the properties only when a row matches; with no match DocumentId stays 0 and
        /// DocumentDate stays DateTime.MinValue, which is what GetWorkingStockDocument tests for.
        /// </summary>
        public void DocumentData(MySqlConnection conn, int documentId, int invId)
        {
            MySqlCommand command = new MySqlCommand("select DocumentID, DocumentDate from document where DocumentID=@documentId and ShopID=@shopId", conn);
            command.Parameters.Add(new MySqlParameter("@documentId", documentId));
            command.Parameters.Add(new MySqlParameter("@shopId", invId));
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    DocumentId = reader.GetInt32("DocumentID");
                    DocumentDate = reader.GetDateTime("DocumentDate");
                }
            }
        }
    }

    public class StockCountWeeklyDoro
    {
        private MySqlConnection conn;
        private int invId;
        private int documentTypeId;

        public StockCountWeeklyDoro(MySqlConnection conn, int invId, int documentTypeId)
        {
            this.conn = conn;
            this.invId = invId;
            this.documentTypeId = documentTypeId;
        }

        // The shop's working document of this type, still waiting for approval; DocumentId 0 when there is none.
        public Document CheckApproveDocument()
        {
            // ifnull turns the NULL that max returns over no matching rows into 0, so
            // Convert.ToInt32 below always gets a number.
            MySqlCommand command = new MySqlCommand("select ifnull(max(DocumentID), 0) from document where ShopID=@shopId and DocumentTypeID=@documentTypeId and DocumentStatus=1", conn);
            command.Parameters.Add(new MySqlParameter("@shopId", invId));
            command.Parameters.Add(new MySqlParameter("@documentTypeId", documentTypeId));
            Document d = new Document();
            d.DocumentData(conn, Convert.ToInt32(command.ExecuteScalar()), invId);
            return d;
        }
    }

    public class CancelDocument
    {
        private int documentId;
        private int invId;
        private int documentTypeId;

        public CancelDocument(int documentId, int invId, int documentTypeId, int staffId)
        {
            this.documentId = documentId;
            this.invId = invId;
            this.documentTypeId = documentTypeId;
        }

        public bool CancelStockCountDocument(CDBUtil dbUtil, MySqlConnection conn)
        {
            // The status 1 condition makes the cancel apply only to a working document; an
            // approved or already cancelled one matches no row and the method returns false.
            MySqlCommand command = new MySqlCommand("update document set DocumentStatus=99 where DocumentID=@documentId and ShopID=@shopId"
                + " and DocumentTypeID=@documentTypeId and DocumentStatus=1", conn);
            command.Parameters.Add(new MySqlParameter("@documentId", documentId));
            command.Parameters.Add(new MySqlParameter("@shopId", invId));
            command.Parameters.Add(new MySqlParameter("@documentTypeId", documentTypeId));
            return command.ExecuteNonQuery() > 0;
        }
    }
}
