/*
 * Builds the stock card table: one column per stock-moving document type, each material's amounts
 * summed per type over a date range, and a signed Summary. StockCountColumn supplies the types
 * that WeeklyStockCountViewDetail turns into columns, and
 * ConvertMaterialAmountInStockCountToStockCountUnit turns any amount column of its result back
 * into the material's count unit.
 */
using System;
using System.Data;
using System.Text;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace POSInventoryStockCardModule
{
    public class StockCardModule
    {
        public static DataTable StockCountColumn(CDBUtil dbUtil, MySqlConnection conn)
        {
            DataTable columns = new DataTable();
            new MySqlDataAdapter("select DocumentTypeID, DocumentTypeName, MovementInStock from documenttype where MovementInStock <> 0 order by DocumentTypeID", conn).Fill(columns);
            return columns;
        }

        // One row per material: its amount of each document type in columns over [dateFrom, dateTo] and the
        // Summary of them with their signs, in small units, from the shop's approved documents.
        public static DataTable WeeklyStockCountViewDetail(CDBUtil dbUtil, MySqlConnection conn, DataTable columns, int invId, DateTime dateFrom, DateTime dateTo,
            int option1, int option2, int option3, int option4, string option5)
        {
            StringBuilder sql = new StringBuilder("select m.MaterialID, m.MaterialCode, m.MaterialName, m.UnitSmallID, m.UnitLargeID, u.UnitLargeName as StockCountUnitName, u.UnitLargeRatio");
            foreach (DataRow column in columns.Rows)
            {
                int documentTypeId = Convert.ToInt32(column["DocumentTypeID"]);
                // Each type gets a column named by its id, such as `57`, holding the sum of that
                // type's amounts, 0 when there are none.
                sql.Append(", ifnull(sum(case when s.DocumentTypeID=" + documentTypeId + " then s.Amount end), 0) as `" + documentTypeId + "`");
            }
            // Every line is first put into small units with the ratio of its own unit, and Summary
            // adds each amount with its type's MovementInStock as the sign; the left join keeps
            // materials with no movement, at 0.
            sql.Append(", ifnull(sum(s.Amount * s.MovementInStock), 0) as Summary from materials m inner join unitlarge u on u.UnitLargeID=m.UnitLargeID"
                + " left join (select dd.ProductID, d.DocumentTypeID, t.MovementInStock, dd.ProductAmount * du.UnitLargeRatio as Amount from document d"
                + " inner join docdetail dd on dd.DocumentID=d.DocumentID and dd.ShopID=d.ShopID inner join unitlarge du on du.UnitLargeID=dd.UnitID"
                + " inner join documenttype t on t.DocumentTypeID=d.DocumentTypeID"
                + " where d.ShopID=@shopId and d.DocumentStatus=2 and d.DocumentDate between @dateFrom and @dateTo) s on s.ProductID=m.MaterialID"
                + " group by m.MaterialID order by m.MaterialCode");
            MySqlDataAdapter adapter = new MySqlDataAdapter(sql.ToString(), conn);
            adapter.SelectCommand.Parameters.Add(new MySqlParameter("@shopId", invId));
            adapter.SelectCommand.Parameters.Add(new MySqlParameter("@dateFrom", dateFrom.Date));
            adapter.SelectCommand.Parameters.Add(new MySqlParameter("@dateTo", dateTo.Date));
            DataTable stock = new DataTable();
            adapter.Fill(stock);
            return stock;
        }

        public static decimal ConvertMaterialAmountInStockCountToStockCountUnit(DataTable stock, int row, string column)
        {
            // Divides by the ratio of the material's count unit: 18 small units with ratio 12 give
            // 1.5.
            return Convert.ToDecimal(stock.Rows[row][column]) / Convert.ToDecimal(stock.Rows[row]["UnitLargeRatio"]);
        }
    }
}
