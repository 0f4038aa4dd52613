/*
 * Turns one bill and its items into either a printed till receipt or an A4 PDF invoice, and turns
 * a list of order items into an A4 PDF order list. PrintReceipt gets a narrow monospace WPF
 * FlowDocument from BuildFlowDocument, which stacks paragraphs through AddCenteredText and
 * AddCenteredLine, and passes its paginator to a PrintDialog. SaveAsPdf and SaveOrderListAsPdf
 * draw with PDFsharp at absolute point coordinates, moving a running y down the page and opening a
 * fresh A4 page with a redrawn header row when rows run out of room. The two bill methods catch
 * failures and show them in a message box, while the order list method rethrows them wrapped in a
 * new exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Printing;
using System.Windows.Controls;
using PdfSharp.Pdf;
using PdfSharp.Drawing;

namespace pcmedibill
{
    /// <summary>
    /// Keeps no fields, so its methods share no state and can be called in any order or repeatedly.
    /// </summary>
    public static class PrintingHelper
    {
        /// <summary>
        /// Builds the receipt document before showing the dialog, so a layout failure surfaces as
        /// the error box without the dialog ever opening. Cancelling the dialog prints nothing and
        /// returns quietly.
        /// </summary>
        public static void PrintReceipt(Bill bill, List<BillItem> items, AppSettings settings)
        {
            try
            {
                FlowDocument doc = BuildFlowDocument(bill, items, settings);

                PrintDialog printDialog = new PrintDialog();
                // With no configured name the dialog keeps whatever queue PrintDialog picks by
                // default.
                if (!string.IsNullOrWhiteSpace(settings.PrinterName))
                {
                    try
                    {
                        // Any failure in finding the named queue is swallowed by the empty catch
                        // below, leaving the dialog on its default queue rather than aborting the
                        // print.
                        var server = new LocalPrintServer();
                        var queue = server.GetPrintQueue(settings.PrinterName);
                        printDialog.PrintQueue = queue;
                    }
                    catch { }
                }

                // ShowDialog returns a nullable bool; only an explicit true (the user confirmed)
                // prints, while false and null both skip printing.
                if (printDialog.ShowDialog() == true)
                {
                    IDocumentPaginatorSource idpSource = doc;
                    printDialog.PrintDocument(idpSource.DocumentPaginator, "MediBill - " + bill.BillNumber);
                }
            }
            catch (Exception ex)
            {
                // Errors end here rather than propagating, so callers cannot tell a failed print
                // from a cancelled one.
                MessageBox.Show("Printing failed: " + ex.Message, "Print Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Lays out a one-or-more-page A4 invoice: shop header, patient box and table header on
        /// page one, item rows that spill onto new pages, then totals and footer on whichever page
        /// the last row landed on. Any failure, including a bad filePath at save time, is reported
        /// in a message box and not rethrown.
        /// </summary>
        public static void SaveAsPdf(Bill bill, List<BillItem> items, AppSettings settings, string filePath)
        {
            try
            {
                // The using block disposes the document after Save, or when an exception leaves it
                // early.
                using (PdfDocument document = new PdfDocument())
                {
                    document.Info.Title = "MediBill - " + bill.BillNumber;
                    document.Info.Author = settings.ShopName;

                    PdfPage page = document.AddPage();
                    page.Size = PdfSharp.PageSize.A4;

                    // Not a using block: a long bill moves gfx on to each new page.
                    XGraphics gfx = XGraphics.FromPdfPage(page);
                    {
                        double margin = 40;
                        // PDFsharp measures A4 in points, about 595 wide by 842 high, so the
                        // usable width is about 595 - 80 = 515 points and every column below is an
                        // offset into it.
                        double width = (double)page.Width - margin * 2;
                        double y = margin;

                        // Fonts
                        XFont fontShopTitle = new XFont("Arial", 16, XFontStyleEx.Bold);
                        XFont fontShopInfo = new XFont("Arial", 9, XFontStyleEx.Regular);
                        XFont fontTaxInvoice = new XFont("Arial", 18, XFontStyleEx.Bold);
                        XFont fontFieldLabel = new XFont("Arial", 9, XFontStyleEx.Bold);
                        XFont fontFieldValue = new XFont("Arial", 9, XFontStyleEx.Regular);
                        XFont fontTableHeader = new XFont("Arial", 9, XFontStyleEx.Bold);
                        XFont fontTableRow = new XFont("Arial", 9, XFontStyleEx.Regular);
                        XFont fontTableFooter = new XFont("Arial", 9, XFontStyleEx.Bold);
                        XFont fontTableTotal = new XFont("Arial", 11, XFontStyleEx.Bold);

                        // 1. Shop Header
                        gfx.DrawString(settings.ShopName, fontShopTitle, XBrushes.Black, margin, y + 16);
                        gfx.DrawString(settings.ShopAddress, fontShopInfo, XBrushes.Black, margin, y + 32);
                        gfx.DrawString("Phone: " + settings.ShopPhone, fontShopInfo, XBrushes.Black, margin, y + 44);

                        // Right Align Tax Invoice
                        string invoiceTitle = "TAX INVOICE";
                        var titleSize = gfx.MeasureString(invoiceTitle, fontTaxInvoice);
                        // Subtracting the measured text width from the right margin puts each
                        // string's right edge flush with the right margin, whatever its length.
                        gfx.DrawString(invoiceTitle, fontTaxInvoice, XBrushes.Black, (double)page.Width - margin - titleSize.Width, y + 18);

                        string invoiceNo = "Invoice No : " + bill.BillNumber;
                        var billNoSize = gfx.MeasureString(invoiceNo, fontShopInfo);
                        gfx.DrawString(invoiceNo, fontShopInfo, XBrushes.Black, (double)page.Width - margin - billNoSize.Width, y + 34);

                        // Formats the bill date with a fixed pattern such as 2024-03-05 14:30
                        // instead of a culture-dependent default.
                        string dateStr = $"Date : {bill.BillDate:yyyy-MM-dd HH:mm}";
                        var dateSize = gfx.MeasureString(dateStr, fontShopInfo);
                        gfx.DrawString(dateStr, fontShopInfo, XBrushes.Black, (double)page.Width - margin - dateSize.Width, y + 46);

                        // Steps y past the three header lines, whose baselines reach y + 46,
                        // before the divider.
                        y += 60;
                        gfx.DrawLine(new XPen(XColors.SlateGray, 1), margin, y, margin + width, y);
                        y += 15;

                        // 2. Patient & Doctor Details Box
                        string patientName = bill.CustomerName;
                        // Defaults shown when CustomerName carries no extra parts.
                        string mobile = "N/A";
                        string doctor = "Self";

                        // CustomerName may pack extra fields joined by " | ". For example, "A |
                        // Mob: 123 | Dr: B" gives patient "A", mobile "123" and doctor "B"; parts
                        // with any other prefix are ignored. A null CustomerName throws here and
                        // ends in the error box.
                        if (bill.CustomerName.Contains(" | "))
                        {
                            // RemoveEmptyEntries drops blank segments, so "A |  | Dr: B" still
                            // yields patient "A" and doctor "B".
                            var parts = bill.CustomerName.Split(new[] { " | " }, StringSplitOptions.RemoveEmptyEntries);
                            patientName = parts[0];
                            foreach (string p in parts.Skip(1))
                            {
                                // Replace removes every occurrence of the prefix, not only the
                                // leading one.
                                if (p.StartsWith("Mob: ")) mobile = p.Replace("Mob: ", "");
                                else if (p.StartsWith("Dr: ")) doctor = p.Replace("Dr: ", "");
                            }
                        }

                        // One fixed 42-point box holds both detail lines, at y + 16 and y + 30;
                        // long names are not wrapped or clipped.
                        XPen boxBorderPen = new XPen(XColor.FromArgb(203, 213, 225), 0.8);
                        XSolidBrush boxFillBrush = new XSolidBrush(XColor.FromArgb(248, 250, 252));
                        gfx.DrawRectangle(boxBorderPen, boxFillBrush, margin, y, width, 42);

                        // First line: patient and doctor
                        gfx.DrawString("Patient Name :", fontFieldLabel, XBrushes.Black, margin + 12, y + 16);
                        // Values start 95 points in, leaving room for the bold labels drawn 12
                        // points in.
                        gfx.DrawString(patientName, fontFieldValue, XBrushes.Black, margin + 95, y + 16);

                        // The right half of the box starts at 55% of the width, about 283 points
                        // in on A4, with its values 80 points further right.
                        gfx.DrawString("Doctor Name :", fontFieldLabel, XBrushes.Black, margin + width * 0.55, y + 16);
                        gfx.DrawString(doctor, fontFieldValue, XBrushes.Black, margin + width * 0.55 + 80, y + 16);

                        // Second line: mobile and payment mode
                        gfx.DrawString("Mobile No    :", fontFieldLabel, XBrushes.Black, margin + 12, y + 30);
                        gfx.DrawString(mobile, fontFieldValue, XBrushes.Black, margin + 95, y + 30);

                        gfx.DrawString("Payment Mode:", fontFieldLabel, XBrushes.Black, margin + width * 0.55, y + 30);
                        // The payment mode is always printed as "Cash"; no bill field is read for
                        // it.
                        gfx.DrawString("Cash", fontFieldValue, XBrushes.Black, margin + width * 0.55 + 80, y + 30);

                        // 55 is the 42-point box plus a 13-point gap before the table.
                        y += 55;

                        // 3. Table Header Row
                        XSolidBrush tableHeaderBrush = new XSolidBrush(XColor.FromArgb(237, 244, 252));
                        // Drawn here and again at the top of each new page.
                        void DrawTableHeader()
                        {
                            // The local function captures y and gfx, so after a page break it
                            // draws on the new page at the reset y; it also advances y by the
                            // 20-point row height itself.
                            gfx.DrawRectangle(new XPen(XColor.FromArgb(203, 213, 225), 0.8), tableHeaderBrush, margin, y, width, 20);

                            gfx.DrawString("S.No", fontTableHeader, XBrushes.Black, margin + 8, y + 14);
                            gfx.DrawString("Medicine Description", fontTableHeader, XBrushes.Black, margin + 45, y + 14);
                            gfx.DrawString("Rate (₹)", fontTableHeader, XBrushes.Black, margin + width * 0.50, y + 14);
                            gfx.DrawString("Qty", fontTableHeader, XBrushes.Black, margin + width * 0.68, y + 14);
                            gfx.DrawString("Disc %", fontTableHeader, XBrushes.Black, margin + width * 0.78, y + 14);
                            gfx.DrawString("Total (₹)", fontTableHeader, XBrushes.Black, margin + width * 0.90, y + 14);
                            y += 20;
                        }
                        // First call of the header on page one; later calls come only from the
                        // page-break branch below.
                        DrawTableHeader();

                        // 4. Table Items
                        int sr = 1;
                        // Column x positions are fractions of width and must match
                        // DrawTableHeader's so the values sit under their headings.
                        XPen tableLinePen = new XPen(XColor.FromArgb(226, 232, 240), 0.6);
                        foreach (var item in items)
                        {
                            // A row that would leave no room for the totals (up to 80 points)
                            // above the footer goes on a new page, under a redrawn header row.
                            if (y + 20 > (double)page.Height - margin - 120)
                            {
                                page = document.AddPage();
                                page.Size = PdfSharp.PageSize.A4;
                                // Rebinding gfx to the new page sends every later draw, including
                                // the totals and footer, to that page; earlier pages keep what was
                                // already drawn.
                                gfx = XGraphics.FromPdfPage(page);
                                // A continuation page has no shop header, so the table header row
                                // starts at the top margin.
                                y = margin;
                                DrawTableHeader();
                            }

                            // Each row draws its separator on its own top edge; the heavier line
                            // after the loop closes the last row.
                            gfx.DrawLine(tableLinePen, margin, y, margin + width, y);
                            
                            gfx.DrawString(sr.ToString(), fontTableRow, XBrushes.Black, margin + 8, y + 14);
                            gfx.DrawString(item.MedicineName, fontTableRow, XBrushes.Black, margin + 45, y + 14);
                            // N2 formats with two decimals and the current culture's group
                            // separators.
                            gfx.DrawString("₹" + item.Rate.ToString("N2"), fontTableRow, XBrushes.Black, margin + width * 0.50, y + 14);
                            gfx.DrawString(item.Quantity.ToString(), fontTableRow, XBrushes.Black, margin + width * 0.68, y + 14);
                            // F1 keeps one decimal, so a 12.5 discount shows as "12.5%" and zero
                            // as "0.0%".
                            gfx.DrawString(item.ItemDiscount.ToString("F1") + "%", fontTableRow, XBrushes.Black, margin + width * 0.78, y + 14);
                            gfx.DrawString("₹" + item.Total.ToString("N2"), fontTableRow, XBrushes.Black, margin + width * 0.90, y + 14);
                            
                            sr++;
                            y += 20;
                        }

                        // With no items this line sits directly under the header row, and the
                        // subtotal below is 0.00.
                        gfx.DrawLine(new XPen(XColor.FromArgb(203, 213, 225), 1), margin, y, margin + width, y);
                        y += 15;

                        // 5. Totals Section
                        double itemsTotal = items.Sum(i => i.Total);

                        // Labels start at 55% of the width and amounts 130 points further right,
                        // lining up with the patient box's right half.
                        double totalsLabelX = margin + width * 0.55;
                        gfx.DrawString("Subtotal (MRP)", fontTableFooter, XBrushes.Black, totalsLabelX, y + 14);
                        // The subtotal is recomputed from the item totals here, while NET PAYABLE
                        // below prints the stored bill.GrandTotal.
                        gfx.DrawString("₹" + itemsTotal.ToString("N2"), fontTableRow, XBrushes.Black, totalsLabelX + 130, y + 14);
                        y += 16;

                        // The discount line appears only for a positive discount, and y advances
                        // only then, so the net payable line moves up 16 points when there is
                        // none.
                        if (bill.Discount > 0)
                        {
                            gfx.DrawString("Flat Invoice Disc", fontTableFooter, XBrushes.Black, totalsLabelX, y + 14);
                            gfx.DrawString("- ₹" + bill.Discount.ToString("N2"), fontTableRow, XBrushes.Black, totalsLabelX + 130, y + 14);
                            y += 16;
                        }

                        // Drawn 4 points below y, between the last amount line and NET PAYABLE.
                        gfx.DrawLine(new XPen(XColors.SlateGray, 1), totalsLabelX, y + 4, margin + width, y + 4);
                        y += 12;

                        gfx.DrawString("NET PAYABLE", fontTableTotal, XBrushes.Black, totalsLabelX, y + 14);
                        // Uses the 11-point bold font for both label and amount to set the total
                        // apart.
                        gfx.DrawString("₹" + bill.GrandTotal.ToString("N2"), fontTableTotal, XBrushes.Black, totalsLabelX + 130, y + 14);

                        // 6. Footer
                        double footerY = (double)page.Height - margin - 40;
                        // footerY is pinned to the bottom of the current page, about 842 - 80 =
                        // 762 on A4, regardless of where the totals ended, so the footer always
                        // lands on the last page.
                        gfx.DrawLine(tableLinePen, margin, footerY, margin + width, footerY);
                        
                        gfx.DrawString("Terms & Conditions:", fontFieldLabel, XBrushes.Black, margin, footerY + 14);
                        gfx.DrawString("1. Goods once sold cannot be taken back or exchanged.", fontShopInfo, XBrushes.Black, margin, footerY + 26);
                        gfx.DrawString("2. This is a computer generated invoice and requires no signature.", fontShopInfo, XBrushes.Black, margin, footerY + 38);

                        // The signatory block sits at 70% of the width, to the right of the terms.
                        gfx.DrawString("For " + settings.ShopName, fontFieldLabel, XBrushes.Black, margin + width * 0.70, footerY + 14);
                        gfx.DrawString("Authorized Signatory", fontShopInfo, XBrushes.Black, margin + width * 0.70, footerY + 38);

                        // Save is called once the last page, with the totals and footer, is drawn.
                        document.Save(filePath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Like PrintReceipt, this swallows the exception after showing it, so the caller
                // cannot tell whether the file was written.
                MessageBox.Show("PDF save failed: " + ex.Message, "PDF Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Produces a narrow roll-style receipt: PageWidth 280 with PageHeight NaN lets the height
        /// follow the content, and Courier New keeps characters at a fixed width so the table and
        /// dashed rules line up.
        /// </summary>
        private static FlowDocument BuildFlowDocument(Bill bill, List<BillItem> items, AppSettings settings)
        {
            FlowDocument document = new FlowDocument
            {
                PagePadding = new Thickness(8),
                ColumnGap = 0,
                PageWidth = 280,
                PageHeight = double.NaN,
                FontFamily = new FontFamily("Courier New"),
                FontSize = 10,
                Foreground = Brushes.Black,
                Background = Brushes.White
            };

            // Header order matters: blocks are appended top to bottom, so the call order here is
            // the printed order.
            AddCenteredText(document, settings.ShopName, 13, true);
            AddCenteredText(document, settings.ShopAddress, 8.5, false);
            AddCenteredText(document, "Ph: " + settings.ShopPhone, 8.5, false);
            AddCenteredLine(document);

            Paragraph pBill = new Paragraph { Margin = new Thickness(0, 2, 0, 2) };
            pBill.Inlines.Add(new Run($"Bill#: {bill.BillNumber}  Date: {bill.BillDate:dd-MMM-yy HH:mm}"));
            document.Blocks.Add(pBill);

            // A blank name or the literal "Walk-In Customer" omits the "To:" line entirely; any
            // other name, including a " | " packed one, prints unsplit.
            if (!string.IsNullOrWhiteSpace(bill.CustomerName) && bill.CustomerName != "Walk-In Customer")
            {
                Paragraph pCustomer = new Paragraph(new Run($"To: {bill.CustomerName}")) { Margin = new Thickness(0, 1, 0, 2) };
                document.Blocks.Add(pCustomer);
            }

            AddCenteredLine(document);

            // CellSpacing 0 removes the gaps between cells, so only the fixed column widths below
            // take up space.
            Table table = new Table { CellSpacing = 0 };
            // Widths 95 + 25 + 45 + 35 + 60 = 260 fit inside the 280 page minus 8 padding on each
            // side, 264.
            table.Columns.Add(new TableColumn { Width = new GridLength(95) });
            table.Columns.Add(new TableColumn { Width = new GridLength(25) });
            table.Columns.Add(new TableColumn { Width = new GridLength(45) });
            table.Columns.Add(new TableColumn { Width = new GridLength(35) });
            table.Columns.Add(new TableColumn { Width = new GridLength(60) });

            TableRowGroup header = new TableRowGroup();
            TableRow hRow = new TableRow();
            hRow.Cells.Add(new TableCell(new Paragraph(new Run("Item")) { Margin = new Thickness(0), FontWeight = FontWeights.Bold }));
            hRow.Cells.Add(new TableCell(new Paragraph(new Run("Qty")) { Margin = new Thickness(0), FontWeight = FontWeights.Bold }));
            hRow.Cells.Add(new TableCell(new Paragraph(new Run("Rate")) { Margin = new Thickness(0), FontWeight = FontWeights.Bold }));
            hRow.Cells.Add(new TableCell(new Paragraph(new Run("Disc")) { Margin = new Thickness(0), FontWeight = FontWeights.Bold }));
            hRow.Cells.Add(new TableCell(new Paragraph(new Run("Total")) { Margin = new Thickness(0), FontWeight = FontWeights.Bold }));
            header.Rows.Add(hRow);
            table.RowGroups.Add(header);

            TableRowGroup bodyGroup = new TableRowGroup();
            foreach (var item in items)
            {
                TableRow row = new TableRow();
                // Names over 14 characters are cut to 12 plus "..", keeping at most 14 characters:
                // "Paracetamol 500mg" becomes "Paracetamol ..", while 13- and 14-character names
                // pass unchanged.
                string truncatedName = item.MedicineName.Length > 14 ? item.MedicineName.Substring(0, 12) + ".." : item.MedicineName;
                row.Cells.Add(new TableCell(new Paragraph(new Run(truncatedName)) { Margin = new Thickness(0) }));
                row.Cells.Add(new TableCell(new Paragraph(new Run(item.Quantity.ToString())) { Margin = new Thickness(0) }));
                row.Cells.Add(new TableCell(new Paragraph(new Run("₹" + item.Rate.ToString("N2"))) { Margin = new Thickness(0) }));
                // F0 prints whole percents, so 12.4 shows "12%"; zero or negative discounts show
                // "-".
                row.Cells.Add(new TableCell(new Paragraph(new Run(item.ItemDiscount > 0 ? $"{item.ItemDiscount:F0}%" : "-")) { Margin = new Thickness(0) }));
                row.Cells.Add(new TableCell(new Paragraph(new Run("₹" + item.Total.ToString("N2"))) { Margin = new Thickness(0) }));
                bodyGroup.Rows.Add(row);
            }
            table.RowGroups.Add(bodyGroup);
            document.Blocks.Add(table);

            AddCenteredLine(document);

            Paragraph pSub = new Paragraph { TextAlignment = TextAlignment.Right, Margin = new Thickness(0, 2, 0, 0) };
            pSub.Inlines.Add(new Run("Subtotal: "));
            // The receipt prints the stored bill.TotalAmount, whereas SaveAsPdf sums the item
            // totals for its subtotal.
            pSub.Inlines.Add(new Run("₹" + bill.TotalAmount.ToString("N2")) { FontWeight = FontWeights.Bold });
            document.Blocks.Add(pSub);

            if (bill.Discount > 0)
            {
                Paragraph pDisc = new Paragraph { TextAlignment = TextAlignment.Right, Margin = new Thickness(0, 1, 0, 0) };
                pDisc.Inlines.Add(new Run("Bill Disc: "));
                pDisc.Inlines.Add(new Run("- ₹" + bill.Discount.ToString("N2")));
                document.Blocks.Add(pDisc);
            }

            AddCenteredLine(document);

            Paragraph pGrand = new Paragraph { TextAlignment = TextAlignment.Right, Margin = new Thickness(0, 2, 0, 2) };
            pGrand.Inlines.Add(new Run("Grand Total: ") { FontWeight = FontWeights.Bold });
            // A 12-point run inside the 10-point document makes the grand total the largest
            // figure.
            pGrand.Inlines.Add(new Run("₹" + bill.GrandTotal.ToString("N2")) { FontSize = 12, FontWeight = FontWeights.Bold });
            document.Blocks.Add(pGrand);

            AddCenteredLine(document);
            // The closing lines reuse AddCenteredText, so they share its centering and 2-unit
            // vertical margins.
            AddCenteredText(document, "THANK YOU! VISIT AGAIN", 8.5, true);
            AddCenteredText(document, "-- MediBill Free --", 8, false);

            return document;
        }

        /// <summary>
        /// Draws a single-table A4 order list dated at generation time and saves it to filePath.
        /// Unlike the bill methods it shows no message box and instead rethrows failures wrapped
        /// with a descriptive message.
        /// </summary>
        public static void SaveOrderListAsPdf(List<OrderItem> items, AppSettings settings, string filePath)
        {
            try
            {
                // Its layout is the same as SaveAsPdf's up to the table: 40-point margins and a
                // running y in points.
                PdfDocument document = new PdfDocument();
                PdfPage page = document.AddPage();
                page.Size = PdfSharp.PageSize.A4;

                XGraphics gfx = XGraphics.FromPdfPage(page);

                double margin = 40;
                double width = (double)page.Width - margin * 2;
                double y = margin;

                // Fonts
                XFont fontShopTitle = new XFont("Arial", 14, XFontStyleEx.Bold);
                XFont fontTitle = new XFont("Arial", 16, XFontStyleEx.Bold);
                XFont fontShopInfo = new XFont("Arial", 9, XFontStyleEx.Regular);
                XFont fontHeader = new XFont("Arial", 9.5, XFontStyleEx.Bold);
                XFont fontRow = new XFont("Arial", 9, XFontStyleEx.Regular);

                // 1. Shop Header
                gfx.DrawString(settings.ShopName, fontShopTitle, XBrushes.Black, margin, y + 16);
                gfx.DrawString(settings.ShopAddress, fontShopInfo, XBrushes.Black, margin, y + 32);
                gfx.DrawString("Phone: " + settings.ShopPhone, fontShopInfo, XBrushes.Black, margin, y + 44);

                // Right Align Title
                string title = "WANT BOOK / ORDER LIST";
                var titleSize = gfx.MeasureString(title, fontTitle);
                gfx.DrawString(title, fontTitle, XBrushes.Black, (double)page.Width - margin - titleSize.Width, y + 18);

                // Uses the current time, not a date from the items, which each carry their own
                // OrderDate.
                string dateStr = $"Generated: {DateTime.Now:yyyy-MM-dd HH:mm}";
                var dateSize = gfx.MeasureString(dateStr, fontShopInfo);
                gfx.DrawString(dateStr, fontShopInfo, XBrushes.Black, (double)page.Width - margin - dateSize.Width, y + 34);

                y += 60;
                gfx.DrawLine(new XPen(XColors.SlateGray, 1), margin, y, margin + width, y);
                y += 15;

                // Table Header Row
                XSolidBrush tableHeaderBrush = new XSolidBrush(XColor.FromArgb(237, 244, 252));
                // The header row spans the full width; the last two columns are placed relative to
                // the right edge, 160 and 100 points in from it.
                gfx.DrawRectangle(new XPen(XColor.FromArgb(203, 213, 225), 0.8), tableHeaderBrush, margin, y, width, 20);

                gfx.DrawString("S.No", fontHeader, XBrushes.Black, margin + 8, y + 14);
                gfx.DrawString("Date Added", fontHeader, XBrushes.Black, margin + 45, y + 14);
                gfx.DrawString("Medicine Name / Description", fontHeader, XBrushes.Black, margin + 145, y + 14);
                gfx.DrawString("Qty", fontHeader, XBrushes.Black, margin + width - 160, y + 14);
                gfx.DrawString("Distributor / Notes", fontHeader, XBrushes.Black, margin + width - 100, y + 14);
                y += 20;

                // Table Rows
                int sr = 1;
                XPen tableLinePen = new XPen(XColor.FromArgb(226, 232, 240), 0.5);
                foreach (var item in items)
                {
                    // Unlike the invoice, each row draws its separator on its bottom edge, 20
                    // points below its top.
                    gfx.DrawLine(tableLinePen, margin, y + 20, margin + width, y + 20);

                    gfx.DrawString(sr.ToString(), fontRow, XBrushes.Black, margin + 8, y + 14);
                    gfx.DrawString(item.OrderDate.ToString("yyyy-MM-dd"), fontRow, XBrushes.Black, margin + 45, y + 14);
                    gfx.DrawString(item.MedicineName, fontRow, XBrushes.Black, margin + 145, y + 14);
                    gfx.DrawString(item.Quantity.ToString(), fontRow, XBrushes.Black, margin + width - 160, y + 14);
                    // The notes column gets an empty rule instead of a value, leaving space to
                    // write by hand.
                    gfx.DrawLine(new XPen(XColors.LightGray, 0.5), margin + width - 100, y + 15, margin + width - 8, y + 15);

                    y += 20;
                    sr++;

                    // Checked after drawing a row. Page one's rows start at y = 135 and add 20
                    // each, so the break comes after the 33rd row (y = 795); continuation pages
                    // start at 60 and hold 37 rows.
                    if (y > 780)
                    {
                        page = document.AddPage();
                        page.Size = PdfSharp.PageSize.A4;
                        gfx = XGraphics.FromPdfPage(page);
                        y = margin;

                        // Rewrite headers on new page
                        gfx.DrawRectangle(new XPen(XColor.FromArgb(203, 213, 225), 0.8), tableHeaderBrush, margin, y, width, 20);
                        gfx.DrawString("S.No", fontHeader, XBrushes.Black, margin + 8, y + 14);
                        gfx.DrawString("Date Added", fontHeader, XBrushes.Black, margin + 45, y + 14);
                        gfx.DrawString("Medicine Name / Description", fontHeader, XBrushes.Black, margin + 145, y + 14);
                        gfx.DrawString("Qty", fontHeader, XBrushes.Black, margin + width - 160, y + 14);
                        gfx.DrawString("Distributor / Notes", fontHeader, XBrushes.Black, margin + width - 100, y + 14);
                        y += 20;
                    }
                }

                // Saved only after the last row, so a failure mid-loop writes no file.
                document.Save(filePath);
            }
            catch (Exception ex)
            {
                // The original exception is kept as InnerException, so callers can still inspect
                // the root cause.
                throw new Exception("Failed to generate Order List PDF: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Every call appends one centered paragraph to the end of the document, so callers control
        /// the order of blocks.
        /// </summary>
        private static void AddCenteredText(FlowDocument document, string text, double fontSize = 10, bool isBold = false)
        {
            Paragraph p = new Paragraph(new Run(text)) { TextAlignment = TextAlignment.Center, FontSize = fontSize, FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal, Margin = new Thickness(0, 2, 0, 2) };
            document.Blocks.Add(p);
        }

        private static void AddCenteredLine(FlowDocument document)
        {
            // 32 Courier New characters at 10 points run about 192 units wide, well inside the 264
            // units between the paddings.
            Paragraph p = new Paragraph(new Run("--------------------------------")) { TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 2, 0, 2) };
            document.Blocks.Add(p);
        }
    }
}
