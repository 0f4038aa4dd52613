/*
 * Adds, edits and deletes a medicine through DatabaseHelper, counted against the seven seeded
 * ones. Before the delete, a bill line ties the medicine to a saved bill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace pcmedibill.Tests
{
    public class MedicineTests : AppStart
    {
        /// <summary>The medicines screen: BtnSaveMedicine_Click to add and edit, BtnDeleteMedicine_Click.</summary>
        [Fact]
        public void AddEditDelete()
        {
            // Id 0 inserts a new row.
            DatabaseHelper.SaveMedicine(new Medicine { Id = 0, MedicineName = "Azithromycin 500mg", MRP = 140, SaleRate = 118.5 });
            var added = Assert.Single(DatabaseHelper.GetMedicines("Azithro"));
            Assert.Equal((140.0, 118.5), (added.MRP, added.SaleRate));
            Assert.Equal(8, DatabaseHelper.GetMedicines().Count);

            // A non-zero Id updates that row in place, and the Id stays the same.
            DatabaseHelper.SaveMedicine(new Medicine { Id = added.Id, MedicineName = "Azithromycin 250mg", MRP = 80, SaleRate = 70 });
            var edited = Assert.Single(DatabaseHelper.GetMedicines("Azithro"));
            Assert.Equal((added.Id, "Azithromycin 250mg", 80.0, 70.0), (edited.Id, edited.MedicineName, edited.MRP, edited.SaleRate));

            // Bills the medicine so that the delete below has a bill line pointing at it.
            var line = new BillItem { MedicineId = added.Id, Quantity = 2, Rate = 70, Total = 140 };
            int billId = DatabaseHelper.SaveBill(new Bill { BillDate = DateTime.Now, TotalAmount = 140 }, new List<BillItem> { line });

            DatabaseHelper.DeleteMedicine(added.Id);
            Assert.Empty(DatabaseHelper.GetMedicines("Azithro"));
            // The count is back to the seven seeded medicines.
            Assert.Equal(7, DatabaseHelper.GetMedicines().Count);
            // A bill keeps its line after the medicine on it is deleted.
            Assert.Equal(140, Assert.Single(DatabaseHelper.GetBillItems(billId)).Total);
        }
    }
}
