/*
 * Writes stock document lines into docdetail, one statement per material, from parallel arrays or
 * from a single set of values. The array form does the work; the single form wraps its values in
 * one-element arrays and calls it.
 */
using System;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace POSInventoryPOROModule
{
    public class POSInventoryPOROModule
    {
        // Writes or replaces each line of the document; an entry whose materialId is 0 is skipped.
        public static bool StockCount_AddDocDetail(CDBUtil dbUtil, MySqlConnection conn, int documentId, int invId, int[] materialId,
            decimal[] beforeAmount, decimal[] afterAmount, int[] unitLargeId, bool flag, ref string errorMessage)
        {
            try
            {
                // The arrays are read by the same index up to the length of materialId, so each of
                // the others must be at least as long.
                for (int i = 0; i < materialId.Length; i++)
                {
                    if (materialId[i] == 0)
                    {
                        continue;
                    }
                    // afterAmount is stored as ProductAmount and beforeAmount as ProductDiscount.
                    MySqlCommand command = new MySqlCommand("replace into docdetail (DocumentID, ShopID, ProductID, ProductAmount, ProductDiscount, UnitID)"
                        + " values (@documentId, @shopId, @productId, @productAmount, @productDiscount, @unitId)", conn);
                    command.Parameters.Add(new MySqlParameter("@documentId", documentId));
                    command.Parameters.Add(new MySqlParameter("@shopId", invId));
                    command.Parameters.Add(new MySqlParameter("@productId", materialId[i]));
                    command.Parameters.Add(new MySqlParameter("@productAmount", afterAmount[i]));
                    command.Parameters.Add(new MySqlParameter("@productDiscount", beforeAmount[i]));
                    command.Parameters.Add(new MySqlParameter("@unitId", unitLargeId[i]));
                    command.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any error stops the loop; lines written before it stay, and the message goes
                // back through errorMessage with false.
                errorMessage = ex.Message;
                return false;
            }
        }

        public static bool StockCount_AddDocDetail(CDBUtil dbUtil, MySqlConnection conn, int documentId, int invId, int materialId,
            decimal beforeAmount, decimal afterAmount, int unitLargeId, bool flag, ref string errorMessage)
        {
            return StockCount_AddDocDetail(dbUtil, conn, documentId, invId, new int[] { materialId }, new decimal[] { beforeAmount },
                new decimal[] { afterAmount }, new int[] { unitLargeId }, flag, ref errorMessage);
        }
    }
}
