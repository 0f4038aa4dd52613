/*
 * Exercises the want book's order list in DatabaseHelper, from adding orders to marking them
 * completed and deleting them. It also prints forty pending orders through
 * PrintingHelper.SaveOrderListAsPdf and counts the PDF's pages. The static constructor sets up
 * fonts once for every test in the class.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using PdfSharp.Fonts;
using PdfSharp.Pdf.IO;
using Xunit;

namespace pcmedibill.Tests
{
    public class OrderTests : AppStart
    {
        static OrderTests()
        {
            // The font files go in place before the resolver is set, because the PDF test reads
            // them through it.
            TestFonts.Install();
            // As App.OnStartup does, once.
            GlobalFontSettings.FontResolver = new SimpleFontResolver();
        }

        private static List<string> PendingNames() => DatabaseHelper.GetPendingOrders().Select(o => o.MedicineName).ToList();

        /// <summary>The want book screen: add, list newest first, edit quantity, mark ordered, delete.</summary>
        [Fact]
        public void WantBook()
        {
            DatabaseHelper.AddOrder("Dolo 650", 10);
            DatabaseHelper.AddOrder("Crocin", 5);
            // Gives Crocin a fixed OrderDate apart from Dolo 650's, so the newest-first order
            // below is settled, with Dolo 650 first.
            using (var connection = new SqliteConnection($"Data Source={DbPath}"))
            {
                connection.Open();
                using var cmd = new SqliteCommand("UPDATE OrderList SET OrderDate = @date WHERE MedicineName = @name;", connection);
                cmd.Parameters.AddWithValue("@date", "2026-01-02 09:00:00");
                cmd.Parameters.AddWithValue("@name", "Crocin");
                cmd.ExecuteNonQuery();
            }
            var orders = DatabaseHelper.GetPendingOrders();
            Assert.Equal(new[] { "Dolo 650", "Crocin" }, orders.Select(o => o.MedicineName));
            Assert.All(orders, o => Assert.Equal("Pending", o.Status));

            // Raises the first order's quantity from 10 to 25.
            DatabaseHelper.UpdateOrderQuantity(orders[0].OrderId, 25);
            Assert.Equal(25, DatabaseHelper.GetPendingOrders()[0].Quantity);

            // A completed order leaves the pending list.
            DatabaseHelper.MarkOrderCompleted(orders[0].OrderId);
            Assert.Equal(new[] { "Crocin" }, PendingNames());

            DatabaseHelper.DeleteOrder(orders[1].OrderId);
            Assert.Empty(PendingNames());
        }

        /// <summary>BtnPrintOrders_Click: the pending list as a PDF, on a second page past 780 points.</summary>
        [Fact]
        public void SaveOrderListAsPdf_BreaksPages()
        {
            for (int i = 1; i <= 40; i++) DatabaseHelper.AddOrder($"Medicine {i}", i);
            string path = Path.Combine(Path.GetTempPath(), "pcmedibill-wantbook.pdf");

            // Forty rows run past 780 points on the first page, and the assert expects exactly one
            // more page.
            PrintingHelper.SaveOrderListAsPdf(DatabaseHelper.GetPendingOrders(), DatabaseHelper.GetSettings(), path);

            // Opened in import mode only to count its pages.
            using var pdf = PdfReader.Open(path, PdfDocumentOpenMode.Import);
            Assert.Equal(2, pdf.PageCount);
        }
    }
}
