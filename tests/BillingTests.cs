/*
 * Saves a two-line cart through DatabaseHelper.SaveBill and reads it back with GetLastBill and
 * GetBillItems. It then checks the medicine search and how BillItem recomputes Total when Quantity
 * or ItemDiscount changes. Both tests rely on the seven medicines that the fresh start in AppStart
 * seeds.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xunit;

namespace pcmedibill.Tests
{
    public class BillingTests : AppStart
    {
        /// <summary>BtnSaveOnly_Click: the cart's items saved as one bill, read back as stored.</summary>
        [Fact]
        public void SaveBill_StoresCartAndItsLines()
        {
            var meds = DatabaseHelper.GetMedicines();
            var para = meds.First(m => m.MedicineName == "Paracetamol 650mg");
            var ibu = meds.First(m => m.MedicineName == "Ibuprofen 400mg");

            // Paracetamol's 2 × rate × 0.9 must come to 45, so its seeded sale rate is 25;
            // Ibuprofen's 3 × rate must come to 114, so its rate is 38.
            var cart = new ObservableCollection<BillItem>
            {
                new BillItem { MedicineId = para.Id, MedicineName = para.MedicineName, Quantity = 2, Rate = para.SaleRate, ItemDiscount = 10, Total = 2 * para.SaleRate * 0.9 },
                new BillItem { MedicineId = ibu.Id, MedicineName = ibu.MedicineName, Quantity = 1, Rate = ibu.SaleRate, ItemDiscount = 0, Total = ibu.SaleRate },
            };
            // The grid's Qty edit sets Quantity alone; the total follows it.
            cart[1].Quantity = 3;

            // TotalAmount is summed after the quantity change, so it is 45 + 114 = 159.
            var bill = new Bill
            {
                BillDate = DateTime.Today.AddHours(10),
                TotalAmount = cart.Sum(i => i.Total),
                Discount = 4,
                CustomerName = "Ravi | Mob: 98450 | Dr: Rao"
            };
            int id = DatabaseHelper.SaveBill(bill, cart.ToList());

            var last = DatabaseHelper.GetLastBill();
            Assert.Equal(id, last.BillId);
            Assert.Equal($"BILL-{id:D4}", last.BillNumber);
            Assert.Equal(45 + 114, last.TotalAmount, 6);
            Assert.Equal(4, last.Discount, 6);
            // GrandTotal is the subtotal less the bill discount: 159 − 4 = 155.
            Assert.Equal(155, last.GrandTotal, 6);
            Assert.Equal("Ravi | Mob: 98450 | Dr: Rao", last.CustomerName);
            Assert.Equal(bill.BillDate, last.BillDate);

            // Sorted by name so Ibuprofen is at index 0, whatever order GetBillItems returns.
            var lines = DatabaseHelper.GetBillItems(id).OrderBy(i => i.MedicineName).ToList();
            Assert.Equal(new[] { "Ibuprofen 400mg", "Paracetamol 650mg" }, lines.Select(i => i.MedicineName));
            Assert.Equal(3, lines[0].Quantity);
            Assert.Equal(114, lines[0].Total, 6);
            Assert.Equal(10, lines[1].ItemDiscount, 6);
            Assert.Equal(45, lines[1].Total, 6);
        }

        /// <summary>The billing search box and the cart row's total as the grid edits it.</summary>
        [Fact]
        public void Search_AndItemTotalRule()
        {
            // The search ignores case and matches text inside the name.
            Assert.Equal(new[] { "Paracetamol 650mg" }, DatabaseHelper.GetMedicines("cETAMol").Select(m => m.MedicineName));
            // A blank query returns the whole seeded catalogue.
            Assert.Equal(7, DatabaseHelper.GetMedicines("  ").Count);
            Assert.Empty(DatabaseHelper.GetMedicines("Aspirin"));

            var item = new BillItem { Quantity = 2, Rate = 38, ItemDiscount = 0, Total = 76 };
            item.Quantity = 5;
            // After both setters, Total is 5 × 38 × 0.875 = 166.25, and the starting 76 is
            // replaced.
            item.ItemDiscount = 12.5;
            // BtnAddToCart_Click: qty × rate × (1 − disc / 100).
            Assert.Equal(5 * 38 * (1 - 12.5 / 100.0), item.Total, 9);
        }
    }
}
