/*
 * Checks DatabaseHelper.InitializeDatabase in three cases. On a fresh file it creates the tables
 * and seeds seven medicines, and a second run adds none. On a hand-built database with the older
 * Bills and BillItems layout, it brings the layout up to date. sqlite_master is read directly to
 * see which tables exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using Xunit;

namespace pcmedibill.Tests
{
    public class StartTests : AppStart
    {
        /// <summary>App.OnStartup on a fresh file: the tables and the seeded catalogue, once.</summary>
        [Fact]
        public void InitializeDatabase_CreatesTablesAndSeedsOnce()
        {
            var tables = new List<string>();
            using (var connection = new SqliteConnection($"Data Source={DbPath}"))
            {
                connection.Open();
                // sqlite_master lists every table in the file, including SQLite's own.
                using var cmd = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table';", connection);
                using var reader = cmd.ExecuteReader();
                while (reader.Read()) tables.Add(reader.GetString(0));
            }
            // Subset lets other tables be present too, such as sqlite_sequence, which SQLite keeps
            // for AUTOINCREMENT.
            Assert.Subset(tables.ToHashSet(), new HashSet<string> { "Medicines", "Bills", "BillItems", "Settings", "OrderList" });
            Assert.Equal(7, DatabaseHelper.GetMedicines().Count);

            // A medicine named as a catalogue one but for case, billed, outlives the next start.
            DatabaseHelper.SaveMedicine(new Medicine { MedicineName = "PARACETAMOL 650MG", MRP = 32, SaleRate = 27 });
            var variant = Assert.Single(DatabaseHelper.GetMedicines(), m => m.MedicineName == "PARACETAMOL 650MG");
            // The line is saved with no MedicineName; the name read back below comes from the
            // database.
            var line = new BillItem { MedicineId = variant.Id, Quantity = 1, Rate = 27, Total = 27 };
            int billId = DatabaseHelper.SaveBill(new Bill { BillDate = DateTime.Now, TotalAmount = 27 }, new List<BillItem> { line });

            DatabaseHelper.InitializeDatabase();
            // Seven seeded plus the variant: the second run neither seeds again nor removes the
            // name that differs only in case.
            Assert.Equal(8, DatabaseHelper.GetMedicines().Count);
            Assert.Equal("PARACETAMOL 650MG", Assert.Single(DatabaseHelper.GetBillItems(billId)).MedicineName);
        }

        /// <summary>App.OnStartup on a database from before the discount, customer and 'T'-date changes.</summary>
        [Fact]
        public void InitializeDatabase_MigratesAnOldDatabase()
        {
            // Only the file is removed here; Start runs after the old tables exist.
            DeleteDatabase();
            using (var connection = new SqliteConnection($"Data Source={DbPath}"))
            {
                connection.Open();
                // Bills lacks the discount and customer columns, BillItems lacks ItemDiscount, and
                // the date has a 'T' between date and time.
                using var cmd = new SqliteCommand(@"
                    CREATE TABLE Bills (BillId INTEGER PRIMARY KEY AUTOINCREMENT, BillDate TEXT NOT NULL, TotalAmount REAL NOT NULL);
                    CREATE TABLE BillItems (BillItemId INTEGER PRIMARY KEY AUTOINCREMENT, BillId INTEGER NOT NULL, MedicineId INTEGER NOT NULL,
                        Quantity INTEGER NOT NULL, Rate REAL NOT NULL, Total REAL NOT NULL);
                    INSERT INTO Bills (BillDate, TotalAmount) VALUES ('2025-03-05T14:07:00', 120);
                    INSERT INTO BillItems (BillId, MedicineId, Quantity, Rate, Total) VALUES (1, 1, 4, 30, 120);", connection);
                cmd.ExecuteNonQuery();
            }
            Start();

            var day = new DateTime(2025, 3, 5);
            // The bill is found by a same-day range, so the 'T'-form date is read as 14:07 on that
            // day.
            var bill = Assert.Single(DatabaseHelper.GetBills(day, day.AddDays(1).AddSeconds(-1)));
            Assert.Equal(day.AddHours(14).AddMinutes(7), bill.BillDate);
            // Columns added to old rows read back as a zero discount and the walk-in customer
            // name.
            Assert.Equal(0, bill.Discount);
            Assert.Equal("Walk-In Customer", bill.CustomerName);
            var line = Assert.Single(DatabaseHelper.GetBillItems(bill.BillId));
            Assert.Equal(0, line.ItemDiscount);
            Assert.Equal(120, line.Total);
        }
    }
}
