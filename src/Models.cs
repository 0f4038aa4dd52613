/*
 * Plain data models for a pharmacy billing app: medicines, bills with their line items, orders and
 * shop settings. Only BillItem has behaviour: it raises PropertyChanged notifications and
 * recomputes its Total whenever Quantity or ItemDiscount changes.
 */
using System;
using System.ComponentModel;

namespace pcmedibill
{
    public class Medicine
    {
        public int Id { get; set; }
        public string MedicineName { get; set; } = string.Empty;
        public double MRP { get; set; }
        public double SaleRate { get; set; }

        // Helper property for display
        public string DisplayName => $"{MedicineName}  (MRP: ₹{MRP:N2}  |  Rate: ₹{SaleRate:N2})";
    }

    public class Bill
    {
        public int BillId { get; set; }
        public DateTime BillDate { get; set; }
        public string CustomerName { get; set; } = "Walk-In Customer";
        public double TotalAmount { get; set; }
        public double Discount { get; set; }

        // Helper properties
        public string BillNumber => $"BILL-{BillId:D4}";
        public string DisplayDate => BillDate.ToString("yyyy-MM-dd HH:mm");
        /// <summary>
        /// Discount is an absolute amount, not a percentage, and nothing clamps it. For example,
        /// TotalAmount 500 and Discount 50 give 450, while a Discount larger than TotalAmount gives
        /// a negative result.
        /// </summary>
        public double GrandTotal => TotalAmount - Discount;
    }

    /// <summary>
    /// One line of a bill. Setting Quantity or ItemDiscount recomputes Total with the cart's rule,
    /// Quantity × Rate × (1 − ItemDiscount / 100); Total set directly keeps the given value.
    /// </summary>
    public class BillItem : INotifyPropertyChanged
    {
        private int _quantity;
        private double _itemDiscount;
        private double _total;

        public int BillItemId { get; set; }
        public int BillId { get; set; }
        public int MedicineId { get; set; }
        public string MedicineName { get; set; } = string.Empty;
        /// <summary>
        /// Rate neither notifies nor recomputes, so set it before Quantity or ItemDiscount; a later
        /// Rate change leaves Total stale.
        /// </summary>
        public double Rate { get; set; }

        public int Quantity
        {
            get => _quantity;
            // The Quantity notification fires before RecalculateTotal, so listeners see Quantity
            // change first and then Total.
            set { _quantity = value; OnPropertyChanged(nameof(Quantity)); RecalculateTotal(); }
        }

        public double ItemDiscount
        {
            get => _itemDiscount;
            // ItemDiscount is a percentage. For example, Quantity 3, Rate 20 and ItemDiscount 10
            // give 3 × 20 × 0.9 = 54.
            set { _itemDiscount = value; OnPropertyChanged(nameof(ItemDiscount)); RecalculateTotal(); }
        }

        public double Total
        {
            get => _total;
            // A value set here is overwritten by the next Quantity or ItemDiscount assignment, and
            // the event fires even when the value is unchanged.
            set { _total = value; OnPropertyChanged(nameof(Total)); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void RecalculateTotal() => Total = Quantity * Rate * (1 - ItemDiscount / 100.0);

        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class OrderItem
    {
        public int OrderId { get; set; }
        public string MedicineName { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public DateTime OrderDate { get; set; }
        public string Status { get; set; } = "Pending";
    }

    public class AppSettings
    {
        public string ShopName { get; set; } = "My Pharmacy";
        public string ShopAddress { get; set; } = "123 Main Street";
        public string ShopPhone { get; set; } = "123-456-7890";
        public string PrinterName { get; set; } = string.Empty;

        public string Theme { get; set; } = "Light";
        /// <summary>
        /// Colours are kept as hex strings and are not parsed here.
        /// </summary>
        public string CustomBgColor { get; set; } = "#FFFFFF";
        public string CustomTextColor { get; set; } = "#000000";
    }
}
