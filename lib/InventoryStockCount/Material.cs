/*
 * Loads the lines of a stock count document and derives, per line, the difference between the
 * counted and system amounts and the counted amount in small units. MaterialAdjustmentList is the
 * base query; MaterialDailyAdjustList filters its result to lines with a difference, and
 * CountMaterials counts lines without loading them. The document type filter comes from the
 * DocumentTypeID property of the instance, so it must be set before either list method is called.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace InventoryStockCount
{
    public class Material
    {
        public int DocumentTypeID { get; set; }
        public string DocumentTypeIdStr { get; set; }
        public int MaterialId { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public decimal MaterialAmount { get; set; }
        public decimal MaterialCurrAmount { get; set; }
        public decimal ProductDiscountAmount { get; set; }
        public decimal DiffAmount { get; set; }
        public decimal UnitSmallAmount { get; set; }
        public string MaterialUnitName { get; set; }
        public int MaterialUnitLargeId { get; set; }
        public int MaterialUnitSmallId { get; set; }
        public int DocumentStatus { get; set; }
        public int DocumentId { get; set; }
        public string Remark { get; set; }

        // The lines of a count: ProductAmount is the counted amount (-1: not counted yet), ProductDiscount the system amount.
        public List<Material> MaterialAdjustmentList(CDBUtil dbUtil, MySqlConnection conn, int invId, int documentId)
        {
            // Inner joins drop any line whose material or unit row is missing; rows come ordered
            // by material code.
            MySqlCommand command = new MySqlCommand("select dd.ProductID, m.MaterialCode, m.MaterialName, m.UnitSmallID, dd.UnitID, u.UnitLargeName, u.UnitLargeRatio,"
                + " dd.ProductAmount, dd.ProductDiscount, d.DocumentStatus, d.Remark from document d"
                + " inner join docdetail dd on dd.DocumentID=d.DocumentID and dd.ShopID=d.ShopID"
                + " inner join materials m on m.MaterialID=dd.ProductID inner join unitlarge u on u.UnitLargeID=dd.UnitID"
                + " where d.DocumentID=@documentId and d.ShopID=@shopId and d.DocumentTypeID=@documentTypeId order by m.MaterialCode", conn);
            command.Parameters.Add(new MySqlParameter("@documentId", documentId));
            command.Parameters.Add(new MySqlParameter("@shopId", invId));
            command.Parameters.Add(new MySqlParameter("@documentTypeId", DocumentTypeID));
            List<Material> materialList = new List<Material>();
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    Material m = new Material();
                    m.DocumentTypeID = DocumentTypeID;
                    m.MaterialId = reader.GetInt32("ProductID");
                    m.MaterialCode = reader.GetString("MaterialCode");
                    m.MaterialName = reader.GetString("MaterialName");
                    m.MaterialAmount = reader.GetDecimal("ProductAmount");
                    m.ProductDiscountAmount = reader.GetDecimal("ProductDiscount");
                    // Counted minus system: counted 2 against system 1.5 gives 0.5, counted 2.75
                    // against 3 gives -0.25; the -1 of an uncounted line gives 0.
                    m.DiffAmount = (m.MaterialAmount >= 0 ? m.MaterialAmount - m.ProductDiscountAmount : 0);
                    // UnitLargeRatio is the ratio of the line's own unit, so 1.5 of a unit with
                    // ratio 12 gives 18.
                    m.UnitSmallAmount = m.MaterialAmount * reader.GetDecimal("UnitLargeRatio");
                    m.MaterialUnitName = reader.GetString("UnitLargeName");
                    m.MaterialUnitLargeId = reader.GetInt32("UnitID");
                    m.MaterialUnitSmallId = reader.GetInt32("UnitSmallID");
                    m.DocumentStatus = reader.GetInt32("DocumentStatus");
                    m.DocumentId = documentId;
                    // The remark lands on the instance the method runs on, not on the line;
                    // stockCountAdjustmentHistoryDetail reads it from there, and with no rows it
                    // keeps its earlier value.
                    Remark = Convert.ToString(reader["Remark"]);
                    materialList.Add(m);
                }
            }
            return materialList;
        }

        // The counted lines that differ from the system amount (an uncounted line has DiffAmount 0): what approval posts.
        public List<Material> MaterialDailyAdjustList(CDBUtil dbUtil, MySqlConnection conn, int invId, int documentId)
        {
            return MaterialAdjustmentList(dbUtil, conn, invId, documentId).FindAll(m => m.DiffAmount != 0);
        }

        /// <summary>
        /// Counts the document's lines for the shop, whatever their type; with countedOnly only
        /// lines whose ProductAmount is 0 or more, which leaves out the -1 of uncounted ones.
        /// </summary>
        public int CountMaterials(MySqlConnection conn, int documentId, int invId, bool countedOnly)
        {
            MySqlCommand command = new MySqlCommand("select count(*) from docdetail where DocumentID=@documentId and ShopID=@shopId"
                + (countedOnly ? " and ProductAmount >= 0" : ""), conn);
            command.Parameters.Add(new MySqlParameter("@documentId", documentId));
            command.Parameters.Add(new MySqlParameter("@shopId", invId));
            return Convert.ToInt32(command.ExecuteScalar());
        }
    }
}
