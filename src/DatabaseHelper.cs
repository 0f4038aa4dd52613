/*
 * Keeps a SQLite file named medibill.db beside the program and reads and writes medicines, bills
 * with their line items, key-value settings and an order list. InitializeDatabase has to run
 * before the other methods. It copies an embedded database into place when no file exists, creates
 * missing tables, adds columns that older files lack, rewrites old date text, merges the embedded
 * medicine list once, and seeds a few medicines when the table is empty. Each public method opens
 * its own connection and closes it before returning, so no connection is shared between calls.
 * Bill and order dates are stored as 'yyyy-MM-dd HH:mm:ss' text, and the bill date filter compares
 * that text as plain strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace pcmedibill
{
    /// <summary>
    /// Stateless static class: the only thing its methods share is the database path built from the
    /// application's base directory.
    /// </summary>
    public static class DatabaseHelper
    {
        /// <summary>
        /// Builds the same path that InitializeDatabase checks, so the two must change together or
        /// the copied file and the opened file would differ.
        /// </summary>
        private static string GetConnectionString()
        {
            string dbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "medibill.db");
            return $"Data Source={dbPath}";
        }

        public static void InitializeDatabase()
        {
            string dbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "medibill.db");
            // The embedded copy is written only when no file exists, so an existing database with
            // user data is never overwritten. If nothing is copied, opening the connection below
            // creates an empty file, and the CREATE TABLE statements then build the schema in it.
            if (!File.Exists(dbPath))
            {
                // Any failure while copying is swallowed, so startup goes on to schema creation
                // either way.
                try
                {
                    var assembly = Assembly.GetExecutingAssembly();
                    // GetManifestResourceStream returns null when no resource has exactly this
                    // manifest name, and in that case the copy is skipped.
                    using (Stream? resourceStream = assembly.GetManifestResourceStream("pcmedibill.medibill.db"))
                    {
                        if (resourceStream != null)
                        {
                            using (FileStream fileStream = File.Create(dbPath))
                            {
                                resourceStream.CopyTo(fileStream);
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            // A single connection is used for every schema, migration and seeding step that
            // follows.
            using (var connection = new SqliteConnection(GetConnectionString()))
            {
                connection.Open();

                // IF NOT EXISTS makes each CREATE a no-op on an existing table, so this method can
                // run at every start. It never adds columns to a table that already exists, which
                // is why MigrateColumn runs afterwards.
                string createMedicinesTable = @"
                    CREATE TABLE IF NOT EXISTS Medicines (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        MedicineName TEXT NOT NULL,
                        MRP REAL NOT NULL,
                        SaleRate REAL NOT NULL
                    );";

                // The defaults give old rows and inserts that omit these columns a discount of 0
                // and the walk-in customer name.
                string createBillsTable = @"
                    CREATE TABLE IF NOT EXISTS Bills (
                        BillId INTEGER PRIMARY KEY AUTOINCREMENT,
                        BillDate TEXT NOT NULL,
                        TotalAmount REAL NOT NULL,
                        Discount REAL NOT NULL DEFAULT 0,
                        CustomerName TEXT NOT NULL DEFAULT 'Walk-In Customer'
                    );";

                // MedicineId has no foreign key, so medicine rows can be deleted while bill lines
                // still point at them. Only BillId references another table.
                string createBillItemsTable = @"
                    CREATE TABLE IF NOT EXISTS BillItems (
                        BillItemId INTEGER PRIMARY KEY AUTOINCREMENT,
                        BillId INTEGER NOT NULL,
                        MedicineId INTEGER NOT NULL,
                        Quantity INTEGER NOT NULL,
                        Rate REAL NOT NULL,
                        ItemDiscount REAL NOT NULL DEFAULT 0,
                        Total REAL NOT NULL,
                        FOREIGN KEY(BillId) REFERENCES Bills(BillId) ON DELETE CASCADE
                    );";

                // Key being the primary key is what lets SaveSettingValue upsert with ON
                // CONFLICT(Key).
                string createSettingsTable = @"
                    CREATE TABLE IF NOT EXISTS Settings (
                        Key TEXT PRIMARY KEY,
                        Value TEXT NOT NULL
                    );";

                using (var cmdMedicines = new SqliteCommand(createMedicinesTable, connection))
                    cmdMedicines.ExecuteNonQuery();

                using (var cmdBills = new SqliteCommand(createBillsTable, connection))
                    cmdBills.ExecuteNonQuery();

                using (var cmdBillItems = new SqliteCommand(createBillItemsTable, connection))
                    cmdBillItems.ExecuteNonQuery();

                using (var cmdSettings = new SqliteCommand(createSettingsTable, connection))
                    cmdSettings.ExecuteNonQuery();

                // Create OrderList table for medicines that need to be ordered
                string createOrderListTable = @"
                    CREATE TABLE IF NOT EXISTS OrderList (
                        OrderId INTEGER PRIMARY KEY AUTOINCREMENT,
                        MedicineName TEXT NOT NULL,
                        Quantity INTEGER NOT NULL,
                        OrderDate TEXT NOT NULL,
                        Status TEXT NOT NULL DEFAULT 'Pending'
                    );";
                // Rows start as 'Pending' and MarkOrderCompleted moves them to 'Ordered', which
                // drops them from GetPendingOrders.
                using (var cmdOrderList = new SqliteCommand(createOrderListTable, connection))
                    cmdOrderList.ExecuteNonQuery();

                // These add columns to tables created before the columns existed, such as an older
                // embedded copy. SQLite accepts ADD COLUMN with NOT NULL only when a non-null
                // default is given, and existing rows take that default. These calls must come
                // after the CREATE statements, because MigrateColumn assumes the table exists.
                MigrateColumn(connection, "Bills", "Discount", "REAL NOT NULL DEFAULT 0");
                MigrateColumn(connection, "Bills", "CustomerName", "TEXT NOT NULL DEFAULT 'Walk-In Customer'");
                MigrateColumn(connection, "BillItems", "ItemDiscount", "REAL NOT NULL DEFAULT 0");

                // MIGRATION: Normalize existing ISO-8601 transaction dates to 'yyyy-MM-dd HH:mm:ss' format
                try
                {
                    // datetime() turns text of the form yyyy-MM-ddTHH:mm:ss into yyyy-MM-dd
                    // HH:mm:ss. This matters because GetBills compares dates as strings: 'T' sorts
                    // after a space, so the two forms of the same moment fall on different sides
                    // of a range bound. If any value cannot be parsed, datetime() yields NULL, the
                    // NOT NULL column rejects the whole statement, and the catch leaves every row
                    // as it was.
                    string updateOldDatesQuery = "UPDATE Bills SET BillDate = datetime(BillDate) WHERE BillDate LIKE '%T%';";
                    using (var cmdDateMig = new SqliteCommand(updateOldDatesQuery, connection))
                        cmdDateMig.ExecuteNonQuery();
                }
                catch { }

                // Add pre-populated medicine information safely if missing
                if (GetSettingValue(connection, "MedicinesPrepopulated") != "True")
                {
                    // A second copy of the embedded database is written next to the main file, so
                    // its Medicines table can be read through ATTACH while the main file stays
                    // open.
                    string tempDb = dbPath + ".tmp";
                    try
                    {
                        var assembly = Assembly.GetExecutingAssembly();
                        using (Stream? resourceStream = assembly.GetManifestResourceStream("pcmedibill.medibill.db"))
                        {
                            if (resourceStream != null)
                            {
                                using (FileStream fileStream = File.Create(tempDb))
                                {
                                    resourceStream.CopyTo(fileStream);
                                }

                                // ATTACH takes the file name as a bound value, so the temporary
                                // path needs no quoting. Its tables become visible under the
                                // schema name tempDb.
                                string attachCmd = "ATTACH DATABASE @tempDbPath AS tempDb;";
                                using (var cmdAttach = new SqliteCommand(attachCmd, connection))
                                {
                                    cmdAttach.Parameters.AddWithValue("@tempDbPath", tempDb);
                                    cmdAttach.ExecuteNonQuery();
                                }

                                // Only names not already present after trimming and lowercasing
                                // are inserted. For example, ' paracetamol 650MG ' in the embedded
                                // list matches an existing 'Paracetamol 650mg' and is skipped.
                                // SQLite's LOWER folds only ASCII letters.
                                string copyCmd = @"
                                    INSERT INTO Medicines (MedicineName, MRP, SaleRate)
                                    SELECT MedicineName, MRP, SaleRate FROM tempDb.Medicines
                                    WHERE TRIM(LOWER(MedicineName)) NOT IN (SELECT TRIM(LOWER(MedicineName)) FROM Medicines);";
                                using (var cmdCopy = new SqliteCommand(copyCmd, connection))
                                    cmdCopy.ExecuteNonQuery();

                                // Clean up duplicates in Medicines table: keep only oldest instance per lowercase trimmed name.
                                // It runs with the merge alone, so medicines that the user adds
                                // are never removed.
                                string cleanupDuplicates = "DELETE FROM Medicines WHERE Id NOT IN (SELECT MIN(Id) FROM Medicines GROUP BY TRIM(LOWER(MedicineName)));";
                                // The NOT IN check above does not stop duplicates within the
                                // embedded list itself, and this statement removes them. For
                                // example, Ids 3 'Aspirin' and 9 'aspirin ' group together,
                                // MIN(Id) is 3, and row 9 is deleted.
                                using (var cmdClean = new SqliteCommand(cleanupDuplicates, connection))
                                    cmdClean.ExecuteNonQuery();

                                // Detaching releases the temporary file, so the finally block can
                                // delete it.
                                using (var cmdDetach = new SqliteCommand("DETACH DATABASE tempDb;", connection))
                                    cmdDetach.ExecuteNonQuery();

                                // The flag is written only after every merge step succeeds. If any
                                // step throws, the flag stays unset and the merge is tried again
                                // at the next start.
                                SaveSettingValue(connection, "MedicinesPrepopulated", "True");
                            }
                        }
                    }
                    catch { }
                    finally
                    {
                        // The temporary copy is removed whether or not the merge worked, and a
                        // failed delete is ignored.
                        if (File.Exists(tempDb))
                        {
                            try { File.Delete(tempDb); } catch { }
                        }
                    }
                }
                // Seeding is a last resort for when Medicines is still empty, for example when no
                // embedded resource was found or the merge failed on a new file.
                long medCount = 0;
                using (var checkCmd = new SqliteCommand("SELECT COUNT(*) FROM Medicines;", connection))
                {
                    // SQLite returns COUNT(*) as a 64-bit integer, hence the cast to long and not
                    // to int.
                    medCount = (long)(checkCmd.ExecuteScalar() ?? 0L);
                }

                if (medCount == 0)
                {
                    string seedMedicines = @"
                        INSERT INTO Medicines (MedicineName, MRP, SaleRate) VALUES 
                        ('Paracetamol 650mg', 30.0, 25.0),
                        ('Amoxicillin 500mg', 120.0, 95.0),
                        ('Ibuprofen 400mg', 45.0, 38.0),
                        ('Cetirizine 10mg', 25.0, 20.0),
                        ('Pantoprazole 40mg', 90.0, 75.0),
                        ('Metformin 500mg', 60.0, 48.0),
                        ('Atorvastatin 10mg', 110.0, 88.0);";
                    using (var cmdSeed = new SqliteCommand(seedMedicines, connection))
                        cmdSeed.ExecuteNonQuery();
                }
            }
        }

        private static void MigrateColumn(SqliteConnection connection, string table, string column, string definition)
        {
            string checkQuery = $"PRAGMA table_info({table});";
            bool columnExists = false;
            using (var checkCmd = new SqliteCommand(checkQuery, connection))
            using (var reader = checkCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    if (reader.GetString(1).Equals(column, StringComparison.OrdinalIgnoreCase))
                    {
                        columnExists = true;
                        break;
                    }
                }
            }

            // When the column already exists nothing runs, so repeated starts add each column only
            // once.
            if (!columnExists)
            {
                string alterQuery = $"ALTER TABLE {table} ADD COLUMN {column} {definition};";
                using (var alterCmd = new SqliteCommand(alterQuery, connection))
                    alterCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// With an empty or whitespace-only search, every medicine is returned. Otherwise the text
        /// is wrapped as %text%, so a match anywhere in the name counts. SQLite's LIKE ignores case
        /// for ASCII letters, and any % or _ typed in the search also act as wildcards. Results are
        /// sorted by name.
        /// </summary>
        public static List<Medicine> GetMedicines(string search = "")
        {
            var medicines = new List<Medicine>();
            using (var connection = new SqliteConnection(GetConnectionString()))
            {
                connection.Open();
                string query = "SELECT Id, MedicineName, MRP, SaleRate FROM Medicines";
                if (!string.IsNullOrWhiteSpace(search))
                {
                    query += " WHERE MedicineName LIKE @search";
                }
                query += " ORDER BY MedicineName ASC;";

                using (var cmd = new SqliteCommand(query, connection))
                {
                    if (!string.IsNullOrWhiteSpace(search))
                    {
                        cmd.Parameters.AddWithValue("@search", $"%{search}%");
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            medicines.Add(new Medicine
                            {
                                Id = reader.GetInt32(0),
                                MedicineName = reader.GetString(1),
                                MRP = reader.GetDouble(2),
                                SaleRate = reader.GetDouble(3)
                            });
                        }
                    }
                }
            }
            return medicines;
        }

        /// <summary>
        /// An Id of 0 means a new row and any other Id updates the existing row. An update whose Id
        /// matches no row changes nothing and raises no error. The new row's Id is not written back
        /// to med, so med.Id stays 0 after an insert.
        /// </summary>
        public static void SaveMedicine(Medicine med)
        {
            using (var connection = new SqliteConnection(GetConnectionString()))
            {
                connection.Open();
                string query = med.Id == 0
                    ? "INSERT INTO Medicines (MedicineName, MRP, SaleRate) VALUES (@name, @mrp, @rate);"
                    : "UPDATE Medicines SET MedicineName = @name, MRP = @mrp, SaleRate = @rate WHERE Id = @id;";

                using (var cmd = new SqliteCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@name", med.MedicineName);
                    cmd.Parameters.AddWithValue("@mrp", med.MRP);
                    cmd.Parameters.AddWithValue("@rate", med.SaleRate);
                    if (med.Id != 0)
                    {
                        cmd.Parameters.AddWithValue("@id", med.Id);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deleting an Id that does not exist changes nothing.
        /// </summary>
        public static void DeleteMedicine(int id)
        {
            using (var connection = new SqliteConnection(GetConnectionString()))
            {
                connection.Open();
                // BillItems rows that reference this Id are kept, and GetBillItems still returns
                // them, with an empty name.
                using (var cmd = new SqliteCommand("DELETE FROM Medicines WHERE Id = @id;", connection))
                {
                    cmd.Parameters.AddWithValue("@id", id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The bill row and all its item rows are written in one transaction, so a failure on any
        /// item leaves no partial bill. The method returns the new BillId. Totals, rates and
        /// discounts are stored exactly as the caller passes them, and none are recomputed here. An
        /// empty items list still saves a bill with no lines.
        /// </summary>
        public static int SaveBill(Bill bill, List<BillItem> items)
        {
            using (var connection = new SqliteConnection(GetConnectionString()))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // The INSERT produces no result set, so ExecuteScalar returns the single
                        // value from the SELECT: the rowid just assigned on this connection.
                        string insertBillQuery = @"
                            INSERT INTO Bills (BillDate, TotalAmount, Discount, CustomerName) 
                            VALUES (@date, @total, @discount, @customer); 
                            SELECT last_insert_rowid();";

                        int billId;
                        using (var cmdBill = new SqliteCommand(insertBillQuery, connection, transaction))
                        {
                            // This is the same text format that GetBills uses for its bounds and
                            // that the date migration produces, which keeps the string comparisons
                            // consistent.
                            cmdBill.Parameters.AddWithValue("@date", bill.BillDate.ToString("yyyy-MM-dd HH:mm:ss"));
                            cmdBill.Parameters.AddWithValue("@total", bill.TotalAmount);
                            cmdBill.Parameters.AddWithValue("@discount", bill.Discount);
                            cmdBill.Parameters.AddWithValue("@customer", bill.CustomerName);
                            // last_insert_rowid() comes back as a 64-bit integer and is narrowed
                            // to int here.
                            billId = Convert.ToInt32(cmdBill.ExecuteScalar());
                        }

                        string insertItemQuery = @"
                            INSERT INTO BillItems (BillId, MedicineId, Quantity, Rate, ItemDiscount, Total) 
                            VALUES (@billId, @medId, @qty, @rate, @itemDisc, @totalItem);";
                        
                        foreach (var item in items)
                        {
                            // Each item command is bound to the transaction. Without that,
                            // Microsoft.Data.Sqlite refuses to run a command on a connection that
                            // has a pending transaction.
                            using (var cmdItem = new SqliteCommand(insertItemQuery, connection, transaction))
                            {
                                cmdItem.Parameters.AddWithValue("@billId", billId);
                                cmdItem.Parameters.AddWithValue("@medId", item.MedicineId);
                                cmdItem.Parameters.AddWithValue("@qty", item.Quantity);
                                cmdItem.Parameters.AddWithValue("@rate", item.Rate);
                                cmdItem.Parameters.AddWithValue("@itemDisc", item.ItemDiscount);
                                cmdItem.Parameters.AddWithValue("@totalItem", item.Total);
                                cmdItem.ExecuteNonQuery();
                            }
                        }

                        // Commit happens only after every item has been inserted.
                        transaction.Commit();
                        return billId;
                    }
                    catch
                    {
                        // Rolling back removes the bill row as well, and the rethrow passes the
                        // original error to the caller.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Both bounds are inclusive and are compared as text, which works because the fixed-width
        /// date format sorts in time order. For example, an end value at midnight gives '...
        /// 00:00:00', so a bill at '... 09:15:00' on that same day compares greater and is left
        /// out. Either bound may be omitted, and results are newest first by BillId.
        /// </summary>
        public static List<Bill> GetBills(DateTime? start = null, DateTime? end = null)
        {
            var bills = new List<Bill>();
            using (var connection = new SqliteConnection(GetConnectionString()))
            {
                connection.Open();
                string query = "SELECT BillId, BillDate, TotalAmount, Discount, CustomerName FROM Bills";
                if (start.HasValue && end.HasValue)
                {
                    query += " WHERE BillDate >= @start AND BillDate <= @end";
                }
                else if (start.HasValue)
                {
                    query += " WHERE BillDate >= @start";
                }
                else if (end.HasValue)
                {
                    query += " WHERE BillDate <= @end";
                }
                query += " ORDER BY BillId DESC;";

                using (var cmd = new SqliteCommand(query, connection))
                {
                    if (start.HasValue) cmd.Parameters.AddWithValue("@start", start.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                    if (end.HasValue) cmd.Parameters.AddWithValue("@end", end.Value.ToString("yyyy-MM-dd HH:mm:ss"));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string dateStr = reader.GetString(1);
                            // Text that DateTime.TryParse cannot read becomes the current time, so
                            // such a bill shows as if made now. Parsing follows the current
                            // culture.
                            DateTime parsedDate = DateTime.TryParse(dateStr, out DateTime pd) ? pd : DateTime.Now;
                            // Discount and CustomerName are checked for NULL even though the
                            // schema forbids it, and fall back to 0 and the walk-in name.
                            bills.Add(new Bill
                            {
                                BillId = reader.GetInt32(0),
                                BillDate = parsedDate,
                                TotalAmount = reader.GetDouble(2),
                                Discount = reader.IsDBNull(3) ? 0.0 : reader.GetDouble(3),
                                CustomerName = reader.IsDBNull(4) ? "Walk-In Customer" : reader.GetString(4)
                            });
                        }
                    }
                }
            }
            return bills;
        }

        /// <summary>
        /// An unknown billId gives an empty list. Without an ORDER BY, the line order is whatever
        /// SQLite returns.
        /// </summary>
        public static List<BillItem> GetBillItems(int billId)
        {
            var items = new List<BillItem>();
            using (var connection = new SqliteConnection(GetConnectionString()))
            {
                connection.Open();
                // The left join keeps lines whose medicine row no longer exists; their name is empty.
                string query = @"
                    SELECT bi.BillItemId, bi.BillId, bi.MedicineId, m.MedicineName, bi.Quantity, bi.Rate, bi.ItemDiscount, bi.Total
                    FROM BillItems bi
                    LEFT JOIN Medicines m ON bi.MedicineId = m.Id
                    WHERE bi.BillId = @billId;";

                using (var cmd = new SqliteCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@billId", billId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            items.Add(new BillItem
                            {
                                BillItemId = reader.GetInt32(0),
                                BillId = reader.GetInt32(1),
                                MedicineId = reader.GetInt32(2),
                                MedicineName = reader.IsDBNull(3) ? string.Empty : reader.GetString(3),
                                Quantity = reader.GetInt32(4),
                                Rate = reader.GetDouble(5),
                                ItemDiscount = reader.GetDouble(6),
                                Total = reader.GetDouble(7)
                            });
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Picks the bill with the highest BillId, which is the most recently inserted one because
        /// the ids autoincrement.
        /// </summary>
        public static Bill GetLastBill()
        {
            using (var connection = new SqliteConnection(GetConnectionString()))
            {
                connection.Open();
                string query = "SELECT BillId, BillDate, TotalAmount, Discount, CustomerName FROM Bills ORDER BY BillId DESC LIMIT 1;";
                using (var cmd = new SqliteCommand(query, connection))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            string dateStr = reader.GetString(1);
                            DateTime parsedDate = DateTime.TryParse(dateStr, out DateTime pd) ? pd : DateTime.Now;
                            return new Bill
                            {
                                BillId = reader.GetInt32(0),
                                BillDate = parsedDate,
                                TotalAmount = reader.GetDouble(2),
                                Discount = reader.IsDBNull(3) ? 0.0 : reader.GetDouble(3),
                                CustomerName = reader.IsDBNull(4) ? "Walk-In Customer" : reader.GetString(4)
                            };
                        }
                    }
                }
            }
            // This is reached only when the Bills table has no rows, so callers must handle a null
            // result.
            return null;
        }

        public static string ExportBillsToCsv(DateTime? start = null, DateTime? end = null)
        {
            var bills = GetBills(start, end);
            var sb = new System.Text.StringBuilder();
            // Text fields are quoted, with inner quotes doubled. Amounts are written with F2 in the
            // invariant culture, so they always have two decimals, a '.' point and no group
            // separator.
            sb.AppendLine("Bill Number,Date,Customer,Subtotal,Discount,Grand Total");
            // Rows follow GetBills, so they use the same optional date range and come newest
            // first.
            foreach (var b in bills)
            {
                sb.AppendLine(FormattableString.Invariant($"\"{b.BillNumber}\",\"{b.DisplayDate}\",\"{b.CustomerName.Replace("\"", "\"\"")}\",{b.TotalAmount:F2},{b.Discount:F2},{b.GrandTotal:F2}"));
            }
            // Only the CSV text is returned; writing it anywhere is left to the caller.
            return sb.ToString();
        }

        /// <summary>
        /// Starts from AppSettings' own defaults and overwrites only the seven keys listed. Keys
        /// that are missing keep those defaults, and other keys, such as the MedicinesPrepopulated
        /// flag, are ignored.
        /// </summary>
        public static AppSettings GetSettings()
        {
            var settings = new AppSettings();
            using (var connection = new SqliteConnection(GetConnectionString()))
            {
                connection.Open();
                string query = "SELECT Key, Value FROM Settings;";
                using (var cmd = new SqliteCommand(query, connection))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string key = reader.GetString(0);
                        string value = reader.GetString(1);
                        switch (key)
                        {
                            case "ShopName": settings.ShopName = value; break;
                            case "ShopAddress": settings.ShopAddress = value; break;
                            case "ShopPhone": settings.ShopPhone = value; break;
                            case "PrinterName": settings.PrinterName = value; break;
                            case "Theme": settings.Theme = value; break;
                            case "CustomBgColor": settings.CustomBgColor = value; break;
                            case "CustomTextColor": settings.CustomTextColor = value; break;
                        }
                    }
                }
            }
            return settings;
        }

        /// <summary>
        /// Each of the seven keys is upserted as its own statement with no transaction, so a
        /// failure partway leaves the earlier keys saved. Errors are not caught here.
        /// </summary>
        public static void SaveSettings(AppSettings settings)
        {
            using (var connection = new SqliteConnection(GetConnectionString()))
            {
                connection.Open();
                SaveSettingValue(connection, "ShopName", settings.ShopName);
                SaveSettingValue(connection, "ShopAddress", settings.ShopAddress);
                SaveSettingValue(connection, "ShopPhone", settings.ShopPhone);
                SaveSettingValue(connection, "PrinterName", settings.PrinterName);
                SaveSettingValue(connection, "Theme", settings.Theme);
                SaveSettingValue(connection, "CustomBgColor", settings.CustomBgColor);
                SaveSettingValue(connection, "CustomTextColor", settings.CustomTextColor);
            }
        }

        /// <summary>
        /// Returns an empty string both for a missing key and for any error, so callers cannot tell
        /// the two apart.
        /// </summary>
        public static string GetSettingValue(string key)
        {
            try
            {
                using (var connection = new SqliteConnection(GetConnectionString()))
                {
                    connection.Open();
                    using (var cmd = new SqliteCommand("SELECT Value FROM Settings WHERE Key = @key;", connection))
                    {
                        cmd.Parameters.AddWithValue("@key", key);
                        return cmd.ExecuteScalar()?.ToString() ?? string.Empty;
                    }
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Uses the caller's open connection. InitializeDatabase relies on this version, where an
        /// empty result for a missing key counts as not "True".
        /// </summary>
        private static string GetSettingValue(SqliteConnection connection, string key)
        {
            try
            {
                using (var cmd = new SqliteCommand("SELECT Value FROM Settings WHERE Key = @key;", connection))
                {
                    cmd.Parameters.AddWithValue("@key", key);
                    return cmd.ExecuteScalar()?.ToString() ?? string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Any failure, including the database being unavailable, is swallowed, so the caller gets
        /// no signal that the value was not stored.
        /// </summary>
        public static void SaveSettingValue(string key, string value)
        {
            try
            {
                using (var connection = new SqliteConnection(GetConnectionString()))
                {
                    connection.Open();
                    SaveSettingValue(connection, key, value);
                }
            }
            catch { }
        }

        private static void SaveSettingValue(SqliteConnection connection, string key, string value)
        {
            string query = @"
                INSERT INTO Settings (Key, Value) VALUES (@key, @val)
                ON CONFLICT(Key) DO UPDATE SET Value = @val;";
            using (var cmd = new SqliteCommand(query, connection))
            {
                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@val", value ?? string.Empty);
                cmd.ExecuteNonQuery();
            }
        }

        // Order List DB Methods

        public static List<OrderItem> GetPendingOrders()
        {
            // Only rows still marked 'Pending' are returned, newest first. Ordering by date text
            // is chronological given the stored format. Errors are swallowed, so the list may be
            // empty or hold only the rows read before the failure.
            var orders = new List<OrderItem>();
            try
            {
                using (var connection = new SqliteConnection(GetConnectionString()))
                {
                    connection.Open();
                    string query = "SELECT OrderId, MedicineName, Quantity, OrderDate, Status FROM OrderList WHERE Status = 'Pending' ORDER BY OrderDate DESC;";
                    using (var cmd = new SqliteCommand(query, connection))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string dateStr = reader.GetString(3);
                            DateTime parsedDate = DateTime.TryParse(dateStr, out DateTime pd) ? pd : DateTime.Now;
                            orders.Add(new OrderItem
                            {
                                OrderId = reader.GetInt32(0),
                                MedicineName = reader.GetString(1),
                                Quantity = reader.GetInt32(2),
                                OrderDate = parsedDate,
                                Status = reader.GetString(4)
                            });
                        }
                    }
                }
            }
            catch { }
            return orders;
        }

        /// <summary>
        /// Each call adds a new row even when the same medicine is already pending, and the date is
        /// stamped with the local time of the call. Errors are ignored.
        /// </summary>
        public static void AddOrder(string medicineName, int quantity)
        {
            try
            {
                using (var connection = new SqliteConnection(GetConnectionString()))
                {
                    connection.Open();
                    string query = "INSERT INTO OrderList (MedicineName, Quantity, OrderDate, Status) VALUES (@name, @qty, @date, 'Pending');";
                    using (var cmd = new SqliteCommand(query, connection))
                    {
                        cmd.Parameters.AddWithValue("@name", medicineName);
                        cmd.Parameters.AddWithValue("@qty", quantity);
                        cmd.Parameters.AddWithValue("@date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The quantity is stored without any range check. An unknown orderId updates nothing, and
        /// errors are ignored.
        /// </summary>
        public static void UpdateOrderQuantity(int orderId, int quantity)
        {
            try
            {
                using (var connection = new SqliteConnection(GetConnectionString()))
                {
                    connection.Open();
                    string query = "UPDATE OrderList SET Quantity = @qty WHERE OrderId = @id;";
                    using (var cmd = new SqliteCommand(query, connection))
                    {
                        cmd.Parameters.AddWithValue("@qty", quantity);
                        cmd.Parameters.AddWithValue("@id", orderId);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The row is kept with status 'Ordered', so it no longer appears in GetPendingOrders.
        /// </summary>
        public static void MarkOrderCompleted(int orderId)
        {
            try
            {
                using (var connection = new SqliteConnection(GetConnectionString()))
                {
                    connection.Open();
                    string query = "UPDATE OrderList SET Status = 'Ordered' WHERE OrderId = @id;";
                    using (var cmd = new SqliteCommand(query, connection))
                    {
                        cmd.Parameters.AddWithValue("@id", orderId);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Removes the row entirely, whatever its status. An unknown id is a no-op and errors are
        /// ignored.
        /// </summary>
        public static void DeleteOrder(int orderId)
        {
            try
            {
                using (var connection = new SqliteConnection(GetConnectionString()))
                {
                    connection.Open();
                    string query = "DELETE FROM OrderList WHERE OrderId = @id;";
                    using (var cmd = new SqliteCommand(query, connection))
                    {
                        cmd.Parameters.AddWithValue("@id", orderId);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch { }
        }
    }
}
