/*
 * Runs a pharmacy billing window with five panels: billing, medicine list, sales reports, an order
 * list and settings. On the billing panel, typing in the search box fills a popup from
 * DatabaseHelper.GetMedicines; a pick sets _selectedMedicine, and adding it puts a BillItem into
 * Cart. Cart changes flow through Cart_CollectionChanged and BillItem_PropertyChanged into
 * UpdateCartSummary and RecalculateDiscount, which redraw the totals. Saving turns the cart into a
 * Bill with BuildBillFromCart, stores it through DatabaseHelper.SaveBill, and can print it or
 * write it to PDF through PrintingHelper before ClearBill resets the form. The other panels load
 * their rows from DatabaseHelper each time they are shown, and the shop settings loaded at start
 * are passed to every print and PDF call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;

namespace pcmedibill
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Lines of the bill being built; the billing grid binds to this collection, so adding,
        /// removing or replacing entries redraws the grid and, through CollectionChanged, the
        /// totals.
        /// </summary>
        private ObservableCollection<BillItem> Cart = new ObservableCollection<BillItem>();
        /// <summary>
        /// Shop details, printer and theme, read from the database by LoadSettings and handed to
        /// every receipt, PDF and order-sheet call.
        /// </summary>
        private AppSettings _settings = new AppSettings();
        /// <summary>
        /// Every bill in the last loaded date range, before any text filter, so the invoice search
        /// box can filter in memory without going back to the database.
        /// </summary>
        private List<Bill> _allReportBills = new List<Bill>();
        /// <summary>
        /// Medicine picked from the search popup and waiting for a quantity; null means nothing is
        /// picked, and Add to Cart refuses to run.
        /// </summary>
        private Medicine? _selectedMedicine = null;
        /// <summary>
        /// Id of the medicine loaded into the form by Edit; null means the form adds a new
        /// medicine.
        /// </summary>
        private int? _editingMedicineId = null;
        /// <summary>
        /// Set while ClearBill writes "0" into the discount box, so that write does not start its
        /// own recalculation.
        /// </summary>
        private bool _suppressDiscountRecalc = false;
        /// <summary>
        /// The timer that hides the current toast; it is kept so a newer toast can stop it before
        /// it hides the new message early.
        /// </summary>
        private DispatcherTimer? _toastTimer;

        public MainWindow()
        {
            // The date pickers are set before anything loads, since LoadReportForToday reads no
            // picker but the report filters and the bill date do.
            InitializeComponent();
            dpReportStart.SelectedDate = DateTime.Today;
            dpReportEnd.SelectedDate = DateTime.Today;
            dpInvoiceDate.SelectedDate = DateTime.Today;

            // Settings load first so the printer list, theme and shop details are in place before
            // any bill can be printed.
            LoadSettings();
            UpdateBillingDateTime();

            // The grid is bound and the change handler attached before any item is added, so every
            // item that enters the cart gets its property handler.
            dgBillingCart.ItemsSource = Cart;
            Cart.CollectionChanged += Cart_CollectionChanged;

            LoadMedicines();
            LoadReportForToday();
        }

        // ──────────────────────────────────────────────
        // KEYBOARD FUNCTION KEYS, CLICK-AWAY AND HELPERS
        // ──────────────────────────────────────────────
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Function keys work from anywhere in the window, since this is a preview (tunnelling)
            // handler: F2 starts a new bill, F8 saves, F9 saves and prints.
            switch (e.Key)
            {
                case Key.F2:
                    // Marking the key handled keeps the focused control from also acting on it.
                    e.Handled = true;
                    BtnNewBill_Click(sender, e);
                    break;
                case Key.F8:
                    e.Handled = true;
                    BtnSaveOnly_Click(sender, e);
                    break;
                case Key.F9:
                    e.Handled = true;
                    BtnBillingSavePrint_Click(sender, e);
                    break;
                // Escape is not marked handled, so after the popup closes the focused control
                // still gets the key.
                case Key.Escape:
                    CloseSearchPopup();
                    break;
            }
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press anywhere outside both the popup and the search box closes the popup; presses
            // inside either leave it open so the user can click an entry or keep typing.
            if (medicinePopup.IsOpen)
            {
                var dep = e.OriginalSource as DependencyObject;
                // The popup's content is a visual tree of its own, under its child, not the popup.
                bool insidePopup = IsDescendant(medicinePopup.Child, dep);
                bool insideSearch = IsDescendant(txtMedicineSearch, dep);

                if (!insidePopup && !insideSearch)
                {
                    CloseSearchPopup();
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree from child, one parent at a time, and returns true on reaching
        /// parent; a node counts as its own descendant, and a null child or reaching the root gives
        /// false.
        /// </summary>
        private static bool IsDescendant(DependencyObject? parent, DependencyObject? child)
        {
            if (child == null) return false;
            var node = child;
            while (node != null)
            {
                if (node == parent) return true;
                node = VisualTreeHelper.GetParent(node);
            }
            return false;
        }

        /// <summary>
        /// Clearing ItemsSource drops the old match list as well as hiding it, so a popup opened
        /// later never shows stale rows.
        /// </summary>
        private void CloseSearchPopup()
        {
            medicinePopup.IsOpen = false;
            lstMedicinePopup.ItemsSource = null;
        }

        // ──────────────────────────────────────────────
        // NAV BUTTON HANDLERS
        // ──────────────────────────────────────────────
        private void NavButton_Click(object sender, RoutedEventArgs e)
        {
            // Only one nav button stays checked and only one panel stays visible: everything is
            // reset first, then the clicked button and the panel named by its Tag are turned on.
            if (sender is ToggleButton btn)
            {
                btnNavBilling.IsChecked = false;
                btnNavMedicines.IsChecked = false;
                btnNavReports.IsChecked = false;
                btnNavOrders.IsChecked = false;
                btnNavSettings.IsChecked = false;

                panelBilling.Visibility = Visibility.Collapsed;
                panelMedicines.Visibility = Visibility.Collapsed;
                panelReports.Visibility = Visibility.Collapsed;
                panelOrders.Visibility = Visibility.Collapsed;
                panelSettings.Visibility = Visibility.Collapsed;

                btn.IsChecked = true;
                string tag = btn.Tag?.ToString() ?? "";

                // The Tag text must match one of these cases exactly; an unknown Tag leaves every
                // panel collapsed.
                switch (tag)
                {
                    case "Billing":
                        panelBilling.Visibility = Visibility.Visible;
                        // Focus is queued on the dispatcher rather than set now, so it runs after
                        // the billing panel has become visible.
                        Dispatcher.BeginInvoke(new Func<bool>(() => txtMedicineSearch.Focus()));
                        break;
                    case "Medicines":
                        panelMedicines.Visibility = Visibility.Visible;
                        // Medicines, reports and orders are reloaded from the database on each
                        // visit, so changes made elsewhere in the window show up.
                        LoadMedicines();
                        break;
                    case "Reports":
                        panelReports.Visibility = Visibility.Visible;
                        LoadReportForToday();
                        break;
                    case "Orders":
                        panelOrders.Visibility = Visibility.Visible;
                        LoadOrders();
                        break;
                    case "Settings":
                        panelSettings.Visibility = Visibility.Visible;
                        break;
                }
            }
        }

        // ──────────────────────────────────────────────
        // BILLING TAB — MEDICINE SEARCH & CART
        // ──────────────────────────────────────────────
        private void TxtMedicineSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every change to the search text runs a database search; an empty box clears the
            // pick, and an empty result closes the popup instead of showing an empty list.
            string search = txtMedicineSearch.Text.Trim();
            if (string.IsNullOrEmpty(search))
            {
                CloseSearchPopup();
                _selectedMedicine = null;
                txtSelectedMed.Text = "Selected: ";
                return;
            }

            var matches = DatabaseHelper.GetMedicines(search);
            if (matches.Count == 0)
            {
                CloseSearchPopup();
                return;
            }

            lstMedicinePopup.ItemsSource = matches;
            // The popup is sized to the search box so the list sits flush under it.
            medicinePopup.Width = txtMedicineSearch.ActualWidth;
            medicinePopup.IsOpen = true;
        }

        private void TxtMedicineSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // These keys only act while the popup is open; otherwise the search box handles them
            // as usual.
            if (!medicinePopup.IsOpen) return;

            if (e.Key == Key.Down)
            {
                e.Handled = true;
                // Down moves focus into the list and selects its first row, so Enter there picks
                // it.
                lstMedicinePopup.Focus();
                if (lstMedicinePopup.Items.Count > 0)
                    lstMedicinePopup.SelectedIndex = 0;
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                CloseSearchPopup();
            }
            else if (e.Key == Key.Enter)
            {
                e.Handled = true;
                // Enter in the search box picks directly only when there is exactly one match;
                // with several, the user must choose one in the list.
                if (lstMedicinePopup.Items.Count == 1)
                {
                    SelectMedicineFromPopup(lstMedicinePopup.Items[0] as Medicine);
                }
            }
        }

        private void LstMedicinePopup_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter picks the highlighted row; with no row selected, SelectedItem is null and
            // SelectMedicineFromPopup does nothing.
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                SelectMedicineFromPopup(lstMedicinePopup.SelectedItem as Medicine);
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                CloseSearchPopup();
                txtMedicineSearch.Focus();
            }
        }

        /// <summary>
        /// Picks the medicine under the pointer, on a press that follows a selection; the first
        /// press only selects.
        /// </summary>
        private void LstMedicinePopup_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked element's DataContext is the Medicine of the row under the pointer;
            // elements without one, such as the scrollbar, fall through to the list.
            if (lstMedicinePopup.SelectedItem != null && (e.OriginalSource as FrameworkElement)?.DataContext is Medicine med)
            {
                e.Handled = true;
                SelectMedicineFromPopup(med);
            }
        }

        private void SelectMedicineFromPopup(Medicine? med)
        {
            // A null pick, such as Enter with no row selected, is ignored so the current pick
            // stays.
            if (med == null) return;
            _selectedMedicine = med;

            // The handler is detached while the name is written in, otherwise the write would run
            // a new search and reopen the popup.
            txtMedicineSearch.TextChanged -= TxtMedicineSearch_TextChanged;
            txtMedicineSearch.Text = med.MedicineName;
            txtMedicineSearch.TextChanged += TxtMedicineSearch_TextChanged;
            // Caret goes to the end of the name so further typing appends to it.
            txtMedicineSearch.CaretIndex = txtMedicineSearch.Text.Length;

            CloseSearchPopup();

            txtSelectedMed.Text = $"Selected: {med.MedicineName}  (₹{med.SaleRate:N2})";
            // Focus moves to the quantity box with its text selected, so typing a number replaces
            // the default.
            txtQty.Focus();
            txtQty.SelectAll();
        }

        private void BtnQtyMinus_Click(object sender, RoutedEventArgs e)
        {
            // Quantity never goes below 1 through this button; text that is not a whole number is
            // left alone.
            if (int.TryParse(txtQty.Text, out int q) && q > 1)
                txtQty.Text = (q - 1).ToString();
        }

        private void BtnQtyPlus_Click(object sender, RoutedEventArgs e)
        {
            // No upper limit is applied here; text that is not a whole number is left alone.
            if (int.TryParse(txtQty.Text, out int q))
                txtQty.Text = (q + 1).ToString();
        }

        private void TxtQty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digit characters are accepted as typed input, so signs and decimal points
            // cannot be typed.
            e.Handled = !e.Text.All(char.IsDigit);
        }

        private void TxtQty_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                // Enter in the quantity box adds the item, so a sale can be entered from the
                // keyboard alone.
                BtnAddToCart_Click(sender, e);
            }
        }

        private void BtnAddToCart_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedMedicine == null)
            {
                ShowToast("⚠ Please select a medicine from the search list first.");
                txtMedicineSearch.Focus();
                return;
            }

            // Quantity must parse as an int and be at least 1; for example "0" or "abc" shows a
            // warning and leaves the form as it is.
            if (!int.TryParse(txtQty.Text, out int qty) || qty < 1)
            {
                ShowToast("⚠ Please enter a valid quantity (minimum 1).");
                return;
            }

            double itemDisc = 0;
            // Empty or blank discount text means no discount. The number style allows only a
            // decimal point, so "-5" does not parse and becomes 0.
            if (!string.IsNullOrWhiteSpace(txtItemDiscount.Text))
            {
                // An unparsable discount leaves itemDisc at 0. A value over 100 is refused below,
                // as the grid's Disc % edit refuses it.
                double.TryParse(txtItemDiscount.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out itemDisc);
            }
            if (itemDisc > 100)
            {
                ShowToast("⚠ Please enter a discount between 0 and 100.");
                return;
            }

            // Line total is quantity times sale rate less the percentage; for example 2 × 45.50 at
            // 10% gives 91.00 × 0.9 = 81.90.
            double itemTotal = qty * _selectedMedicine.SaleRate * (1 - itemDisc / 100.0);

            // A medicine already in the cart is merged into its existing line rather than added as
            // a second line.
            var existing = Cart.FirstOrDefault(c => c.MedicineId == _selectedMedicine.Id);
            if (existing != null)
            {
                // The new quantity is added to the old one but the new discount replaces the old;
                // for example 2 at rate 50 with 10%, plus 3 at 0%, becomes 5 at 0% with total 250.
                existing.Quantity += qty;
                existing.ItemDiscount = itemDisc;
                existing.Total = existing.Quantity * existing.Rate * (1 - (existing.ItemDiscount / 100.0));
                int idx = Cart.IndexOf(existing);
                Cart[idx] = existing; // Force refresh
                ShowToast($"✓ {existing.MedicineName} quantity updated to {existing.Quantity}");
            }
            else
            {
                // Name and sale rate are copied into the line, so later edits to the medicine do
                // not change an item already in the cart.
                Cart.Add(new BillItem
                {
                    MedicineId = _selectedMedicine.Id,
                    MedicineName = _selectedMedicine.MedicineName,
                    Quantity = qty,
                    Rate = _selectedMedicine.SaleRate,
                    ItemDiscount = itemDisc,
                    Total = itemTotal
                });
                
                ShowToast($"✓ Added {qty} x {_selectedMedicine.MedicineName} to cart.");
            }

            // Reset for the next sale
            _selectedMedicine = null;

            // Clear the search box and reset focus instantly
            txtMedicineSearch.TextChanged -= TxtMedicineSearch_TextChanged;
            // The handler is detached while the box is cleared, so clearing does not run an empty
            // search.
            txtMedicineSearch.Text = string.Empty;
            txtMedicineSearch.TextChanged += TxtMedicineSearch_TextChanged;

            txtSelectedMed.Text = "Selected: ";
            txtQty.Text = "1";
            txtItemDiscount.Text = "0";
            CloseSearchPopup();
            // Focus returns to search, ready for the next item.
            txtMedicineSearch.Focus();
        }

        private void BtnRemoveCartItem_Click(object sender, RoutedEventArgs e)
        {
            // The remove button sits inside a grid row, so its DataContext is that row's BillItem.
            if ((sender as Button)?.DataContext is BillItem item)
            {
                Cart.Remove(item);
                ShowToast($"✕ {item.MedicineName} removed from cart.");
            }
        }

        private void DgCart_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes the selected row; with no row selected, the key is left for the grid.
            if (e.Key == Key.Delete)
            {
                if (dgBillingCart.SelectedItem is BillItem item)
                {
                    e.Handled = true;
                    Cart.Remove(item);
                    ShowToast($"✕ {item.MedicineName} removed.");
                }
            }
        }

        /// <summary>
        /// Keeps exactly one property handler on each item in the cart: added items are subscribed,
        /// removed items are unsubscribed. A replacement, as in Add to Cart, lists the item in
        /// both, so the pair leaves one subscription.
        /// </summary>
        private void Cart_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (BillItem item in e.NewItems)
                {
                    item.PropertyChanged += BillItem_PropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (BillItem item in e.OldItems)
                {
                    item.PropertyChanged -= BillItem_PropertyChanged;
                }
            }
            // Totals are redrawn on any change, including removals and clears.
            UpdateCartSummary();
        }

        private void BillItem_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes that can move the totals redraw the summary; other property changes are
            // ignored.
            if (e.PropertyName == nameof(BillItem.Quantity) || e.PropertyName == nameof(BillItem.ItemDiscount) || e.PropertyName == nameof(BillItem.Total))
            {
                UpdateCartSummary();
            }
        }

        private void DgCart_CellEditEnding(object? sender, DataGridCellEditEndingEventArgs e)
        {
            // Edits are checked only on commit; a cancelled edit leaves the item untouched.
            if (e.EditAction == DataGridEditAction.Commit)
            {
                if (e.Row.Item is BillItem item && e.EditingElement is TextBox tb)
                {
                    // Columns are told apart by their header text, so the headers must read
                    // exactly "Qty" and "Disc %".
                    string header = e.Column.Header?.ToString() ?? "";
                    if (header == "Qty")
                    {
                        if (int.TryParse(tb.Text, out int newQty) && newQty > 0)
                        {
                            // The new value is applied later, at Background priority, so it runs
                            // after the grid has finished the commit it is in the middle of.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                item.Quantity = newQty;
                                UpdateCartSummary();
                            }), System.Windows.Threading.DispatcherPriority.Background);
                        }
                        else
                        {
                            MessageBox.Show("Please enter a valid quantity greater than 0.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                            // Cancelling keeps the cell in edit mode with the bad text, so the
                            // user can correct it.
                            e.Cancel = true;
                        }
                    }
                    else if (header == "Disc %")
                    {
                        // A trailing "%" is stripped before parsing, so "15%" and "15" both give
                        // 15; values outside 0 to 100 are refused.
                        if (double.TryParse(tb.Text.Replace("%", "").Trim(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double newDisc) && newDisc >= 0 && newDisc <= 100)
                        {
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                item.ItemDiscount = newDisc;
                                UpdateCartSummary();
                            }), System.Windows.Threading.DispatcherPriority.Background);
                        }
                        else
                        {
                            MessageBox.Show("Please enter a valid discount percentage between 0 and 100.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                            e.Cancel = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes every figure from the whole cart each time, rather than adjusting a running
        /// total.
        /// </summary>
        private void UpdateCartSummary()
        {
            double subtotal = Cart.Sum(i => i.Total);
            int totalQty = Cart.Sum(i => i.Quantity);
            int count = Cart.Count;

            // Count is lines and Qty is units; for example two lines of 3 and 2 read "2 Items (5
            // Qty)".
            txtBillingTotalItems.Text = $"{count} Items ({totalQty} Qty)";
            txtSubtotal.Text = "₹" + subtotal.ToString("N2");

            if (count > 0)
            {
                cartBadge.Visibility = Visibility.Visible;
                cartBadgeText.Text = count.ToString();
            }
            else
            {
                cartBadge.Visibility = Visibility.Collapsed;
            }

            // The bill discount depends on the subtotal, so it is recomputed whenever the cart
            // changes.
            RecalculateDiscount(subtotal);
            UpdateWindowTitle();
        }

        private void DiscountType_Changed(object sender, RoutedEventArgs e)
        {
            // This can fire while the window is still being built, before the discount box exists,
            // so it returns until then.
            if (txtDiscount == null) return;
            double subtotal = Cart?.Sum(i => i.Total) ?? 0.0;
            RecalculateDiscount(subtotal);
        }

        private void TxtDiscount_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Checks the text as it would be with the typed characters appended, so "12" plus "."
            // passes and "12" plus "a" is refused; minus signs are refused because the style
            // allows no sign.
            string nextText = ((TextBox)sender).Text + e.Text;
            e.Handled = !double.TryParse(nextText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _);
        }

        private void TxtDiscount_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skips recalculation while ClearBill resets the box; the null check covers events
            // raised during window construction.
            if (_suppressDiscountRecalc) return;
            if (txtDiscount == null) return;
            double subtotal = Cart?.Sum(i => i.Total) ?? 0.0;
            RecalculateDiscount(subtotal);
        }

        /// <summary>
        /// Turns the discount box into an amount and shows the net total. In percent mode the rate
        /// is capped at 100, so subtotal 250 at 10 gives 25 off and 225 net. In rupee mode the
        /// amount is capped at the subtotal, so 300 off 250 gives 250 off and 0 net.
        /// </summary>
        private void RecalculateDiscount(double subtotal)
        {
            if (txtDiscount == null || txtDiscountAmount == null || txtBillingGrandTotal == null) return;

            // Text that does not parse, including an empty box, counts as no discount.
            if (!double.TryParse(txtDiscount.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double discountValue))
            {
                discountValue = 0;
            }

            double discountAmount = 0;
            if (rbDiscountPct?.IsChecked == true)
            {
                if (discountValue > 100) discountValue = 100;
                discountAmount = subtotal * discountValue / 100.0;
            }
            else
            {
                discountAmount = Math.Min(discountValue, subtotal);
            }

            double grandTotal = subtotal - discountAmount;
            txtDiscountAmount.Text = "- ₹" + discountAmount.ToString("N2");
            txtBillingGrandTotal.Text = "₹" + grandTotal.ToString("N2");
        }

        /// <summary>
        /// Repeats the rules of RecalculateDiscount so the discount stored with a bill matches the
        /// one on screen; both must be changed together.
        /// </summary>
        private double GetCurrentDiscountAmount()
        {
            double subtotal = Cart.Sum(i => i.Total);
            if (!double.TryParse(txtDiscount.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double discVal))
                return 0;
            if (rbDiscountPct?.IsChecked == true)
            {
                if (discVal > 100) discVal = 100;
                return subtotal * discVal / 100.0;
            }
            return Math.Min(discVal, subtotal);
        }

        /// <summary>
        /// Builds an unsaved Bill from the cart and the customer fields; returns null after warning
        /// when the cart is empty, and every save path stops on that null.
        /// </summary>
        private Bill? BuildBillFromCart()
        {
            if (!Cart.Any())
            {
                MessageBox.Show("Cart is empty. Add items before saving.", "Empty Cart",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }

            // The stored total is the sum of line totals, already net of item discounts, with the
            // bill discount kept apart.
            double total = Cart.Sum(i => i.Total);
            double discount = GetCurrentDiscountAmount();

            string name = string.IsNullOrWhiteSpace(txtCustomerName.Text) ? "Walk-In Customer" : txtCustomerName.Text.Trim();
            string mob = txtCustomerMobile.Text.Trim();
            string doc = string.IsNullOrWhiteSpace(txtDoctorName.Text) ? "Self" : txtDoctorName.Text.Trim();

            // Customer name, mobile and doctor are packed into one text field, such as "Walk-In
            // Customer | Mob: <mobile>"; the doctor part is left out when it is "Self" or blank.
            string combinedName = name;
            if (!string.IsNullOrEmpty(mob)) combinedName += " | Mob: " + mob;
            if (!string.IsNullOrEmpty(doc) && doc != "Self") combinedName += " | Dr: " + doc;

            DateTime invDate = dpInvoiceDate.SelectedDate ?? DateTime.Today;
            // The bill keeps the chosen invoice day but takes the current time of day, so a
            // backdated bill still carries a clock time.
            DateTime actualBillDate = invDate.Date.Add(DateTime.Now.TimeOfDay);

            return new Bill
            {
                BillDate = actualBillDate,
                TotalAmount = total,
                Discount = discount,
                CustomerName = combinedName
            };
        }

        private void BtnNewBill_Click(object sender, RoutedEventArgs e)
        {
            // Asks before throwing away a non-empty cart; an empty cart is cleared without asking.
            if (Cart.Count > 0)
            {
                var r = MessageBox.Show("Current cart has items. Start a new bill?",
                    "New Bill", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (r != MessageBoxResult.Yes) return;
            }
            ClearBill();
        }

        private void ClearBill()
        {
            // Clearing the cart raises CollectionChanged, which redraws the summary at a subtotal
            // of 0.
            Cart.Clear();
            _selectedMedicine = null;

            txtMedicineSearch.TextChanged -= TxtMedicineSearch_TextChanged;
            txtMedicineSearch.Text = string.Empty;
            txtMedicineSearch.TextChanged += TxtMedicineSearch_TextChanged;

            CloseSearchPopup();
            txtSelectedMed.Text = "Selected: ";
            txtQty.Text = "1";
            txtItemDiscount.Text = "0";

            // The customer fields go back to the same defaults BuildBillFromCart uses for blank
            // input.
            txtCustomerName.Text = "Walk-In Customer";
            txtCustomerMobile.Text = string.Empty;
            txtDoctorName.Text = "Self";
            dpInvoiceDate.SelectedDate = DateTime.Today;
            cmbPaymentMode.SelectedIndex = 0;

            // The box is set while recalculation is suppressed; with the cart already empty, any
            // discount works out to 0 anyway.
            _suppressDiscountRecalc = true;
            txtDiscount.Text = "0";
            _suppressDiscountRecalc = false;
            rbDiscountRs.IsChecked = true;

            txtBillNumber.Text = "NEW BILL";
            UpdateBillingDateTime();
            txtMedicineSearch.Focus();
            UpdateWindowTitle();
        }

        private void BtnSaveOnly_Click(object sender, RoutedEventArgs e)
        {
            var bill = BuildBillFromCart();
            if (bill == null) return;

            // A copy of the cart is saved, since ClearBill empties Cart afterwards.
            var items = Cart.ToList();
            int newId = DatabaseHelper.SaveBill(bill, items);
            // The id returned by SaveBill is shown padded to four digits, so id 7 reads
            // "BILL-0007".
            ShowToast($"✓ Saved as BILL-{newId:D4} | Net: ₹{bill.GrandTotal:N2}");
            ClearBill();
        }

        private void BtnBillingSavePrint_Click(object sender, RoutedEventArgs e)
        {
            var bill = BuildBillFromCart();
            if (bill == null) return;

            var items = Cart.ToList();
            int newId = DatabaseHelper.SaveBill(bill, items);
            // The receipt prints the id and items as stored, reading the items back from the
            // database rather than from the cart.
            bill.BillId = newId;
            var savedItems = DatabaseHelper.GetBillItems(newId);

            PrintingHelper.PrintReceipt(bill, savedItems, _settings);
            ShowToast($"✓ Saved & Printed BILL-{newId:D4}");
            ClearBill();
        }

        private void BtnSavePdf_Click(object sender, RoutedEventArgs e)
        {
            var bill = BuildBillFromCart();
            if (bill == null) return;

            // The bill is built before the dialog, but nothing is saved unless the user confirms a
            // file; cancelling leaves the cart as it is.
            var dlg = new SaveFileDialog
            {
                Title = "Save Bill as PDF",
                Filter = "PDF Files (*.pdf)|*.pdf",
                FileName = $"MediBill_{DateTime.Now:yyyyMMdd_HHmmss}.pdf",
                DefaultExt = ".pdf"
            };

            if (dlg.ShowDialog() == true)
            {
                var items = Cart.ToList();
                // The bill is saved to the database first, then written as PDF from the stored
                // items.
                int newId = DatabaseHelper.SaveBill(bill, items);
                bill.BillId = newId;
                var savedItems = DatabaseHelper.GetBillItems(newId);

                PrintingHelper.SaveAsPdf(bill, savedItems, _settings, dlg.FileName);
                ShowToast("✓ PDF saved: " + Path.GetFileName(dlg.FileName));
                ClearBill();
            }
        }

        private void BtnReprintLast_Click(object sender, RoutedEventArgs e)
        {
            // Reprints the most recently saved bill, whatever bill is on screen.
            var bill = DatabaseHelper.GetLastBill();
            if (bill == null)
            {
                MessageBox.Show("No saved bills found.", "Reprint", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var items = DatabaseHelper.GetBillItems(bill.BillId);
            PrintingHelper.PrintReceipt(bill, items, _settings);
        }

        private void ShowToast(string message)
        {
            toastText.Text = message;
            toastBorder.Visibility = Visibility.Visible;
            // The previous timer is stopped before a new one starts, so an older toast's timer
            // cannot hide this message before its own three seconds are up.
            _toastTimer?.Stop();
            _toastTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            // The tick stops the timer, so each toast hides once rather than every three seconds.
            _toastTimer.Tick += (_, _) =>
            {
                toastBorder.Visibility = Visibility.Collapsed;
                _toastTimer.Stop();
            };
            _toastTimer.Start();
        }

        private void UpdateBillingDateTime()
        {
            // The null check lets this run before the text block exists.
            if (txtBillingDateTime != null)
            {
                txtBillingDateTime.Text = DateTime.Now.ToString("dd-MMM-yy hh:mm tt");
            }
        }

        private void UpdateWindowTitle(string? status = null)
        {
            int count = Cart.Count;
            if (status != null)
            {
                this.Title = "MediBill Free — " + status;
            }
            else
            {
                // Shows the item count with a plural only when needed, for example "1 item" and "3
                // items".
                this.Title = count > 0
                    ? $"MediBill Free — New Bill | {count} item{(count == 1 ? "" : "s")} in cart"
                    : "MediBill Free — New Bill";
            }
        }

        // ──────────────────────────────────────────────
        // MEDICINES TAB HANDLERS
        // ──────────────────────────────────────────────
        private void LoadMedicines(string search = "")
        {
            // Every call queries the database again and replaces the grid's rows.
            dgMedicines.ItemsSource = DatabaseHelper.GetMedicines(search);
        }

        private void TxtMedSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Filters the medicine grid on each keystroke through a fresh database query.
            LoadMedicines(txtMedSearch.Text.Trim());
        }

        private void BtnSaveMedicine_Click(object sender, RoutedEventArgs e)
        {
            string name = txtMedName.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                ShowToast("⚠ Medicine name is required.");
                return;
            }

            // Prices parse with the invariant culture and allow only a decimal point, so "12.50"
            // is accepted and "12,50" or a negative value is refused.
            if (!double.TryParse(txtMedMRP.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double mrp))
            {
                ShowToast("⚠ Enter a valid MRP.");
                return;
            }

            if (!double.TryParse(txtMedSaleRate.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double saleRate))
            {
                ShowToast("⚠ Enter a valid Sale Rate.");
                return;
            }

            // Id is 0 when no edit is in progress and the edited medicine's id otherwise;
            // DatabaseHelper.SaveMedicine receives either.
            DatabaseHelper.SaveMedicine(new Medicine
            {
                Id = _editingMedicineId ?? 0,
                MedicineName = name,
                MRP = mrp,
                SaleRate = saleRate
            });

            // After saving, the form goes back to add mode and the grid reloads.
            _editingMedicineId = null;
            txtMedFormTitle.Text = "Add New Medicine";
            txtMedName.Text = string.Empty;
            txtMedMRP.Text = string.Empty;
            txtMedSaleRate.Text = string.Empty;
            btnCancelEdit.Visibility = Visibility.Collapsed;
            LoadMedicines();
        }

        private void BtnCancelMedEdit_Click(object sender, RoutedEventArgs e)
        {
            // Drops the edit without saving and returns the form to add mode.
            _editingMedicineId = null;
            txtMedFormTitle.Text = "Add New Medicine";
            txtMedName.Text = string.Empty;
            txtMedMRP.Text = string.Empty;
            txtMedSaleRate.Text = string.Empty;
            btnCancelEdit.Visibility = Visibility.Collapsed;
        }

        private void BtnEditMedicine_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as Button)?.DataContext is Medicine med)
            {
                _editingMedicineId = med.Id;
                txtMedFormTitle.Text = "Edit Medicine";
                txtMedName.Text = med.MedicineName;
                // Prices are written with "F2" in the invariant culture so they parse back
                // unchanged when the form is saved.
                txtMedMRP.Text = med.MRP.ToString("F2", CultureInfo.InvariantCulture);
                txtMedSaleRate.Text = med.SaleRate.ToString("F2", CultureInfo.InvariantCulture);
                btnCancelEdit.Visibility = Visibility.Visible;
            }
        }

        private void BtnDeleteMedicine_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as Button)?.DataContext is Medicine med)
            {
                var r = MessageBox.Show($"Delete '{med.MedicineName}'?", "Confirm Delete",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning);
                // The medicine is deleted only after a Yes; the grid reloads to drop the row.
                if (r == MessageBoxResult.Yes)
                {
                    DatabaseHelper.DeleteMedicine(med.Id);
                    LoadMedicines();
                }
            }
        }

        /// <summary>
        /// Same rule as the discount box: the text with the typed characters appended must parse as
        /// a decimal without a sign.
        /// </summary>
        private void DecimalOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox tb)
            {
                string nextText = tb.Text + e.Text;
                e.Handled = !double.TryParse(nextText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _);
            }
        }

        // ──────────────────────────────────────────────
        // REPORTS TAB HANDLERS
        // ──────────────────────────────────────────────
        private void LoadReportForToday()
        {
            var start = DateTime.Today;
            // A day runs from midnight to one second before the next midnight, for example
            // 00:00:00 to 23:59:59 of today.
            var end = DateTime.Today.AddDays(1).AddSeconds(-1);
            LoadReport(start, end);
        }

        private void LoadReport(DateTime start, DateTime end)
        {
            // Returns when called before the report controls exist.
            if (dpReportStart == null) return;
            _allReportBills = DatabaseHelper.GetBills(start, end);
            ApplyReportFilterText();
        }

        private void ApplyReportFilterText()
        {
            // Matching is case-insensitive on bill number or customer name, which also holds the
            // packed mobile and doctor, so a mobile number finds its bills.
            string filterText = txtReportInvoiceSearch?.Text?.Trim()?.ToLower() ?? "";
            List<Bill> filteredBills;

            if (string.IsNullOrEmpty(filterText))
            {
                filteredBills = _allReportBills;
            }
            else
            {
                filteredBills = _allReportBills.Where(b =>
                    b.BillNumber.ToLower().Contains(filterText) ||
                    b.CustomerName.ToLower().Contains(filterText)
                ).ToList();
            }

            dgReportBills.ItemsSource = filteredBills;
            // Item rows are cleared because the selected bill may no longer be in the filtered
            // list.
            dgReportBillItems.ItemsSource = null;

            double totRev = filteredBills.Sum(b => b.GrandTotal);
            int count = filteredBills.Count;
            // The average is 0 with no bills rather than a division by zero; for example three
            // bills totalling 600 give 200.
            double avg = count > 0 ? totRev / count : 0;

            // These null checks let the filter run before the summary blocks exist.
            if (txtReportRevenue != null) txtReportRevenue.Text = "₹" + totRev.ToString("N2");
            if (txtReportBillsCount != null) txtReportBillsCount.Text = count.ToString();
            if (txtReportAvgBill != null) txtReportAvgBill.Text = "₹" + avg.ToString("N2");
        }

        private void TxtReportInvoiceSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            ApplyReportFilterText();
        }

        private void BtnReportFilter_Click(object sender, RoutedEventArgs e)
        {
            // Filters only when both dates are picked; the end date is stretched to its last
            // second so that day is included.
            if (dpReportStart.SelectedDate != null && dpReportEnd.SelectedDate != null)
            {
                var start = dpReportStart.SelectedDate.Value;
                var end = dpReportEnd.SelectedDate.Value.AddDays(1).AddSeconds(-1);
                LoadReport(start, end);
            }
        }

        private void BtnReportToday_Click(object sender, RoutedEventArgs e)
        {
            dpReportStart.SelectedDate = DateTime.Today;
            dpReportEnd.SelectedDate = DateTime.Today;
            LoadReportForToday();
        }

        private void BtnReportYesterday_Click(object sender, RoutedEventArgs e)
        {
            var yest = DateTime.Today.AddDays(-1);
            dpReportStart.SelectedDate = yest;
            dpReportEnd.SelectedDate = yest;
            // Yesterday's range ends at 23:59:59 of yesterday, one second before today starts.
            var end = yest.AddDays(1).AddSeconds(-1);
            LoadReport(yest, end);
        }

        private void BtnReportLast7_Click(object sender, RoutedEventArgs e)
        {
            // Six days back plus today makes seven days in all.
            var start = DateTime.Today.AddDays(-6);
            dpReportStart.SelectedDate = start;
            dpReportEnd.SelectedDate = DateTime.Today;
            LoadReport(start, DateTime.Today.AddDays(1).AddSeconds(-1));
        }

        private void DgReportBills_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Item rows are read from the database for the selected bill each time the selection
            // changes.
            if (dgReportBills.SelectedItem is Bill b)
            {
                dgReportBillItems.ItemsSource = DatabaseHelper.GetBillItems(b.BillId);
            }
        }

        private void BtnReportReprint_Click(object sender, RoutedEventArgs e)
        {
            // Reprints from the stored bill and items, not from the billing cart.
            if (dgReportBills.SelectedItem is Bill b)
            {
                var items = DatabaseHelper.GetBillItems(b.BillId);
                PrintingHelper.PrintReceipt(b, items, _settings);
                ShowToast("✓ Reprinted receipt for " + b.BillNumber);
            }
            else
            {
                MessageBox.Show("Please select a bill from the report table to reprint.", "Reprint Bill", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void BtnReportSavePdf_Click(object sender, RoutedEventArgs e)
        {
            if (dgReportBills.SelectedItem is Bill b)
            {
                var dlg = new SaveFileDialog
                {
                    Title = "Save " + b.BillNumber + " as PDF",
                    Filter = "PDF Files (*.pdf)|*.pdf",
                    FileName = $"MediBill_{b.BillNumber}_{b.BillDate:yyyyMMdd}.pdf",
                    DefaultExt = ".pdf"
                };

                if (dlg.ShowDialog() == true)
                {
                    var items = DatabaseHelper.GetBillItems(b.BillId);
                    PrintingHelper.SaveAsPdf(b, items, _settings, dlg.FileName);
                    ShowToast("✓ PDF saved: " + Path.GetFileName(dlg.FileName));
                }
            }
            else
            {
                MessageBox.Show("Please select a bill from the report table to save as PDF.", "Save PDF", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void BtnExportCsv_Click(object sender, RoutedEventArgs e)
        {
            // Export uses the picked dates, either of which may be unset, and not the text filter,
            // so the file can hold bills hidden in the grid.
            var start = dpReportStart.SelectedDate;
            var end = dpReportEnd.SelectedDate?.AddDays(1).AddSeconds(-1);

            var dlg = new SaveFileDialog
            {
                Title = "Export Sales Data",
                Filter = "CSV Files (*.csv)|*.csv",
                FileName = $"MediBill_Sales_{DateTime.Now:yyyyMMdd}.csv",
                DefaultExt = ".csv"
            };

            if (dlg.ShowDialog() == true)
            {
                string csvData = DatabaseHelper.ExportBillsToCsv(start, end);
                // Encoding.UTF8 writes a byte order mark before the text.
                File.WriteAllText(dlg.FileName, csvData, Encoding.UTF8);
                ShowToast("✓ CSV exported: " + Path.GetFileName(dlg.FileName));
            }
        }

        // ──────────────────────────────────────────────
        // SETTINGS TAB HANDLERS
        // ──────────────────────────────────────────────
        private void LoadSettings()
        {
            // Fills the settings form from the database, maps the saved theme to the combo box,
            // lists the printers and applies the theme.
            _settings = DatabaseHelper.GetSettings();
            txtSettingsShopName.Text = _settings.ShopName;
            txtSettingsAddress.Text = _settings.ShopAddress;
            txtSettingsPhone.Text = _settings.ShopPhone;

            if (cmbTheme != null)
            {
                // Either theme name selects index 1; any other value falls back to index 0.
                if (_settings.Theme.Equals("Classic White & Black", StringComparison.OrdinalIgnoreCase) ||
                    _settings.Theme.Equals("Classic", StringComparison.OrdinalIgnoreCase))
                {
                    cmbTheme.SelectedIndex = 1;
                }
                else
                {
                    cmbTheme.SelectedIndex = 0;
                }
            }

            cmbPrinters.Items.Clear();
            // Any error while listing printers is swallowed, so the list may stay empty and
            // settings still load.
            try
            {
                using (var ps = new LocalPrintServer())
                {
                    foreach (var queue in ps.GetPrintQueues())
                    {
                        cmbPrinters.Items.Add(queue.Name);
                    }
                }
            }
            catch { }

            // A saved printer is preferred; otherwise the first listed printer is chosen.
            if (!string.IsNullOrEmpty(_settings.PrinterName))
            {
                cmbPrinters.SelectedItem = _settings.PrinterName;
            }
            else if (cmbPrinters.Items.Count > 0)
            {
                cmbPrinters.SelectedIndex = 0;
            }

            App.ApplyTheme(_settings);
        }

        private void BtnSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            _settings.ShopName = txtSettingsShopName.Text.Trim();
            _settings.ShopAddress = txtSettingsAddress.Text.Trim();
            _settings.ShopPhone = txtSettingsPhone.Text.Trim();
            // With no printer selected an empty name is stored.
            _settings.PrinterName = cmbPrinters.SelectedItem?.ToString() ?? string.Empty;

            // Index 1 is stored as the classic theme and any other index as the light blue one,
            // the reverse of the mapping in LoadSettings.
            if (cmbTheme.SelectedIndex == 1)
            {
                _settings.Theme = "Classic White & Black";
            }
            else
            {
                _settings.Theme = "Soft Light Blue";
            }

            // Settings are stored and the theme applied at once; _settings is the same object
            // later prints use.
            DatabaseHelper.SaveSettings(_settings);
            App.ApplyTheme(_settings);
            ShowToast("✓ Settings saved successfully!");
        }

        // ──────────────────────────────────────────────
        // WANT BOOK TAB HANDLERS
        // ──────────────────────────────────────────────
        private void LoadOrders()
        {
            // The grid shows what GetPendingOrders returns and is reloaded after every change.
            dgOrders.ItemsSource = DatabaseHelper.GetPendingOrders();
        }

        private void BtnAddOrder_Click(object sender, RoutedEventArgs e)
        {
            string medName = txtOrderMedName.Text.Trim();
            string qtyStr = txtOrderQty.Text.Trim();

            if (string.IsNullOrEmpty(medName))
            {
                MessageBox.Show("Please enter a medicine name.", "Input Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Quantity must be a whole number above 0.
            if (!int.TryParse(qtyStr, out int qty) || qty <= 0)
            {
                MessageBox.Show("Please enter a valid quantity.", "Input Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            DatabaseHelper.AddOrder(medName, qty);
            LoadOrders();

            txtOrderMedName.Text = string.Empty;
            // The form resets to a default quantity of 10 and focus returns to the name box for
            // the next entry.
            txtOrderQty.Text = "10";
            txtOrderMedName.Focus();
            ShowToast("✓ Added " + medName + " to order list");
        }

        private void BtnMarkOrdered_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is OrderItem item)
            {
                // The order is marked in the database and the list is reloaded from it.
                DatabaseHelper.MarkOrderCompleted(item.OrderId);
                LoadOrders();
                ShowToast("✓ Marked " + item.MedicineName + " as Ordered");
            }
        }

        private void BtnDeleteOrder_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is OrderItem item)
            {
                var r = MessageBox.Show("Are you sure you want to delete " + item.MedicineName + " from the order list?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (r == MessageBoxResult.Yes)
                {
                    DatabaseHelper.DeleteOrder(item.OrderId);
                    LoadOrders();
                    ShowToast("✓ Item deleted from order list");
                }
            }
        }

        private void DgOrders_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // The column is found by its header text, which must read exactly "Quantity"; edits to
            // other columns are not saved here.
            if (e.Row.Item is OrderItem item && e.Column.Header.ToString() == "Quantity")
            {
                if (e.EditingElement is TextBox textBox)
                {
                    if (int.TryParse(textBox.Text, out int newQty) && newQty > 0)
                    {
                        // The database update and reload are queued, so the grid's rows are not
                        // replaced while it is still ending the edit.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            DatabaseHelper.UpdateOrderQuantity(item.OrderId, newQty);
                            LoadOrders();
                        }));
                    }
                    else
                    {
                        MessageBox.Show("Please enter a valid quantity.", "Editing Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // Cancelling keeps the cell in edit mode so the bad value can be
                        // corrected.
                        e.Cancel = true;
                    }
                }
            }
        }

        private void BtnPrintOrders_Click(object sender, RoutedEventArgs e)
        {
            // Reads the orders again from the database rather than using the grid's rows.
            var orders = DatabaseHelper.GetPendingOrders();
            if (orders.Count == 0)
            {
                MessageBox.Show("The order list is empty. Add medicines to print.", "Print Order List", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = "Save Order Sheet as PDF",
                Filter = "PDF Files (*.pdf)|*.pdf",
                FileName = $"WantBook_{DateTime.Now:yyyyMMdd}.pdf",
                DefaultExt = ".pdf"
            };

            if (dlg.ShowDialog() == true)
            {
                // A failure while writing the PDF is shown as a message rather than ending the
                // handler with an exception.
                try
                {
                    PrintingHelper.SaveOrderListAsPdf(orders, _settings, dlg.FileName);
                    ShowToast("✓ Order Sheet saved: " + Path.GetFileName(dlg.FileName));
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to save PDF: " + ex.Message, "Print Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void BtnExportOrderCsv_Click(object sender, RoutedEventArgs e)
        {
            var orders = DatabaseHelper.GetPendingOrders();
            if (orders.Count == 0)
            {
                MessageBox.Show("The order list is empty. Add medicines to export.", "Export Order List", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = "Export Order List as CSV",
                Filter = "CSV Files (*.csv)|*.csv",
                FileName = $"WantBook_{DateTime.Now:yyyyMMdd}.csv",
                DefaultExt = ".csv"
            };

            if (dlg.ShowDialog() == true)
            {
                try
                {
                    // Rows are numbered from 1 and dated as yyyy-MM-dd; the using block closes the
                    // file before the toast is shown.
                    using (StreamWriter sw = new StreamWriter(dlg.FileName))
                    {
                        sw.WriteLine("S.No,Date Added,Medicine Name,Quantity");
                        int sno = 1;
                        foreach (var order in orders)
                        {
                            // Names containing a comma or a quote are quoted, inner quotes doubled, so
                            // they stay in one CSV column.
                            string safeName = order.MedicineName.Contains(",") || order.MedicineName.Contains("\"") ? "\"" + order.MedicineName.Replace("\"", "\"\"") + "\"" : order.MedicineName;
                            sw.WriteLine($"{sno},{order.OrderDate:yyyy-MM-dd},{safeName},{order.Quantity}");
                            sno++;
                        }
                    }
                    ShowToast("✓ Order List exported to CSV: " + Path.GetFileName(dlg.FileName));
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to export CSV: " + ex.Message, "Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
