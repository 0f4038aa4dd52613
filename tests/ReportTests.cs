/*
 * Saves one-line bills at chosen times through a helper, then checks DatabaseHelper.GetBills and
 * ExportBillsToCsv. The checks cover which bills fall in a date range, their newest-first order,
 * the CSV header and row fields, and amounts written the same way under a culture that groups
 * thousands.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

namespace pcmedibill.Tests
{
    public class ReportTests : AppStart
    {
        /// <summary>
        /// The line's total equals the bill's subtotal, on whichever medicine is listed first.
        /// </summary>
        private static int SaveBill(DateTime date, double total, double discount, string customer = "Walk-In Customer")
        {
            var med = DatabaseHelper.GetMedicines().First();
            var item = new BillItem { MedicineId = med.Id, MedicineName = med.MedicineName, Quantity = 1, Rate = total, Total = total };
            return DatabaseHelper.SaveBill(new Bill { BillDate = date, TotalAmount = total, Discount = discount, CustomerName = customer }, new List<BillItem> { item });
        }

        /// <summary>Reports → Export CSV: amounts of 1,000 or more stay one field each, whatever the culture.</summary>
        [Fact]
        public void ExportBillsToCsv_WritesInvariantAmounts()
        {
            var day = new DateTime(2026, 3, 5);
            int id = SaveBill(day.AddHours(14).AddMinutes(7), 1500, 25.5, "Ravi");

            // The culture is restored in finally even when an assert fails, so later code runs
            // under the old culture.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("en-IN");
                // Shows that this culture groups thousands with a comma, which would split an
                // unquoted amount into two fields.
                Assert.Equal("1,500.00", 1500.0.ToString("N2"));
                string[] lines = DatabaseHelper.ExportBillsToCsv(day, day.AddDays(1).AddSeconds(-1))
                    .Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

                // The header plus the one bill of that day.
                Assert.Equal(2, lines.Length);
                // Text fields are quoted and amounts are not, written with a dot and two places;
                // the grand total is 1500 − 25.5 = 1474.50.
                Assert.Equal(new[] { $"\"BILL-{id:D4}\"", "\"2026-03-05 14:07\"", "\"Ravi\"", "1500.00", "25.50", "1474.50" }, lines[1].Split(','));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>BtnReportFilter_Click's range (end day + 1 day − 1 s), newest first, and its CSV export.</summary>
        [Fact]
        public void GetBills_ByDateRange()
        {
            var start = new DateTime(2026, 3, 4);
            var endDay = new DateTime(2026, 3, 5);
            // Bills are saved one second before the range, at its start, late on the end day and
            // on the morning after; only the middle two are in range.
            SaveBill(start.AddSeconds(-1), 10, 0);
            int first = SaveBill(start, 20, 0);
            int last = SaveBill(endDay.AddHours(23).AddMinutes(59), 30, 0);
            SaveBill(endDay.AddDays(1).AddHours(8), 40, 0);

            var end = endDay.AddDays(1).AddSeconds(-1);
            // Newest first, so the bill on the end day comes before the bill at the start.
            Assert.Equal(new[] { last, first }, DatabaseHelper.GetBills(start, end).Select(b => b.BillId));

            string[] lines = DatabaseHelper.ExportBillsToCsv(start, end).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("Bill Number,Date,Customer,Subtotal,Discount,Grand Total", lines[0]);
            Assert.Equal(new[] { $"\"BILL-{last:D4}\"", $"\"BILL-{first:D4}\"" }, lines.Skip(1).Select(l => l.Split(',')[0]));
        }
    }
}
