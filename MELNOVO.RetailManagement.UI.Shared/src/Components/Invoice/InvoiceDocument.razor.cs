/*
 * Renders a printable invoice, for either a sale or a purchase, as a Blazor component. It has
 * seven layouts: a narrow thermal receipt, or a full page in modern, classic, minimal,
 * professional, pharma landscape or business landscape style. Parameters supply the record plus
 * template, colour, currency, terms and footer options. Read-only properties pull each header and
 * total field from whichever record is set, so the render code never branches on record type for
 * those values. BuildRenderTree picks the layout from the normalised template key, then writes
 * header, bill-to, items, totals, notes and footer in that order, overlaying an SVG status seal
 * when stamp text exists.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using MELNOVO.Common.Domain;
using MELNOVO.RetailManagement.Domain;


namespace MELNOVO.RetailManagement.UI.Shared.Components.Invoice
{
    /// <summary>
    /// Component class. All state comes from the parameters and every derived value is recomputed
    /// on each access. A re-render after a parameter change therefore picks up new data with no
    /// cached fields to reset. The seal edge path is the only static, shared value.
    /// </summary>
    public class InvoiceDocument : MELNOVO.RetailManagement.UI.Shared.Common.BaseComponent
    {
        /// <summary>
        /// Builds the markup in three mutually exclusive branches: a placeholder when no record is
        /// set, the thermal receipt, or the page layout. The first argument of each builder call is
        /// a sequence number the renderer uses to match frames between renders. These numbers must
        /// stay unique per call site and unchanged, and inside loops the same numbers repeat on
        /// every iteration. Every OpenElement must be paired with a CloseElement in the same
        /// branch, or every element written afterwards is nested inside the wrong parent.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Both records null means there is nothing to print. If only PurchaseData is set, the
            // purchase path runs. If both are set, PurchaseData still wins, because IsPurchase
            // tests only that parameter.
            if (SalesData == null && PurchaseData == null)
            {
                // Static markup, so it is added as one markup frame rather than as separate
                // element and attribute calls.
                __builder.AddMarkupContent(0, "<div style=\"padding:40px;text-align:center;color:#888;\">No invoice data available.</div>");
            }
            else if (IsTherm)
            {
                // Receipt root. It carries a literal "rm-thermal" class instead of TemplateClass,
                // because this branch is taken only for the thermal key.
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "class", "rm-inv rm-thermal");
                // The width comes straight from ThermalWidth, so any CSS length works. The font
                // drops to 9pt only when the value is exactly "58mm"; any other width, such as "58
                // mm" or "80mm", gets 10pt. The print colour adjust declarations ask the browser
                // to keep backgrounds and the seal colour when printing.
                __builder.AddAttribute(3, "style", "width:" + ThermalWidth + "; margin:0 auto; font-family:'Courier New',Courier,monospace; font-size:" + (ThermalWidth == "58mm" ? "9pt" : "10pt") + "; background:#fff; padding:4mm 3mm; -webkit-print-color-adjust:exact; print-color-adjust:exact;");
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "style", "text-align:center; font-weight:bold; font-size:1.1em; border-bottom:1px dashed #000; padding-bottom:4px; margin-bottom:6px;");
                // StoreName falls back to "Store", so the receipt heading is never blank. The
                // GSTIN and drug licence lines after it are written only when their values are
                // non-empty.
                __builder.AddContent(6, StoreName);
                __builder.CloseElement();
                if (!string.IsNullOrEmpty(StoreGST))
                {
                    __builder.OpenElement(7, "div");
                    __builder.AddAttribute(8, "style", "text-align:center; font-size:0.85em;");
                    __builder.AddContent(9, "GSTIN: ");
                    __builder.AddContent(10, StoreGST);
                    __builder.CloseElement();
                }
                if (!string.IsNullOrEmpty(StoreDL))
                {
                    __builder.OpenElement(11, "div");
                    __builder.AddAttribute(12, "style", "text-align:center; font-size:0.85em;");
                    __builder.AddContent(13, "Drug Lic. No.: ");
                    __builder.AddContent(14, StoreDL);
                    __builder.CloseElement();
                }
                __builder.OpenElement(15, "div");
                __builder.AddAttribute(16, "style", "text-align:center; margin:4px 0; font-weight:bold; border:1px solid #000; padding:2px;");
                // The boxed title follows the record kind and type. For example, a sales record
                // with SalesType CreditNote prints "CREDIT NOTE", and a purchase order prints
                // "PURCHASE ORDER".
                __builder.AddContent(17, InvoiceTitle);
                __builder.CloseElement();
                __builder.AddMarkupContent(18, "\r\n        ");
                __builder.OpenElement(19, "div");
                __builder.AddContent(20, "No: ");
                __builder.AddContent(21, InvoiceNo);
                __builder.CloseElement();
                __builder.AddMarkupContent(22, "\r\n        ");
                __builder.OpenElement(23, "div");
                __builder.AddContent(24, "Date: ");
                // A null date renders nothing after the label. The "/" in a custom date format is
                // replaced by the current culture's date separator, so output can differ between
                // cultures.
                __builder.AddContent(25, InvoiceDate?.ToString("dd/MM/yyyy"));
                __builder.CloseElement();
                __builder.AddMarkupContent(26, "\r\n        <div style=\"border-top:1px dashed #000; margin:4px 0;\"></div>\r\n        ");
                __builder.AddMarkupContent(27, "<div style=\"font-weight:bold;\">Bill To:</div>\r\n        ");
                __builder.OpenElement(28, "div");
                // PartyName falls back to an empty string, and this div is always written, so the
                // line under "Bill To:" stays in place even for an unnamed party.
                __builder.AddContent(29, PartyName);
                __builder.CloseElement();
                if (!string.IsNullOrEmpty(PartyAddress))
                {
                    __builder.OpenElement(30, "div");
                    __builder.AddAttribute(31, "style", "font-size:0.85em;");
                    __builder.AddContent(32, PartyAddress);
                    __builder.CloseElement();
                }
                if (!string.IsNullOrEmpty(PartyGST))
                {
                    __builder.OpenElement(33, "div");
                    __builder.AddContent(34, "GSTIN: ");
                    __builder.AddContent(35, PartyGST);
                    __builder.CloseElement();
                }
                // PartyMobileDisplay adds the country code prefix only when both the code and the
                // number are present.
                if (!string.IsNullOrEmpty(PartyMobileDisplay))
                {
                    __builder.OpenElement(36, "div");
                    __builder.AddContent(37, "Mob: ");
                    __builder.AddContent(38, PartyMobileDisplay);
                    __builder.CloseElement();
                }
                __builder.AddMarkupContent(39, "<div style=\"border-top:1px dashed #000; margin:4px 0;\"></div>");
                // Receipt item lines are numbered from 1 by their own counter. Both loops share
                // it, but only one loop runs for a given record.
                int thermalRow = 1;
                // Only one item list is printed. A purchase record uses PurchaseDetails, otherwise
                // SalesDetails is used. A null list prints no item lines and goes straight to the
                // totals.
                if (!IsPurchase)
                {
                    if (SalesData?.SalesDetails != null)
                    {
                        foreach (AddSalesDetail item in SalesData.SalesDetails)
                        {
                            // A positive stored LineTotal is printed as is. A zero or negative
                            // value falls back to the item's GetLineTotal, which is passed the
                            // invoice-level additional discount percentage. Every layout uses this
                            // same rule, so all templates print the same line amounts for one
                            // record.
                            decimal lineTotal = item.LineTotal > 0m ? item.LineTotal : item.GetLineTotal(SalesData.AdditionalDiscount);
                            __builder.OpenElement(40, "div");
                            __builder.OpenElement(41, "span");
                            __builder.AddAttribute(42, "style", "font-weight:bold;");
                            __builder.AddContent(43, thermalRow);
                            __builder.AddContent(44, ". ");
                            __builder.AddContent(45, item.ProductName);
                            __builder.CloseElement();
                            // The HSN and batch tags go inline on the name line, and only when
                            // present, which keeps each item to two lines on a narrow roll.
                            if (!string.IsNullOrEmpty(item.HSNCode))
                            {
                                __builder.OpenElement(46, "span");
                                __builder.AddAttribute(47, "style", "font-size:0.8em;");
                                __builder.AddContent(48, " [HSN:");
                                __builder.AddContent(49, item.HSNCode);
                                __builder.AddContent(50, "]");
                                __builder.CloseElement();
                            }
                            if (!string.IsNullOrEmpty(item.BatchDisplay))
                            {
                                __builder.OpenElement(51, "span");
                                __builder.AddAttribute(52, "style", "font-size:0.8em;");
                                __builder.AddContent(53, " [Batch:");
                                __builder.AddContent(54, item.BatchDisplay);
                                __builder.AddContent(55, "]");
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                            __builder.AddMarkupContent(56, "\r\n                ");
                            // The second line of each item puts quantity times unit price on the
                            // left and the line amount on the right, pushed apart by flex. For
                            // example, quantity 2 at 50 prints "2 x ₹50.00". N2 formatting uses
                            // the current culture's group and decimal separators.
                            __builder.OpenElement(57, "div");
                            __builder.AddAttribute(58, "style", "display:flex;justify-content:space-between;");
                            __builder.OpenElement(59, "span");
                            __builder.AddContent(60, item.Quantity);
                            __builder.AddContent(61, " x ");
                            __builder.AddContent(62, Sym);
                            __builder.AddContent(63, item.UnitPrice.ToString("N2"));
                            __builder.CloseElement();
                            __builder.AddMarkupContent(64, "\r\n                    ");
                            __builder.OpenElement(65, "span");
                            __builder.AddContent(66, Sym);
                            __builder.AddContent(67, lineTotal.ToString("N2"));
                            __builder.CloseElement();
                            __builder.CloseElement();
                            thermalRow++;
                        }
                    }
                }
                else if (PurchaseData?.PurchaseDetails != null)
                {
                    // Purchase items use the same two-line layout with purchase detail fields. Any
                    // change to the sales item lines has to be made here as well, or sales and
                    // purchase receipts will differ.
                    foreach (GetPurchaseDetail item in PurchaseData.PurchaseDetails)
                    {
                        decimal lineTotal = item.LineTotal > 0m ? item.LineTotal : item.GetLineTotal(PurchaseData.AdditionalDiscount);
                        __builder.OpenElement(68, "div");
                        __builder.OpenElement(69, "span");
                        __builder.AddAttribute(70, "style", "font-weight:bold;");
                        __builder.AddContent(71, thermalRow);
                        __builder.AddContent(72, ". ");
                        __builder.AddContent(73, item.ProductName);
                        __builder.CloseElement();
                        if (!string.IsNullOrEmpty(item.HSNCode))
                        {
                            __builder.OpenElement(74, "span");
                            __builder.AddAttribute(75, "style", "font-size:0.8em;");
                            __builder.AddContent(76, " [HSN:");
                            __builder.AddContent(77, item.HSNCode);
                            __builder.AddContent(78, "]");
                            __builder.CloseElement();
                        }
                        if (!string.IsNullOrEmpty(item.BatchDisplay))
                        {
                            __builder.OpenElement(79, "span");
                            __builder.AddAttribute(80, "style", "font-size:0.8em;");
                            __builder.AddContent(81, " [Batch:");
                            __builder.AddContent(82, item.BatchDisplay);
                            __builder.AddContent(83, "]");
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        __builder.AddMarkupContent(84, "\r\n                ");
                        __builder.OpenElement(85, "div");
                        __builder.AddAttribute(86, "style", "display:flex;justify-content:space-between;");
                        __builder.OpenElement(87, "span");
                        __builder.AddContent(88, item.Quantity);
                        __builder.AddContent(89, " x ");
                        __builder.AddContent(90, Sym);
                        __builder.AddContent(91, item.UnitPrice.ToString("N2"));
                        __builder.CloseElement();
                        __builder.AddMarkupContent(92, "\r\n                    ");
                        __builder.OpenElement(93, "span");
                        __builder.AddContent(94, Sym);
                        __builder.AddContent(95, lineTotal.ToString("N2"));
                        __builder.CloseElement();
                        __builder.CloseElement();
                        thermalRow++;
                    }
                }
                __builder.AddMarkupContent(96, "<div style=\"border-top:1px dashed #000; margin:4px 0;\"></div>");
                // Only the summed per-item discount appears on the receipt, with a leading minus.
                // The additional discount percentage has no line of its own here, unlike the page
                // layout's summary table.
                if (ItemDiscountTotal > 0m)
                {
                    __builder.OpenElement(97, "div");
                    __builder.AddAttribute(98, "style", "display:flex;justify-content:space-between;");
                    __builder.AddMarkupContent(99, "<span>Discount</span>");
                    __builder.OpenElement(100, "span");
                    __builder.AddContent(101, "-");
                    __builder.AddContent(102, Sym);
                    __builder.AddContent(103, ItemDiscountTotal.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // Tax lines follow a priority order. A positive CGST prints CGST and SGST
                // together, and SGST prints even if it is zero. Otherwise a positive IGST prints
                // alone, and otherwise a positive TotalTax prints as one generic Tax line. When
                // none is positive, no tax line appears. The page summary uses the same order.
                if (CGSTAmount > 0m)
                {
                    __builder.OpenElement(104, "div");
                    __builder.AddAttribute(105, "style", "display:flex;justify-content:space-between;");
                    __builder.AddMarkupContent(106, "<span>CGST</span>");
                    __builder.OpenElement(107, "span");
                    __builder.AddContent(108, Sym);
                    __builder.AddContent(109, CGSTAmount.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(110, "\r\n            ");
                    __builder.OpenElement(111, "div");
                    __builder.AddAttribute(112, "style", "display:flex;justify-content:space-between;");
                    __builder.AddMarkupContent(113, "<span>SGST</span>");
                    __builder.OpenElement(114, "span");
                    __builder.AddContent(115, Sym);
                    __builder.AddContent(116, SGSTAmount.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else if (IGSTAmount > 0m)
                {
                    __builder.OpenElement(117, "div");
                    __builder.AddAttribute(118, "style", "display:flex;justify-content:space-between;");
                    __builder.AddMarkupContent(119, "<span>IGST</span>");
                    __builder.OpenElement(120, "span");
                    __builder.AddContent(121, Sym);
                    __builder.AddContent(122, IGSTAmount.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else if (TotalTax > 0m)
                {
                    __builder.OpenElement(123, "div");
                    __builder.AddAttribute(124, "style", "display:flex;justify-content:space-between;");
                    __builder.AddMarkupContent(125, "<span>Tax</span>");
                    __builder.OpenElement(126, "span");
                    __builder.AddContent(127, Sym);
                    __builder.AddContent(128, TotalTax.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // Round-off shows whenever it is non-zero, including negative values. The symbol
                // comes before the signed formatted number, so -0.40 prints as the symbol followed
                // by "-0.40".
                if (RoundOff != 0m)
                {
                    __builder.OpenElement(129, "div");
                    __builder.AddAttribute(130, "style", "display:flex;justify-content:space-between;");
                    __builder.AddMarkupContent(131, "<span>Round-off</span>");
                    __builder.OpenElement(132, "span");
                    __builder.AddContent(133, Sym);
                    __builder.AddContent(134, RoundOff.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // The grand total line is always written and shows 0.00 when the record has no
                // total.
                __builder.OpenElement(135, "div");
                __builder.AddAttribute(136, "style", "display:flex;justify-content:space-between;font-weight:bold;border-top:1px solid #000;padding-top:2px;margin-top:2px;");
                __builder.AddMarkupContent(137, "<span>TOTAL</span>");
                __builder.OpenElement(138, "span");
                __builder.AddContent(139, Sym);
                __builder.AddContent(140, GrandTotal.ToString("N2"));
                __builder.CloseElement();
                __builder.CloseElement();
                // Only sales credit notes show how much of the credit went to the party's
                // outstanding balance. AdjustedToBalance is read from SalesData alone, which fits
                // because IsCreditNote is false for purchases.
                if (IsCreditNote && AdjustedToBalance > 0m)
                {
                    __builder.OpenElement(141, "div");
                    __builder.AddAttribute(142, "style", "display:flex;justify-content:space-between;");
                    __builder.AddMarkupContent(143, "<span>Due Adjustment</span>");
                    __builder.OpenElement(144, "span");
                    __builder.AddContent(145, "-");
                    __builder.AddContent(146, Sym);
                    __builder.AddContent(147, AdjustedToBalance.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // The same PaidAmount is labelled as a refund on credit notes and as a payment on
                // every other document.
                if (PaidAmount > 0m)
                {
                    __builder.OpenElement(148, "div");
                    __builder.AddAttribute(149, "style", "display:flex;justify-content:space-between;");
                    __builder.OpenElement(150, "span");
                    __builder.AddContent(151, IsCreditNote ? "Cash Refunded" : "Paid");
                    __builder.CloseElement();
                    __builder.OpenElement(152, "span");
                    __builder.AddContent(153, Sym);
                    __builder.AddContent(154, PaidAmount.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // BalanceDue is clamped at zero, so an overpaid invoice shows no balance line
                // instead of a negative one.
                if (BalanceDue > 0m)
                {
                    __builder.OpenElement(155, "div");
                    __builder.AddAttribute(156, "style", "display:flex;justify-content:space-between;font-weight:bold;");
                    __builder.OpenElement(157, "span");
                    __builder.AddContent(158, IsCreditNote ? "Still to Refund" : "Balance Due");
                    __builder.CloseElement();
                    __builder.OpenElement(159, "span");
                    __builder.AddContent(160, Sym);
                    __builder.AddContent(161, BalanceDue.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // Here notes are tested with IsNullOrEmpty, so notes made only of spaces still
                // print an empty dashed block. The page layout tests IsNullOrWhiteSpace and skips
                // such notes.
                if (!string.IsNullOrEmpty(Notes))
                {
                    __builder.OpenElement(162, "div");
                    __builder.AddAttribute(163, "style", "border-top:1px dashed #000;margin:4px 0;font-size:0.85em;");
                    __builder.AddContent(164, Notes);
                    __builder.CloseElement();
                }
                // On the receipt the seal sits in normal flow, centred below the totals at 64px,
                // and does not overlap the header. The aria-label carries the status word for
                // assistive technology.
                if (ShowStatusSeal && !string.IsNullOrEmpty(StampText))
                {
                    __builder.OpenElement(165, "div");
                    __builder.AddAttribute(166, "style", "display:flex; justify-content:center; margin:8px 0 4px;");
                    __builder.AddAttribute(167, "aria-label", StampText);
                    __builder.OpenElement(168, "div");
                    __builder.AddAttribute(169, "style", "width:64px; height:64px; transform:rotate(-12deg); opacity:.82;");
                    // Casting to MarkupString makes the SVG render as markup. A plain string would
                    // be HTML-encoded and appear as literal tag text.
                    __builder.AddContent(170, (Microsoft.AspNetCore.Components.MarkupString)SealMarkup(64));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // A fixed dashed cut guide closes every receipt.
                __builder.AddMarkupContent(171, "<div style=\"border-top:1px dashed #000; margin-top:8px; padding-top:4px; text-align:center; font-size:0.75em; color:#555;\">\r\n            ✂ — — — — — — — — — — cut here — — — — — — — — — — ✂\r\n        </div>");
                __builder.CloseElement();
            }
            else
            {
                // Page root. TemplateClass adds a template-specific class next to the shared
                // "rm-inv" class.
                __builder.OpenElement(172, "div");
                __builder.AddAttribute(173, "class", "rm-inv " + TemplateClass);
                // Landscape templates get a wider cap and a smaller font: 1120px at 12px against
                // 800px at 13px. min-height together with the column flex layout lets the footer's
                // margin-top:auto push it to the bottom of the page box. overflow:visible is
                // needed for the seal, which hangs past the left edge.
                __builder.AddAttribute(174, "style", "width:100%; max-width:" + (IsLandscapeTemplate ? "1120px" : "800px") + "; min-height:" + InvoiceMinHeight + "; display:flex; flex-direction:column; background:#fff; margin:0 auto; position:relative; overflow:visible; font-family:'Segoe UI',Arial,sans-serif; font-size:" + (IsLandscapeTemplate ? "12px" : "13px") + "; color:#222; border:0; -webkit-print-color-adjust:exact; print-color-adjust:exact;");
                // When a stamp applies, a 30px spacer reserves room at the top. The 58px seal is
                // then placed absolutely at left -29px, half its width, so its centre sits on the
                // container's left edge. pointer-events:none stops it from blocking text selection
                // beneath it, and z-index keeps it above the header band.
                if (ShowStatusSeal && !string.IsNullOrEmpty(StampText))
                {
                    __builder.AddMarkupContent(175, "<div style=\"height:30px; flex:none;\"></div>\r\n            ");
                    __builder.OpenElement(176, "div");
                    __builder.AddAttribute(177, "style", "position:absolute; top:1px; left:-29px; width:58px; height:58px; transform:rotate(-12deg); opacity:.82; pointer-events:none; z-index:2;");
                    __builder.AddAttribute(178, "aria-label", StampText);
                    __builder.AddContent(179, (Microsoft.AspNetCore.Components.MarkupString)SealMarkup(58));
                    __builder.CloseElement();
                }
                // Header variants are checked in order: pharma landscape, business landscape,
                // professional, classic, minimal, then the default. Each header pads its top by a
                // base amount plus SealPush. For example, the default header gets 18+6 = 24px with
                // a stamp and 18px without.
                if (IsPharmaLandscape)
                {
                    __builder.OpenElement(180, "div");
                    // The pharma header uses a thin accent underline and the dark accent for its
                    // title, with no filled band.
                    __builder.AddAttribute(181, "style", "padding:" + (10 + SealPush) + "px 16px 6px 16px; border-bottom:1px solid " + AccentHex + ";");
                    __builder.OpenElement(182, "div");
                    __builder.AddAttribute(183, "style", "text-align:center; font-size:16px; font-weight:700; color:" + AccentDarkHex + ";");
                    // The pharma header always prints this fixed heading, whatever the record
                    // type. The type-specific InvoiceTitle appears instead in the right column of
                    // the pharma bill-to block.
                    __builder.AddContent(184, "GST INVOICE (CREDIT)");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(185, "\r\n                ");
                    __builder.OpenElement(186, "div");
                    __builder.AddAttribute(187, "style", "display:flex; justify-content:space-between; align-items:flex-start; margin-top:4px;");
                    __builder.OpenElement(188, "div");
                    __builder.OpenElement(189, "div");
                    __builder.AddAttribute(190, "style", "font-size:16px; font-weight:700; letter-spacing:0.3px;");
                    __builder.AddContent(191, StoreName);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(192, "\r\n                        ");
                    // A fixed subtitle under the store name, printed for every record in this
                    // template.
                    __builder.AddMarkupContent(193, "<div style=\"font-size:11px; color:#374151;\">Pharma Sales Billing</div>");
                    if (!string.IsNullOrEmpty(StoreGST))
                    {
                        __builder.OpenElement(194, "div");
                        __builder.AddAttribute(195, "style", "font-size:11px; margin-top:2px;");
                        __builder.AddContent(196, "GST NO: ");
                        __builder.AddContent(197, StoreGST);
                        __builder.CloseElement();
                    }
                    if (!string.IsNullOrEmpty(StoreDL))
                    {
                        __builder.OpenElement(198, "div");
                        __builder.AddAttribute(199, "style", "font-size:11px; margin-top:2px;");
                        __builder.AddContent(200, "Drug Lic. No.: ");
                        __builder.AddContent(201, StoreDL);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(202, "\r\n                    ");
                    __builder.OpenElement(203, "div");
                    __builder.AddAttribute(204, "style", "text-align:right; min-width:230px;");
                    __builder.OpenElement(205, "div");
                    __builder.AddAttribute(206, "style", "font-size:13px; font-weight:700;");
                    // The pharma header labels the number "Bill No" and uses the numeric date
                    // format, while the other page headers use "No." and an abbreviated month
                    // name.
                    __builder.AddContent(207, "Bill No: ");
                    __builder.AddContent(208, InvoiceNo);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(209, "\r\n                        ");
                    __builder.OpenElement(210, "div");
                    __builder.AddAttribute(211, "style", "font-size:12px;");
                    __builder.AddContent(212, "Date: ");
                    __builder.AddContent(213, InvoiceDate?.ToString("dd/MM/yyyy"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else if (IsBusinessLandscape)
                {
                    __builder.OpenElement(214, "div");
                    // The business landscape header has a white background with a 3px accent rule,
                    // and the title box on the right gets the light accent tint and rounded
                    // corners.
                    __builder.AddAttribute(215, "style", "background:#fff; border-bottom:3px solid " + AccentHex + "; padding:" + (14 + SealPush) + "px 24px; display:flex; justify-content:space-between; align-items:flex-start;");
                    __builder.OpenElement(216, "div");
                    __builder.OpenElement(217, "div");
                    __builder.AddAttribute(218, "style", "font-size:22px; font-weight:800; color:" + AccentDarkHex + "; letter-spacing:0.5px;");
                    __builder.AddContent(219, StoreName);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(220, "\r\n                    ");
                    // A fixed subtitle, printed the same way for sales and purchases.
                    __builder.AddMarkupContent(221, "<div style=\"font-size:11px; color:#4b5563; margin-top:2px;\">Business Landscape Statement</div>");
                    if (!string.IsNullOrEmpty(StoreGST))
                    {
                        __builder.OpenElement(222, "div");
                        __builder.AddAttribute(223, "style", "font-size:11px; margin-top:4px; color:#6b7280;");
                        __builder.AddContent(224, "GSTIN: ");
                        __builder.AddContent(225, StoreGST);
                        __builder.CloseElement();
                    }
                    if (!string.IsNullOrEmpty(StoreDL))
                    {
                        __builder.OpenElement(226, "div");
                        __builder.AddAttribute(227, "style", "font-size:11px; margin-top:4px; color:#6b7280;");
                        __builder.AddContent(228, "Drug Lic. No.: ");
                        __builder.AddContent(229, StoreDL);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(230, "\r\n                ");
                    __builder.OpenElement(231, "div");
                    __builder.AddAttribute(232, "style", "text-align:right; padding:8px 12px; background:" + AccentLightHex + "; border-radius:8px;");
                    __builder.OpenElement(233, "div");
                    __builder.AddAttribute(234, "style", "font-size:15px; font-weight:700; color:" + AccentDarkHex + "; text-transform:uppercase;");
                    __builder.AddContent(235, InvoiceTitle);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(236, "\r\n                    ");
                    __builder.OpenElement(237, "div");
                    __builder.AddAttribute(238, "style", "font-size:12px; margin-top:2px; color:#374151;");
                    __builder.AddContent(239, InvoiceNo);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(240, "\r\n                    ");
                    __builder.OpenElement(241, "div");
                    __builder.AddAttribute(242, "style", "font-size:12px; color:#374151;");
                    // "dd MMM yyyy" takes month abbreviations from the current culture, so the
                    // same date can print with different month text on differently configured
                    // machines.
                    __builder.AddContent(243, InvoiceDate?.ToString("dd MMM yyyy"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else if (IsProfessional)
                {
                    __builder.OpenElement(244, "div");
                    // The professional header is a solid accent band with white text. Secondary
                    // lines use opacity instead of a separate colour, so they adapt to any accent.
                    __builder.AddAttribute(245, "style", "background:" + AccentHex + "; color:#fff; padding:" + (20 + SealPush) + "px 24px; display:flex; justify-content:space-between; align-items:flex-start;");
                    __builder.OpenElement(246, "div");
                    __builder.OpenElement(247, "div");
                    __builder.AddAttribute(248, "style", "font-size:20px; font-weight:700; letter-spacing:1px;");
                    __builder.AddContent(249, StoreName);
                    __builder.CloseElement();
                    if (!string.IsNullOrEmpty(StoreGST))
                    {
                        __builder.OpenElement(250, "div");
                        __builder.AddAttribute(251, "style", "font-size:11px; margin-top:3px; opacity:0.85;");
                        __builder.AddContent(252, "GSTIN: ");
                        __builder.AddContent(253, StoreGST);
                        __builder.CloseElement();
                    }
                    if (!string.IsNullOrEmpty(StoreDL))
                    {
                        __builder.OpenElement(254, "div");
                        __builder.AddAttribute(255, "style", "font-size:11px; margin-top:3px; opacity:0.85;");
                        __builder.AddContent(256, "Drug Lic. No.: ");
                        __builder.AddContent(257, StoreDL);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(258, "\r\n                ");
                    __builder.OpenElement(259, "div");
                    __builder.AddAttribute(260, "style", "text-align:right;");
                    __builder.OpenElement(261, "div");
                    __builder.AddAttribute(262, "style", "font-size:18px; font-weight:700; text-transform:uppercase;");
                    __builder.AddContent(263, InvoiceTitle);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(264, "\r\n                    ");
                    __builder.OpenElement(265, "div");
                    __builder.AddAttribute(266, "style", "font-size:12px; margin-top:4px; opacity:0.9;");
                    __builder.AddContent(267, "No. ");
                    __builder.AddContent(268, InvoiceNo);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(269, "\r\n                    ");
                    __builder.OpenElement(270, "div");
                    __builder.AddAttribute(271, "style", "font-size:12px; opacity:0.9;");
                    __builder.AddContent(272, "Date: ");
                    __builder.AddContent(273, InvoiceDate?.ToString("dd MMM yyyy"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else if (IsClassic)
                {
                    __builder.OpenElement(274, "div");
                    // The classic header is framed by the dark accent and shaded with a vertical
                    // gradient from white to the light accent. margin-bottom:0 lets the bill-to
                    // block and the table, which has no top margin in this template, sit flush
                    // beneath it.
                    __builder.AddAttribute(275, "style", "border:1px solid " + AccentDarkHex + "; background:linear-gradient(180deg,#fff 0%, " + AccentLightHex + " 100%); padding:" + (18 + SealPush) + "px 22px; display:flex; justify-content:space-between; align-items:flex-start; margin-bottom:0;");
                    __builder.OpenElement(276, "div");
                    __builder.OpenElement(277, "div");
                    __builder.AddAttribute(278, "style", "font-size:21px; font-weight:800; color:" + AccentDarkHex + ";");
                    __builder.AddContent(279, StoreName);
                    __builder.CloseElement();
                    if (!string.IsNullOrEmpty(StoreGST))
                    {
                        __builder.OpenElement(280, "div");
                        __builder.AddAttribute(281, "style", "font-size:11px; margin-top:3px; color:#4b5563;");
                        __builder.AddContent(282, "GSTIN: ");
                        __builder.AddContent(283, StoreGST);
                        __builder.CloseElement();
                    }
                    if (!string.IsNullOrEmpty(StoreDL))
                    {
                        __builder.OpenElement(284, "div");
                        __builder.AddAttribute(285, "style", "font-size:11px; margin-top:3px; color:#4b5563;");
                        __builder.AddContent(286, "Drug Lic. No.: ");
                        __builder.AddContent(287, StoreDL);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(288, "\r\n                ");
                    __builder.OpenElement(289, "div");
                    __builder.AddAttribute(290, "style", "text-align:right; background:#fff; border:1px solid " + AccentSoftHex + "; border-radius:6px; padding:8px 10px;");
                    __builder.OpenElement(291, "div");
                    __builder.AddAttribute(292, "style", "font-size:15px; font-weight:700; color:" + AccentDarkHex + ";");
                    __builder.AddContent(293, InvoiceTitle);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(294, "\r\n                    ");
                    __builder.OpenElement(295, "div");
                    __builder.AddAttribute(296, "style", "font-size:12px; color:#374151;");
                    __builder.AddContent(297, "No. ");
                    __builder.AddContent(298, InvoiceNo);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(299, "\r\n                    ");
                    __builder.OpenElement(300, "div");
                    __builder.AddAttribute(301, "style", "font-size:12px; color:#374151;");
                    __builder.AddContent(302, "Date: ");
                    __builder.AddContent(303, InvoiceDate?.ToString("dd MMM yyyy"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else if (IsMinimal)
                {
                    // The minimal header leaves out the GSTIN and drug licence lines and shows
                    // only store name, title, number and date.
                    __builder.OpenElement(304, "div");
                    __builder.AddAttribute(305, "style", "padding:" + (18 + SealPush) + "px 20px; border-bottom:2px solid " + AccentHex + "; display:flex; justify-content:space-between; align-items:flex-start;");
                    __builder.OpenElement(306, "div");
                    __builder.AddAttribute(307, "style", "font-size:20px; font-weight:700; color:" + AccentDarkHex + ";");
                    __builder.AddContent(308, StoreName);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(309, "\r\n                ");
                    __builder.OpenElement(310, "div");
                    __builder.AddAttribute(311, "style", "text-align:right;");
                    __builder.OpenElement(312, "div");
                    __builder.AddAttribute(313, "style", "font-size:14px; font-weight:700; color:" + AccentDarkHex + "; text-transform:uppercase; letter-spacing:1px;");
                    __builder.AddContent(314, InvoiceTitle);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(315, "\r\n                    ");
                    __builder.OpenElement(316, "div");
                    __builder.AddAttribute(317, "style", "font-size:11px; color:#555; margin-top:2px;");
                    __builder.AddContent(318, "No. ");
                    __builder.AddContent(319, InvoiceNo);
                    // The middle-dot separator is added as markup, and the number and date share
                    // one line.
                    __builder.AddMarkupContent(320, " · ");
                    __builder.AddContent(321, InvoiceDate?.ToString("dd MMM yyyy"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else
                {
                    // Default header, used for "modern" and for any template name that matches
                    // none of the checks above.
                    __builder.OpenElement(322, "div");
                    __builder.AddAttribute(323, "style", "background-color:" + AccentHex + "; color:#fff; padding:" + (18 + SealPush) + "px 24px; display:flex; justify-content:space-between; align-items:flex-start;");
                    __builder.OpenElement(324, "div");
                    __builder.OpenElement(325, "div");
                    __builder.AddAttribute(326, "style", "font-size:20px; font-weight:700;");
                    __builder.AddContent(327, StoreName);
                    __builder.CloseElement();
                    if (!string.IsNullOrEmpty(StoreGST))
                    {
                        __builder.OpenElement(328, "div");
                        __builder.AddAttribute(329, "style", "font-size:11px; margin-top:3px; opacity:0.9;");
                        __builder.AddContent(330, "GSTIN: ");
                        __builder.AddContent(331, StoreGST);
                        __builder.CloseElement();
                    }
                    if (!string.IsNullOrEmpty(StoreDL))
                    {
                        __builder.OpenElement(332, "div");
                        __builder.AddAttribute(333, "style", "font-size:11px; margin-top:3px; opacity:0.9;");
                        __builder.AddContent(334, "Drug Lic. No.: ");
                        __builder.AddContent(335, StoreDL);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(336, "\r\n                ");
                    __builder.OpenElement(337, "div");
                    __builder.AddAttribute(338, "style", "text-align:right;");
                    __builder.OpenElement(339, "div");
                    __builder.AddAttribute(340, "style", "font-size:18px; font-weight:700; text-transform:uppercase;");
                    __builder.AddContent(341, InvoiceTitle);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(342, "\r\n                    ");
                    __builder.OpenElement(343, "div");
                    __builder.AddAttribute(344, "style", "font-size:12px; margin-top:4px; opacity:0.9;");
                    __builder.AddContent(345, "No. ");
                    __builder.AddContent(346, InvoiceNo);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(347, "\r\n                    ");
                    __builder.OpenElement(348, "div");
                    __builder.AddAttribute(349, "style", "font-size:12px; opacity:0.9;");
                    __builder.AddContent(350, "Date: ");
                    __builder.AddContent(351, InvoiceDate?.ToString("dd MMM yyyy"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // Picks the bill-to background per template. Professional and the default use the
                // light accent, classic uses #f9f9f9, minimal #fafafa, and business landscape
                // #f9fbff. The pharma value is never used, because that template draws its own
                // bill-to block.
                string billToBackground = IsProfessional ? AccentLightHex : (IsClassic ? "#f9f9f9" : (IsMinimal ? "#fafafa" : (IsPharmaLandscape ? "#f8fafc" : (IsBusinessLandscape ? "#f9fbff" : AccentLightHex))));
                // The same border value is applied to the left and right edges. Minimal and both
                // landscape templates get a soft accent line, professional and the default get
                // "none", and classic gets an empty value.
                string billToBorder = IsClassic ? "" : (IsMinimal ? ("1px solid " + AccentSoftHex) : (IsLandscapeTemplate ? ("1px solid " + AccentSoftHex) : "none"));
                // Pharma bill-to is a two-column grid at a 1.6 to 0.8 ratio. Party details sit on
                // the left, and the document title and place of supply sit on the right. Email is
                // not shown in this template.
                if (IsPharmaLandscape)
                {
                    __builder.OpenElement(352, "div");
                    __builder.AddAttribute(353, "style", "border-bottom:1px dashed #111; padding:8px 10px;");
                    __builder.OpenElement(354, "div");
                    __builder.AddAttribute(355, "style", "display:grid; grid-template-columns:1.6fr 0.8fr; gap:0;");
                    __builder.OpenElement(356, "div");
                    __builder.AddAttribute(357, "style", "padding-right:10px; border-right:1px solid #111;");
                    __builder.AddMarkupContent(358, "<div style=\"font-size:12px; font-weight:700;\">TO</div>\r\n                        ");
                    __builder.OpenElement(359, "div");
                    __builder.AddAttribute(360, "style", "font-size:13px; font-weight:700;");
                    __builder.AddContent(361, PartyName);
                    __builder.CloseElement();
                    if (!string.IsNullOrEmpty(PartyAddress))
                    {
                        __builder.OpenElement(362, "div");
                        __builder.AddAttribute(363, "style", "font-size:12px;");
                        __builder.AddContent(364, PartyAddress);
                        __builder.CloseElement();
                    }
                    if (!string.IsNullOrEmpty(PartyMobileDisplay))
                    {
                        __builder.OpenElement(365, "div");
                        __builder.AddAttribute(366, "style", "font-size:12px;");
                        __builder.AddContent(367, "Ph: ");
                        __builder.AddContent(368, PartyMobileDisplay);
                        __builder.CloseElement();
                    }
                    if (!string.IsNullOrEmpty(PartyGST))
                    {
                        __builder.OpenElement(369, "div");
                        __builder.AddAttribute(370, "style", "font-size:12px;");
                        __builder.AddContent(371, "GST NO: ");
                        __builder.AddContent(372, PartyGST);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(373, "\r\n                    ");
                    __builder.OpenElement(374, "div");
                    __builder.AddAttribute(375, "style", "padding-left:10px;");
                    __builder.OpenElement(376, "div");
                    __builder.AddAttribute(377, "style", "font-size:12px; font-weight:700;");
                    // The type-specific title is placed here because the pharma header above
                    // prints a fixed heading.
                    __builder.AddContent(378, InvoiceTitle);
                    __builder.CloseElement();
                    if (!string.IsNullOrEmpty(PlaceOfSupply))
                    {
                        __builder.OpenElement(379, "div");
                        __builder.AddAttribute(380, "style", "font-size:12px;");
                        __builder.AddContent(381, "Place of supply: ");
                        __builder.AddContent(382, PlaceOfSupply);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else
                {
                    // Bill-to block for every other page template. Party details go on the left
                    // and an optional Place of Supply column goes on the right. Landscape
                    // templates use tighter padding.
                    __builder.OpenElement(383, "div");
                    __builder.AddAttribute(384, "style", "background:" + billToBackground + "; border-left:" + billToBorder + "; border-right:" + billToBorder + "; padding:" + (IsLandscapeTemplate ? "10px 20px" : "12px 24px") + "; display:flex; justify-content:space-between; align-items:flex-start; gap:16px;");
                    __builder.OpenElement(385, "div");
                    __builder.AddMarkupContent(386, "<div style=\"font-size:10px; text-transform:uppercase; color:#666; font-weight:600; margin-bottom:3px;\">Bill To</div>\r\n                    ");
                    __builder.OpenElement(387, "div");
                    __builder.AddAttribute(388, "style", "font-weight:700; font-size:14px;");
                    __builder.AddContent(389, PartyName);
                    __builder.CloseElement();
                    if (!string.IsNullOrEmpty(PartyAddress))
                    {
                        __builder.OpenElement(390, "div");
                        __builder.AddAttribute(391, "style", "font-size:11px; color:#444; margin-top:2px;");
                        __builder.AddContent(392, PartyAddress);
                        __builder.CloseElement();
                    }
                    if (!string.IsNullOrEmpty(PartyGST))
                    {
                        __builder.OpenElement(393, "div");
                        __builder.AddAttribute(394, "style", "font-size:11px; color:#444;");
                        __builder.AddContent(395, "GSTIN: ");
                        __builder.AddContent(396, PartyGST);
                        __builder.CloseElement();
                    }
                    if (!string.IsNullOrEmpty(PartyMobileDisplay))
                    {
                        __builder.OpenElement(397, "div");
                        __builder.AddAttribute(398, "style", "font-size:11px; color:#444;");
                        __builder.AddContent(399, "Mob: ");
                        __builder.AddContent(400, PartyMobileDisplay);
                        __builder.CloseElement();
                    }
                    // Email is printed only in this block; the thermal receipt and the pharma
                    // layout leave it out.
                    if (!string.IsNullOrEmpty(PartyEmail))
                    {
                        __builder.OpenElement(401, "div");
                        __builder.AddAttribute(402, "style", "font-size:11px; color:#444;");
                        __builder.AddContent(403, "Email: ");
                        __builder.AddContent(404, PartyEmail);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    // The Place of Supply column is written only when the value is non-empty. The
                    // flex row then holds just the party block, which stays on the left.
                    if (!string.IsNullOrEmpty(PlaceOfSupply))
                    {
                        __builder.OpenElement(405, "div");
                        __builder.AddAttribute(406, "style", "text-align:right;");
                        __builder.AddMarkupContent(407, "<div style=\"font-size:10px; text-transform:uppercase; color:#666; font-weight:600; margin-bottom:3px;\">Place of Supply</div>\r\n                        ");
                        __builder.OpenElement(408, "div");
                        __builder.AddAttribute(409, "style", "font-size:12px;");
                        __builder.AddContent(410, PlaceOfSupply);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                // The header colour is reused for the Grand Total row further down, so the table
                // head and the total bar match. Classic, minimal and pharma use the dark accent,
                // and the others use the base accent. The pharma table head uses its own light
                // tint, but its Grand Total row still uses this dark value.
                string headerBackground = IsProfessional ? AccentHex : (IsClassic ? AccentDarkHex : (IsMinimal ? AccentDarkHex : (IsPharmaLandscape ? AccentDarkHex : (IsBusinessLandscape ? AccentHex : AccentHex))));
                string headerForeground = "#fff";
                // Classic rows are separated by the soft accent colour; every other template uses
                // a neutral grey rule.
                string rowBorder = IsClassic ? ("1px solid " + AccentSoftHex) : "1px solid #e8e8e8";
                // Optional columns are decided once for the whole table. The header cells and
                // every row then test the same two booleans, which keeps the cell count per row
                // equal to the header count.
                bool showDiscountColumn = HasDiscounts;
                // The tax column depends on the invoice's total tax, not on single items. If any
                // tax exists, the column appears and untaxed lines show "-".
                bool showTaxColumn = TotalTax > 0m;
                // Pharma table with seven fixed columns. It has no row numbers, no currency symbol
                // and no batch line, and the GST% and Disc% columns are always present, even when
                // every value is zero.
                if (IsPharmaLandscape)
                {
                    __builder.OpenElement(411, "div");
                    __builder.AddAttribute(412, "style", "border-top:1px dashed #111; border-bottom:1px dashed #111; margin-top:6px;");
                    __builder.OpenElement(413, "table");
                    __builder.AddAttribute(414, "style", "width:100%; border-collapse:collapse; margin-top:0;");
                    __builder.OpenElement(415, "thead");
                    __builder.OpenElement(416, "tr");
                    __builder.AddAttribute(417, "style", "background:" + AccentLightHex + "; color:#111; font-size:12px; text-transform:uppercase;");
                    __builder.AddMarkupContent(418, "<th style=\"padding:6px 8px; text-align:left; border-right:1px dashed #666;\">Item Name</th>\r\n                            ");
                    __builder.AddMarkupContent(419, "<th style=\"padding:6px 8px; text-align:center; border-right:1px dashed #666;\">HSN</th>\r\n                            ");
                    __builder.AddMarkupContent(420, "<th style=\"padding:6px 8px; text-align:center; border-right:1px dashed #666;\">Qnty/Deal</th>\r\n                            ");
                    __builder.AddMarkupContent(421, "<th style=\"padding:6px 8px; text-align:right; border-right:1px dashed #666;\">Rate</th>\r\n                            ");
                    __builder.AddMarkupContent(422, "<th style=\"padding:6px 8px; text-align:right; border-right:1px dashed #666;\">GST%</th>\r\n                            ");
                    __builder.AddMarkupContent(423, "<th style=\"padding:6px 8px; text-align:right; border-right:1px dashed #666;\">Disc%</th>\r\n                            ");
                    __builder.AddMarkupContent(424, "<th style=\"padding:6px 8px; text-align:right;\">Amount</th>");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(425, "\r\n                    ");
                    __builder.OpenElement(426, "tbody");
                    if (!IsPurchase)
                    {
                        if (SalesData?.SalesDetails != null)
                        {
                            foreach (AddSalesDetail item in SalesData.SalesDetails)
                            {
                                decimal lineTotal = item.LineTotal > 0m ? item.LineTotal : item.GetLineTotal(SalesData.AdditionalDiscount);
                                __builder.OpenElement(427, "tr");
                                __builder.AddAttribute(428, "style", "border-top:1px dashed #aaa;");
                                __builder.OpenElement(429, "td");
                                __builder.AddAttribute(430, "style", "padding:6px 8px; border-right:1px dashed #aaa;");
                                __builder.AddContent(431, item.ProductName);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(432, "\r\n                                ");
                                __builder.OpenElement(433, "td");
                                __builder.AddAttribute(434, "style", "padding:6px 8px; text-align:center; border-right:1px dashed #aaa;");
                                // An empty HSN prints "-", so the cell is never blank in the ruled
                                // layout.
                                __builder.AddContent(435, string.IsNullOrEmpty(item.HSNCode) ? "-" : item.HSNCode);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(436, "\r\n                                ");
                                __builder.OpenElement(437, "td");
                                __builder.AddAttribute(438, "style", "padding:6px 8px; text-align:center; border-right:1px dashed #aaa;");
                                __builder.AddContent(439, item.Quantity);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(440, "\r\n                                ");
                                __builder.OpenElement(441, "td");
                                __builder.AddAttribute(442, "style", "padding:6px 8px; text-align:right; border-right:1px dashed #aaa;");
                                __builder.AddContent(443, item.UnitPrice.ToString("N2"));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(444, "\r\n                                ");
                                __builder.OpenElement(445, "td");
                                __builder.AddAttribute(446, "style", "padding:6px 8px; text-align:right; border-right:1px dashed #aaa;");
                                // Tax rate and discount print with one decimal and no percent
                                // sign, because the header carries it. For example, 12 prints as
                                // "12.0" and 0 as "0.0".
                                __builder.AddContent(447, item.TaxRate.ToString("N1"));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(448, "\r\n                                ");
                                __builder.OpenElement(449, "td");
                                __builder.AddAttribute(450, "style", "padding:6px 8px; text-align:right; border-right:1px dashed #aaa;");
                                __builder.AddContent(451, item.DiscountPercentage.ToString("N1"));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(452, "\r\n                                ");
                                __builder.OpenElement(453, "td");
                                __builder.AddAttribute(454, "style", "padding:6px 8px; text-align:right; font-weight:700;");
                                __builder.AddContent(455, lineTotal.ToString("N2"));
                                __builder.CloseElement();
                                __builder.CloseElement();
                            }
                        }
                    }
                    else if (PurchaseData?.PurchaseDetails != null)
                    {
                        // Purchase rows repeat the pharma sales row layout exactly. A column
                        // change must be made in both loops, or the two kinds of document will not
                        // match the shared header.
                        foreach (GetPurchaseDetail item in PurchaseData.PurchaseDetails)
                        {
                            decimal lineTotal = item.LineTotal > 0m ? item.LineTotal : item.GetLineTotal(PurchaseData.AdditionalDiscount);
                            __builder.OpenElement(456, "tr");
                            __builder.AddAttribute(457, "style", "border-top:1px dashed #aaa;");
                            __builder.OpenElement(458, "td");
                            __builder.AddAttribute(459, "style", "padding:6px 8px; border-right:1px dashed #aaa;");
                            __builder.AddContent(460, item.ProductName);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(461, "\r\n                                ");
                            __builder.OpenElement(462, "td");
                            __builder.AddAttribute(463, "style", "padding:6px 8px; text-align:center; border-right:1px dashed #aaa;");
                            __builder.AddContent(464, string.IsNullOrEmpty(item.HSNCode) ? "-" : item.HSNCode);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(465, "\r\n                                ");
                            __builder.OpenElement(466, "td");
                            __builder.AddAttribute(467, "style", "padding:6px 8px; text-align:center; border-right:1px dashed #aaa;");
                            __builder.AddContent(468, item.Quantity);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(469, "\r\n                                ");
                            __builder.OpenElement(470, "td");
                            __builder.AddAttribute(471, "style", "padding:6px 8px; text-align:right; border-right:1px dashed #aaa;");
                            __builder.AddContent(472, item.UnitPrice.ToString("N2"));
                            __builder.CloseElement();
                            __builder.AddMarkupContent(473, "\r\n                                ");
                            __builder.OpenElement(474, "td");
                            __builder.AddAttribute(475, "style", "padding:6px 8px; text-align:right; border-right:1px dashed #aaa;");
                            __builder.AddContent(476, item.TaxRate.ToString("N1"));
                            __builder.CloseElement();
                            __builder.AddMarkupContent(477, "\r\n                                ");
                            __builder.OpenElement(478, "td");
                            __builder.AddAttribute(479, "style", "padding:6px 8px; text-align:right; border-right:1px dashed #aaa;");
                            __builder.AddContent(480, item.DiscountPercentage.ToString("N1"));
                            __builder.CloseElement();
                            __builder.AddMarkupContent(481, "\r\n                                ");
                            __builder.OpenElement(482, "td");
                            __builder.AddAttribute(483, "style", "padding:6px 8px; text-align:right; font-weight:700;");
                            __builder.AddContent(484, lineTotal.ToString("N2"));
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else
                {
                    // Standard table for every non-thermal, non-pharma template. Its columns are
                    // #, Product/HSN, Qty and Rate, then optional Disc% and GST%/Tax%, then
                    // Amount. Classic removes the top margin so the table meets the bill-to block
                    // directly.
                    __builder.OpenElement(485, "div");
                    __builder.AddAttribute(486, "style", "padding:0;");
                    __builder.OpenElement(487, "table");
                    __builder.AddAttribute(488, "style", "width:100%; border-collapse:collapse; margin-top:" + (IsClassic ? "0" : "12px") + ";");
                    __builder.OpenElement(489, "thead");
                    __builder.OpenElement(490, "tr");
                    __builder.AddAttribute(491, "style", "background:" + headerBackground + "; color:" + headerForeground + "; font-size:11px; text-transform:uppercase; letter-spacing:0.5px;");
                    __builder.AddMarkupContent(492, "<th style=\"padding:8px 10px; text-align:left; font-weight:600;\">#</th>\r\n                            ");
                    __builder.AddMarkupContent(493, "<th style=\"padding:8px 10px; text-align:left; font-weight:600;\">Product / HSN</th>\r\n                            ");
                    __builder.AddMarkupContent(494, "<th style=\"padding:8px 10px; text-align:center; font-weight:600;\">Qty</th>\r\n                            ");
                    __builder.AddMarkupContent(495, "<th style=\"padding:8px 10px; text-align:right; font-weight:600;\">Rate</th>");
                    // This condition must stay identical to the matching row checks in both loops.
                    // A header cell without a matching row cell shifts every following column.
                    if (showDiscountColumn)
                    {
                        __builder.AddMarkupContent(496, "<th style=\"padding:8px 10px; text-align:right; font-weight:600;\">Disc%</th>");
                    }
                    if (showTaxColumn)
                    {
                        __builder.OpenElement(497, "th");
                        __builder.AddAttribute(498, "style", "padding:8px 10px; text-align:right; font-weight:600;");
                        // The header reads "GST%" when the record is marked GST-applicable and
                        // "Tax%" otherwise. The row cells are the same either way.
                        __builder.AddContent(499, IsGSTApplicable ? "GST%" : "Tax%");
                        __builder.CloseElement();
                    }
                    __builder.AddMarkupContent(500, "<th style=\"padding:8px 10px; text-align:right; font-weight:600;\">Amount</th>");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(501, "\r\n                    ");
                    __builder.OpenElement(502, "tbody");
                    // One counter drives both the "#" column and the zebra striping. It starts at
                    // 1 so the first row is white.
                    int rowNumber = 1;
                    if (!IsPurchase)
                    {
                        if (SalesData?.SalesDetails != null)
                        {
                            foreach (AddSalesDetail item in SalesData.SalesDetails)
                            {
                                // Even rows are tinted: #f8fafc in minimal, the light accent
                                // elsewhere. Odd rows stay white. For example, rows 1 and 3 are
                                // white and row 2 is tinted.
                                string rowBackground = (rowNumber % 2 == 0) ? (IsMinimal ? "#f8fafc" : AccentLightHex) : "#fff";
                                decimal lineTotal = item.LineTotal > 0m ? item.LineTotal : item.GetLineTotal(SalesData.AdditionalDiscount);
                                __builder.OpenElement(503, "tr");
                                __builder.AddAttribute(504, "style", "background:" + rowBackground + "; border-bottom:" + rowBorder + ";");
                                __builder.OpenElement(505, "td");
                                __builder.AddAttribute(506, "style", "padding:7px 10px; font-size:12px;");
                                __builder.AddContent(507, rowNumber);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(508, "\r\n                                ");
                                __builder.OpenElement(509, "td");
                                __builder.AddAttribute(510, "style", "padding:7px 10px; font-size:12px;");
                                __builder.OpenElement(511, "span");
                                __builder.AddAttribute(512, "style", "font-weight:500;");
                                __builder.AddContent(513, item.ProductName);
                                __builder.CloseElement();
                                if (!string.IsNullOrEmpty(item.HSNCode))
                                {
                                    // HSN and batch are stacked under the product name with line
                                    // breaks, so the column count stays fixed whatever details an
                                    // item has.
                                    __builder.AddMarkupContent(514, "<br>");
                                    __builder.OpenElement(515, "span");
                                    __builder.AddAttribute(516, "style", "font-size:10px; color:#666;");
                                    __builder.AddContent(517, "HSN: ");
                                    __builder.AddContent(518, item.HSNCode);
                                    __builder.CloseElement();
                                }
                                if (!string.IsNullOrEmpty(item.BatchDisplay))
                                {
                                    __builder.AddMarkupContent(519, "<br>");
                                    __builder.OpenElement(520, "span");
                                    __builder.AddAttribute(521, "style", "font-size:10px; color:#666;");
                                    __builder.AddContent(522, "Batch: ");
                                    __builder.AddContent(523, item.BatchDisplay);
                                    __builder.CloseElement();
                                }
                                __builder.CloseElement();
                                __builder.AddMarkupContent(524, "\r\n                                ");
                                __builder.OpenElement(525, "td");
                                __builder.AddAttribute(526, "style", "padding:7px 10px; text-align:center; font-size:12px;");
                                __builder.AddContent(527, item.Quantity);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(528, "\r\n                                ");
                                __builder.OpenElement(529, "td");
                                __builder.AddAttribute(530, "style", "padding:7px 10px; text-align:right; font-size:12px;");
                                __builder.AddContent(531, Sym);
                                __builder.AddContent(532, item.UnitPrice.ToString("N2"));
                                __builder.CloseElement();
                                if (showDiscountColumn)
                                {
                                    __builder.OpenElement(533, "td");
                                    __builder.AddAttribute(534, "style", "padding:7px 10px; text-align:right; font-size:12px;");
                                    // Each row shows its own discount or a dash. For example, 7.5
                                    // prints "7.5%" and 0 prints "-", which can happen because the
                                    // column appears when any item is discounted.
                                    __builder.AddContent(535, item.DiscountPercentage > 0m ? item.DiscountPercentage.ToString("N1") + "%" : "-");
                                    __builder.CloseElement();
                                }
                                if (showTaxColumn)
                                {
                                    __builder.OpenElement(536, "td");
                                    __builder.AddAttribute(537, "style", "padding:7px 10px; text-align:right; font-size:12px;");
                                    // The tax rate prints as a whole number with a percent sign,
                                    // for example 18 prints "18%". A zero rate prints "-".
                                    __builder.AddContent(538, item.TaxRate > 0m ? item.TaxRate.ToString("N0") + "%" : "-");
                                    __builder.CloseElement();
                                }
                                __builder.OpenElement(539, "td");
                                __builder.AddAttribute(540, "style", "padding:7px 10px; text-align:right; font-size:12px; font-weight:600;");
                                __builder.AddContent(541, Sym);
                                __builder.AddContent(542, lineTotal.ToString("N2"));
                                __builder.CloseElement();
                                __builder.CloseElement();
                                rowNumber++;
                            }
                        }
                    }
                    else if (PurchaseData?.PurchaseDetails != null)
                    {
                        // Purchase rows mirror the sales rows cell for cell, including striping
                        // and the conditional columns. Edits to one loop belong in the other as
                        // well.
                        foreach (GetPurchaseDetail item in PurchaseData.PurchaseDetails)
                        {
                            string rowBackground = (rowNumber % 2 == 0) ? (IsMinimal ? "#f8fafc" : AccentLightHex) : "#fff";
                            decimal lineTotal = item.LineTotal > 0m ? item.LineTotal : item.GetLineTotal(PurchaseData.AdditionalDiscount);
                            __builder.OpenElement(543, "tr");
                            __builder.AddAttribute(544, "style", "background:" + rowBackground + "; border-bottom:" + rowBorder + ";");
                            __builder.OpenElement(545, "td");
                            __builder.AddAttribute(546, "style", "padding:7px 10px; font-size:12px;");
                            __builder.AddContent(547, rowNumber);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(548, "\r\n                                ");
                            __builder.OpenElement(549, "td");
                            __builder.AddAttribute(550, "style", "padding:7px 10px; font-size:12px;");
                            __builder.OpenElement(551, "span");
                            __builder.AddAttribute(552, "style", "font-weight:500;");
                            __builder.AddContent(553, item.ProductName);
                            __builder.CloseElement();
                            if (!string.IsNullOrEmpty(item.HSNCode))
                            {
                                __builder.AddMarkupContent(554, "<br>");
                                __builder.OpenElement(555, "span");
                                __builder.AddAttribute(556, "style", "font-size:10px; color:#666;");
                                __builder.AddContent(557, "HSN: ");
                                __builder.AddContent(558, item.HSNCode);
                                __builder.CloseElement();
                            }
                            if (!string.IsNullOrEmpty(item.BatchDisplay))
                            {
                                __builder.AddMarkupContent(559, "<br>");
                                __builder.OpenElement(560, "span");
                                __builder.AddAttribute(561, "style", "font-size:10px; color:#666;");
                                __builder.AddContent(562, "Batch: ");
                                __builder.AddContent(563, item.BatchDisplay);
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                            __builder.AddMarkupContent(564, "\r\n                                ");
                            __builder.OpenElement(565, "td");
                            __builder.AddAttribute(566, "style", "padding:7px 10px; text-align:center; font-size:12px;");
                            __builder.AddContent(567, item.Quantity);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(568, "\r\n                                ");
                            __builder.OpenElement(569, "td");
                            __builder.AddAttribute(570, "style", "padding:7px 10px; text-align:right; font-size:12px;");
                            __builder.AddContent(571, Sym);
                            __builder.AddContent(572, item.UnitPrice.ToString("N2"));
                            __builder.CloseElement();
                            if (showDiscountColumn)
                            {
                                __builder.OpenElement(573, "td");
                                __builder.AddAttribute(574, "style", "padding:7px 10px; text-align:right; font-size:12px;");
                                __builder.AddContent(575, item.DiscountPercentage > 0m ? item.DiscountPercentage.ToString("N1") + "%" : "-");
                                __builder.CloseElement();
                            }
                            if (showTaxColumn)
                            {
                                __builder.OpenElement(576, "td");
                                __builder.AddAttribute(577, "style", "padding:7px 10px; text-align:right; font-size:12px;");
                                __builder.AddContent(578, item.TaxRate > 0m ? item.TaxRate.ToString("N0") + "%" : "-");
                                __builder.CloseElement();
                            }
                            __builder.OpenElement(579, "td");
                            __builder.AddAttribute(580, "style", "padding:7px 10px; text-align:right; font-size:12px; font-weight:600;");
                            __builder.AddContent(581, Sym);
                            __builder.AddContent(582, lineTotal.ToString("N2"));
                            __builder.CloseElement();
                            __builder.CloseElement();
                            rowNumber++;
                        }
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // The Items Total line appears only when a discount or GST breakdown follows it.
                // Without those, the gross item total would simply repeat the Grand Total context.
                bool showItemsTotal = ItemDiscountTotal > 0m || AdditionalDiscount > 0m || IsGSTApplicable;
                __builder.OpenElement(583, "div");
                __builder.AddAttribute(584, "style", "display:flex; justify-content:flex-end; padding:12px 0 0 0;");
                __builder.OpenElement(585, "div");
                // The summary box is right-aligned by the outer flex container, and landscape
                // templates give it a wider minimum (330px against 240px).
                __builder.AddAttribute(586, "style", "min-width:" + (IsLandscapeTemplate ? "330px" : "240px") + ";");
                __builder.OpenElement(587, "table");
                // Only the pharma template frames the summary with a dashed border, to match its
                // dashed item table.
                __builder.AddAttribute(588, "style", "width:100%; border-collapse:collapse; font-size:12px; border:" + (IsPharmaLandscape ? "1px dashed #777" : "none") + ";");
                if (showItemsTotal)
                {
                    __builder.OpenElement(589, "tr");
                    __builder.AddMarkupContent(590, "<td style=\"padding:4px 10px; color:#555;\">Items Total</td>\r\n                            ");
                    __builder.OpenElement(591, "td");
                    __builder.AddAttribute(592, "style", "text-align:right; padding:4px 10px; color:#555;");
                    __builder.AddContent(593, Sym);
                    __builder.AddContent(594, ItemTotal.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                if (ItemDiscountTotal > 0m)
                {
                    __builder.OpenElement(595, "tr");
                    __builder.AddMarkupContent(596, "<td style=\"padding:4px 10px; color:#555;\">Item Discount</td>\r\n                            ");
                    __builder.OpenElement(597, "td");
                    __builder.AddAttribute(598, "style", "text-align:right; padding:4px 10px; color:#555;");
                    __builder.AddContent(599, "-");
                    __builder.AddContent(600, Sym);
                    __builder.AddContent(601, ItemDiscountTotal.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                if (AdditionalDiscount > 0m)
                {
                    // The additional discount is a percentage applied after item discounts. For
                    // example, an item total of 1000 with 100 item discount and 5% additional
                    // gives (1000-100)*5/100 = 45.00. It is computed here only for display and is
                    // not stored.
                    decimal additionalDiscountAmount = (ItemTotal - ItemDiscountTotal) * AdditionalDiscount / 100m;
                    __builder.OpenElement(602, "tr");
                    __builder.OpenElement(603, "td");
                    __builder.AddAttribute(604, "style", "padding:4px 10px; color:#555;");
                    __builder.AddContent(605, "Add. Discount (");
                    __builder.AddContent(606, AdditionalDiscount.ToString("N1"));
                    __builder.AddContent(607, "%)");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(608, "\r\n                            ");
                    __builder.OpenElement(609, "td");
                    __builder.AddAttribute(610, "style", "text-align:right; padding:4px 10px; color:#555;");
                    __builder.AddContent(611, "-");
                    __builder.AddContent(612, Sym);
                    __builder.AddContent(613, additionalDiscountAmount.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // Same tax priority as the receipt: CGST with SGST, else IGST, else a generic Tax
                // row, else nothing.
                if (CGSTAmount > 0m)
                {
                    __builder.OpenElement(614, "tr");
                    __builder.AddMarkupContent(615, "<td style=\"padding:4px 10px;\">CGST</td>\r\n                            ");
                    __builder.OpenElement(616, "td");
                    __builder.AddAttribute(617, "style", "text-align:right; padding:4px 10px;");
                    __builder.AddContent(618, Sym);
                    __builder.AddContent(619, CGSTAmount.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(620, "\r\n                        ");
                    __builder.OpenElement(621, "tr");
                    __builder.AddMarkupContent(622, "<td style=\"padding:4px 10px;\">SGST</td>\r\n                            ");
                    __builder.OpenElement(623, "td");
                    __builder.AddAttribute(624, "style", "text-align:right; padding:4px 10px;");
                    __builder.AddContent(625, Sym);
                    __builder.AddContent(626, SGSTAmount.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else if (IGSTAmount > 0m)
                {
                    __builder.OpenElement(627, "tr");
                    __builder.AddMarkupContent(628, "<td style=\"padding:4px 10px;\">IGST</td>\r\n                            ");
                    __builder.OpenElement(629, "td");
                    __builder.AddAttribute(630, "style", "text-align:right; padding:4px 10px;");
                    __builder.AddContent(631, Sym);
                    __builder.AddContent(632, IGSTAmount.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else if (TotalTax > 0m)
                {
                    __builder.OpenElement(633, "tr");
                    __builder.AddMarkupContent(634, "<td style=\"padding:4px 10px;\">Tax</td>\r\n                            ");
                    __builder.OpenElement(635, "td");
                    __builder.AddAttribute(636, "style", "text-align:right; padding:4px 10px;");
                    __builder.AddContent(637, Sym);
                    __builder.AddContent(638, TotalTax.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                if (RoundOff != 0m)
                {
                    __builder.OpenElement(639, "tr");
                    __builder.AddMarkupContent(640, "<td style=\"padding:4px 10px; color:#555;\">Round-off</td>\r\n                            ");
                    __builder.OpenElement(641, "td");
                    __builder.AddAttribute(642, "style", "text-align:right; padding:4px 10px; color:#555;");
                    __builder.AddContent(643, Sym);
                    __builder.AddContent(644, RoundOff.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // The Grand Total row uses the table header's background and white text, so the
                // two coloured bars frame the invoice body.
                __builder.OpenElement(645, "tr");
                __builder.AddAttribute(646, "style", "background:" + headerBackground + "; color:" + headerForeground + "; font-weight:700; font-size:13px;");
                __builder.AddMarkupContent(647, "<td style=\"padding:8px 10px;\">Grand Total</td>\r\n                        ");
                __builder.OpenElement(648, "td");
                __builder.AddAttribute(649, "style", "text-align:right; padding:8px 10px;");
                __builder.AddContent(650, Sym);
                __builder.AddContent(651, GrandTotal.ToString("N2"));
                __builder.CloseElement();
                __builder.CloseElement();
                // The due-adjustment row appears only for sales credit notes and is shown in
                // orange to set it apart from cash movements.
                if (IsCreditNote && AdjustedToBalance > 0m)
                {
                    __builder.OpenElement(652, "tr");
                    __builder.AddMarkupContent(653, "<td style=\"padding:4px 10px; color:#e65100;\">Due Adjustment</td>\r\n                            ");
                    __builder.OpenElement(654, "td");
                    __builder.AddAttribute(655, "style", "text-align:right; padding:4px 10px; color:#e65100;");
                    __builder.AddContent(656, "-");
                    __builder.AddContent(657, Sym);
                    __builder.AddContent(658, AdjustedToBalance.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // Paid or refunded cash, in green. The label switches for credit notes while the
                // amount source stays PaidAmount.
                if (PaidAmount > 0m)
                {
                    __builder.OpenElement(659, "tr");
                    __builder.OpenElement(660, "td");
                    __builder.AddAttribute(661, "style", "padding:4px 10px; color:#2e7d32;");
                    __builder.AddContent(662, IsCreditNote ? "Cash Refunded" : "Paid");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(663, "\r\n                            ");
                    __builder.OpenElement(664, "td");
                    __builder.AddAttribute(665, "style", "text-align:right; padding:4px 10px; color:#2e7d32;");
                    __builder.AddContent(666, Sym);
                    __builder.AddContent(667, PaidAmount.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // Shown only when the clamped BalanceDue is positive. For credit notes it reads
                // "Still to Refund", and the amount already subtracts the due adjustment.
                if (BalanceDue > 0m)
                {
                    __builder.OpenElement(668, "tr");
                    __builder.AddAttribute(669, "style", "font-weight:600; color:#b71c1c;");
                    __builder.OpenElement(670, "td");
                    __builder.AddAttribute(671, "style", "padding:4px 10px;");
                    __builder.AddContent(672, IsCreditNote ? "Still to Refund" : "Balance Due");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(673, "\r\n                            ");
                    __builder.OpenElement(674, "td");
                    __builder.AddAttribute(675, "style", "text-align:right; padding:4px 10px;");
                    __builder.AddContent(676, Sym);
                    __builder.AddContent(677, BalanceDue.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                // Notes made only of whitespace are skipped here.
                if (!string.IsNullOrWhiteSpace(Notes))
                {
                    __builder.OpenElement(678, "div");
                    __builder.AddAttribute(679, "style", "margin-top:16px; padding:10px 16px; background:#f9f9f9; border-left:3px solid " + AccentHex + "; font-size:11px; color:#444;");
                    __builder.AddMarkupContent(680, "<div style=\"font-weight:600; margin-bottom:3px;\">Notes</div>\r\n                ");
                    __builder.OpenElement(681, "div");
                    __builder.AddContent(682, Notes);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // Payment terms print only when enabled and non-blank. pre-wrap keeps the line
                // breaks typed into the terms text.
                if (HasPaymentTerms)
                {
                    __builder.OpenElement(683, "div");
                    __builder.AddAttribute(684, "style", "margin-top:12px; padding:8px 0; border-top:1px dashed #777; font-size:11px; line-height:1.45; white-space:pre-wrap;");
                    __builder.AddContent(685, PaymentTermsText);
                    __builder.CloseElement();
                }
                else if (IsPharmaLandscape)
                {
                    // When no terms are printed, the pharma template shows a fixed two-line
                    // statement in the same dashed style. Other templates show nothing in that
                    // place.
                    __builder.AddMarkupContent(686, "<div style=\"margin-top:12px; padding:8px 0; border-top:1px dashed #777; font-size:11px; line-height:1.4;\"><div>Subject to Jurisdiction only. (Pre Authenticate)</div>\r\n                <div>On the assurance of the party that they have executed the indent (Sec.18 DrugACT 1940)</div></div>");
                }
                // margin-top:auto pins the footer to the bottom of the min-height column. Its top
                // rule is dropped when terms are shown, because the terms block already draws a
                // dashed rule just above.
                __builder.OpenElement(687, "div");
                __builder.AddAttribute(688, "style", "margin-top:auto; padding:12px 0 0 0; border-top:" + (HasPaymentTerms ? "none" : "1px solid #e0e0e0") + "; display:flex; justify-content:space-between; font-size:10px; color:#888;");
                __builder.OpenElement(689, "span");
                // Left footer text is the configured footer or, when that is blank, a default
                // thank-you line.
                __builder.AddContent(690, FooterLeftText);
                __builder.CloseElement();
                __builder.AddMarkupContent(691, "\r\n            ");
                __builder.AddMarkupContent(692, "<span>Generated by VALLARELBook</span>");
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        /// <summary>
        /// The sale to print. It is consulted only while PurchaseData is null.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public GetSales SalesData { get; set; }

        /// <summary>
        /// Setting this switches every derived field, the title and the stamp rules to purchase
        /// data, even if SalesData is also set.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public GetPurchase PurchaseData { get; set; }

        /// <summary>
        /// Template name, matched after trimming and lowercasing. The default "Modern" matches no
        /// explicit check and so takes the default header and the "rm-modern" class.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public string Template { get; set; } = "Modern";

        /// <summary>
        /// Colour name, matched case-insensitively by the four accent tables. A null or unknown
        /// name falls to the last arm of each table, so the palette stays consistent.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public string Color { get; set; } = "Blue";

        /// <summary>
        /// Used both as a raw CSS width and in an exact comparison with "58mm" to choose the font
        /// size.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public string ThermalWidth { get; set; } = "80mm";

        /// <summary>
        /// Written before every printed amount in the receipt and the standard table. The pharma
        /// item cells omit it.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public string CurrencySymbol { get; set; } = "₹";

        /// <summary>
        /// Enables terms, but they print only when PaymentTermsText also has non-whitespace
        /// content.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public bool IncludePaymentTerms { get; set; } = true;

        /// <summary>
        /// Free text printed as-is with its line breaks kept. It is shown only in page layouts, not
        /// on the receipt.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public string PaymentTermsText { get; set; } = string.Empty;

        /// <summary>
        /// Left footer text on page layouts. A blank value falls back to the default thank-you
        /// line.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public string InvoiceFooterText { get; set; } = string.Empty;

        /// <summary>
        /// Turning this off removes the seal, its spacer and the extra header padding all together,
        /// since all three check it.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public bool ShowStatusSeal { get; set; } = true;

        /// <summary>
        /// Normalises the template name for every layout check. For example, " Pharma-Landscape "
        /// becomes "pharma-landscape", and null becomes an empty string, which selects the default
        /// layout.
        /// </summary>
        private string TemplateKey => (Template ?? string.Empty).Trim().ToLowerInvariant();

        /// <summary>
        /// An exact match only, so a value such as "thermal80" gets the default page layout
        /// instead.
        /// </summary>
        private bool IsTherm => TemplateKey == "thermal";

        private bool IsClassic => TemplateKey == "classic";

        private bool IsMinimal => TemplateKey == "minimal";

        private bool IsProfessional => TemplateKey == "professional";

        /// <summary>
        /// Accepts three spellings: with a space, joined, or hyphenated. TemplateClass lists the
        /// same three, and the two must change together.
        /// </summary>
        private bool IsPharmaLandscape
        {
            get
            {
                string templateKey = TemplateKey;
                if (!(templateKey == "pharma landscape") && !(templateKey == "pharmalandscape"))
                {
                    return templateKey == "pharma-landscape";
                }
                return true;
            }
        }

        /// <summary>
        /// Accepts the same three spellings as the pharma check, for the business landscape
        /// template.
        /// </summary>
        private bool IsBusinessLandscape
        {
            get
            {
                string templateKey = TemplateKey;
                if (!(templateKey == "business landscape") && !(templateKey == "businesslandscape"))
                {
                    return templateKey == "business-landscape";
                }
                return true;
            }
        }

        /// <summary>
        /// True for either landscape template. It drives the width, font size, minimum height,
        /// bill-to padding and summary width.
        /// </summary>
        private bool IsLandscapeTemplate
        {
            get
            {
                if (!IsPharmaLandscape)
                {
                    return IsBusinessLandscape;
                }
                return true;
            }
        }

        /// <summary>
        /// Minimum page height feeding the column layout that pins the footer. Landscape templates
        /// use the shorter value.
        /// </summary>
        private string InvoiceMinHeight
        {
            get
            {
                if (!IsLandscapeTemplate)
                {
                    return "281mm";
                }
                return "194mm";
            }
        }

        /// <summary>
        /// Both conditions are required, and the footer border and the pharma fallback text key off
        /// the same result.
        /// </summary>
        private bool HasPaymentTerms
        {
            get
            {
                if (IncludePaymentTerms)
                {
                    return !string.IsNullOrWhiteSpace(PaymentTermsText);
                }
                return false;
            }
        }

        /// <summary>
        /// A blank or whitespace footer text gives the default thank-you line.
        /// </summary>
        private string FooterLeftText
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(InvoiceFooterText))
                {
                    return InvoiceFooterText;
                }
                return "Thank you for your business!";
            }
        }

        /// <summary>
        /// CSS class added to the page root. The keys must stay in step with the Is* checks above,
        /// or a template would get one header style with another template's class.
        /// </summary>
        private string TemplateClass => TemplateKey switch
        {
            "classic" => "rm-classic",
            "minimal" => "rm-minimal",
            "professional" => "rm-professional",
            "pharma landscape" => "rm-pharma-landscape",
            "pharmalandscape" => "rm-pharma-landscape",
            "pharma-landscape" => "rm-pharma-landscape",
            "business landscape" => "rm-business-landscape",
            "businesslandscape" => "rm-business-landscape",
            "business-landscape" => "rm-business-landscape",
            "thermal" => "rm-thermal",
            _ => "rm-modern",
        };

        /// <summary>
        /// Record kind is decided only by whether a purchase is supplied.
        /// </summary>
        private bool IsPurchase => PurchaseData != null;

        private string Sym => CurrencySymbol;

        /// <summary>
        /// For example, a sale whose Store is null prints "Store" as the heading.
        /// </summary>
        private string StoreName => ((!IsPurchase) ? SalesData?.Store?.StoreName : PurchaseData?.Store?.StoreName) ?? "Store";

        private string StoreDL => ((!IsPurchase) ? SalesData?.StoreDrugLicenseNo : PurchaseData?.StoreDrugLicenseNo) ?? "";

        /// <summary>
        /// For a purchase with no GSTIN, the inner fallback already yields an empty string; a sale
        /// relies on the outer one.
        /// </summary>
        private string StoreGST => (IsPurchase ? (PurchaseData?.StoreGSTIN ?? "") : SalesData?.StoreGSTIN) ?? "";

        /// <summary>
        /// Each party field is read from the active record and collapses to an empty string when
        /// the record, its Party or the field is null. The render code can therefore test these
        /// with IsNullOrEmpty alone.
        /// </summary>
        private string PartyName => ((!IsPurchase) ? SalesData?.Party?.Name : PurchaseData?.Party?.Name) ?? "";

        private string PartyAddress => ((!IsPurchase) ? SalesData?.Party?.Address : PurchaseData?.Party?.Address) ?? "";

        private string PartyGST => ((!IsPurchase) ? SalesData?.Party?.GSTIN : PurchaseData?.Party?.GSTIN) ?? "";

        private string PartyEmail => ((!IsPurchase) ? SalesData?.Party?.Email : PurchaseData?.Party?.Email) ?? "";

        private string PartyMobileRaw => ((!IsPurchase) ? SalesData?.Party?.Mobile : PurchaseData?.Party?.Mobile) ?? "";

        private string PartyCountryCode => ((!IsPurchase) ? SalesData?.Party?.CountryCode : PurchaseData?.Party?.CountryCode) ?? "";

        /// <summary>
        /// Joins the country code and the number. For example, code "+1" with number "12345" gives
        /// "+1 12345", because any leading "+" is trimmed before one is added back. An empty code
        /// gives the bare number, and an empty number hides the line.
        /// </summary>
        private string PartyMobileDisplay
        {
            get
            {
                if (!string.IsNullOrEmpty(PartyMobileRaw))
                {
                    if (!string.IsNullOrEmpty(PartyCountryCode))
                    {
                        return "+" + PartyCountryCode.TrimStart('+') + " " + PartyMobileRaw;
                    }
                    return PartyMobileRaw;
                }
                return "";
            }
        }

        /// <summary>
        /// A missing number prints as empty text after its label.
        /// </summary>
        private string InvoiceNo => ((!IsPurchase) ? SalesData?.InvoiceNo : PurchaseData?.InvoiceNo) ?? "";

        /// <summary>
        /// Stays nullable so callers can print nothing when the date is absent.
        /// </summary>
        private DateTime? InvoiceDate => (!IsPurchase) ? SalesData?.InvoiceDate : PurchaseData?.InvoiceDate;

        private string PlaceOfSupply => ((!IsPurchase) ? SalesData?.PlaceOfSupply : PurchaseData?.PlaceOfSupply) ?? "";

        private string Notes => ((!IsPurchase) ? SalesData?.Notes : PurchaseData?.Notes) ?? "";

        /// <summary>
        /// Every money total defaults to 0 when the record or field is null, so comparisons such as
        /// "&gt; 0m" simply hide the related rows.
        /// </summary>
        private decimal ItemTotal => (!IsPurchase ? SalesData?.ItemTotal : PurchaseData?.ItemTotal) ?? 0m;

        private decimal ItemDiscountTotal => (!IsPurchase ? SalesData?.ItemDiscountTotal : PurchaseData?.ItemDiscountTotal) ?? 0m;

        private decimal TotalTax => (!IsPurchase ? SalesData?.TotalTax : PurchaseData?.TotalTax) ?? 0m;

        private decimal RoundOff => (!IsPurchase ? SalesData?.RoundOff : PurchaseData?.RoundOff) ?? 0m;

        private decimal GrandTotal => (!IsPurchase ? SalesData?.GrandTotal : PurchaseData?.GrandTotal) ?? 0m;

        private decimal PaidAmount => (!IsPurchase ? SalesData?.PaidAmount : PurchaseData?.PaidAmount) ?? 0m;

        /// <summary>
        /// A percentage, not an amount. It is printed with "%" and converted to money only in the
        /// summary table.
        /// </summary>
        private decimal AdditionalDiscount => ((!IsPurchase) ? SalesData?.AdditionalDiscount : PurchaseData?.AdditionalDiscount) ?? 0m;

        /// <summary>
        /// Credit notes exist only on the sales side; a purchase never takes the credit-note
        /// labels.
        /// </summary>
        private bool IsCreditNote => !IsPurchase && SalesData?.SalesType == SalesTypeEnum.CreditNote;

        private decimal AdjustedToBalance => SalesData?.AdjustedToBalance ?? 0m;

        /// <summary>
        /// For a credit note, the adjustment is subtracted as well as the paid amount. For example,
        /// a total of 500, an adjustment of 200 and 100 paid leave 200 "Still to Refund". A sale of
        /// 1180 with 1200 paid gives max(0, -20) = 0, and the row is hidden.
        /// </summary>
        private decimal BalanceDue => Math.Max(0m, IsCreditNote ? (GrandTotal - AdjustedToBalance - PaidAmount) : (GrandTotal - PaidAmount));

        /// <summary>
        /// A null flag is treated as not GST-applicable. That gives a "Tax%" header and hides Items
        /// Total unless a discount is present.
        /// </summary>
        private bool IsGSTApplicable => (!IsPurchase ? SalesData?.IsGSTApplicable : PurchaseData?.IsGSTApplicable) ?? false;

        /// <summary>
        /// These feed only the tax-line choice. A positive CGST takes precedence over IGST,
        /// regardless of SGST.
        /// </summary>
        private decimal CGSTAmount => (!IsPurchase ? SalesData?.TotalCGST : PurchaseData?.TotalCGST) ?? 0m;

        private decimal SGSTAmount => (!IsPurchase ? SalesData?.TotalSGST : PurchaseData?.TotalSGST) ?? 0m;

        private decimal IGSTAmount => (!IsPurchase ? SalesData?.TotalIGST : PurchaseData?.TotalIGST) ?? 0m;

        /// <summary>
        /// True when any active-record item carries a positive discount percentage. A null item
        /// list counts as no discounts, which hides the Disc% column.
        /// </summary>
        private bool HasDiscounts
        {
            get
            {
                if (!IsPurchase && SalesData?.SalesDetails?.Any((AddSalesDetail d) => d.DiscountPercentage > 0m) == true)
                {
                    return true;
                }
                if (IsPurchase)
                {
                    return PurchaseData?.PurchaseDetails?.Any((GetPurchaseDetail d) => d.DiscountPercentage > 0m) ?? false;
                }
                return false;
            }
        }

        /// <summary>
        /// Maps the record type to the printed heading. A null type falls back to TAX INVOICE for
        /// sales and PURCHASE INVOICE for purchases, and any other enum value gets a generic
        /// heading.
        /// </summary>
        private string InvoiceTitle
        {
            get
            {
                if (IsPurchase)
                {
                    // Purchase types not listed here, including the null fallback, print "PURCHASE
                    // INVOICE".
                    return (PurchaseData?.PurchaseType ?? PurchaseTypeEnum.PurchaseInvoice) switch
                    {
                        PurchaseTypeEnum.PurchaseOrder => "PURCHASE ORDER",
                        PurchaseTypeEnum.PurchaseReturn => "PURCHASE RETURN",
                        PurchaseTypeEnum.DebitNote => "DEBIT NOTE",
                        _ => "PURCHASE INVOICE",
                    };
                }
                // Sales types not listed here print plain "INVOICE".
                return (SalesData?.SalesType ?? SalesTypeEnum.TaxInvoice) switch
                {
                    SalesTypeEnum.TaxInvoice => "TAX INVOICE",
                    SalesTypeEnum.Proforma => "PROFORMA INVOICE",
                    SalesTypeEnum.CreditNote => "CREDIT NOTE",
                    _ => "INVOICE",
                };
            }
        }

        // The status seal sits just above the template's header band. Push the
        // header's content DOWN by the same amount so the stamp never lands on
        // the title/GST/invoice-no text.
        private int SealPush => (ShowStatusSeal && !string.IsNullOrEmpty(StampText)) ? 6 : 0;

        // Corrugated 40-tooth seal edge.
        // Geometry shared across every accent colour so all badges match.
        private static readonly string SealEdgePath = BuildSealEdge(40, 49m, 44.5m);

        // Pre-rendered round badge shared by every template (colour = status).
        private string SealMarkup(int size)
        {
            // PAID gets a fixed three-line badge: a small "THANK YOU", a large word and a row of
            // stars. Every other stamp is a single word whose font size shrinks with its length:
            // over 8 characters 10.5, over 7 characters 12, else 17. "CANCELLED" (9 letters) gets
            // 10.5, and "RETURNED" or "REFUNDED" (8 letters) get 12.
            string text =
                (StampText == "PAID")
                ? "<text x=\"50\" y=\"37\" font-family=\"Arial,sans-serif\" text-anchor=\"middle\" fill=\"#fff\" "
                  + "font-size=\"7.6\" font-weight=\"700\" letter-spacing=\"0.5\">THANK YOU</text>"
                  + "<text x=\"50\" y=\"62\" font-family=\"Arial,sans-serif\" text-anchor=\"middle\" fill=\"#fff\" "
                  + "font-size=\"27\" font-weight=\"900\" letter-spacing=\"1\">PAID</text>"
                  + "<text x=\"50\" y=\"76\" font-family=\"Arial,sans-serif\" text-anchor=\"middle\" fill=\"#fff\" "
                  + "font-size=\"9\">★ ★ ★</text>"
                : ("<text x=\"50\" y=\"56\" "
                    + "font-family=\"Arial,sans-serif\" text-anchor=\"middle\" fill=\"#fff\" "
                    + $"font-size=\"{(((StampText.Length > 8) ? 10.5 : ((StampText.Length > 7) ? 12 : 17)))}\" font-weight=\"900\" "
                    + "letter-spacing=\"0.5\">" + StampText + "</text>");

            // Draws on a 100-unit viewBox, so the same markup scales to 58px or 64px. The toothed
            // edge is filled with the status colour, then a solid ring at radius 38 and a dashed
            // ring at radius 34 sit inside the 44.5 to 49 tooth band, and the white text goes on
            // top.
            return $"<svg viewBox=\"0 0 100 100\" width=\"{size}\" height=\"{size}\" xmlns=\"http://www.w3.org/2000/svg\" role=\"img\">" +
                   $"<path d=\"{SealEdgePath}\" fill=\"{StampColor}\"/>" +
                   "<circle cx=\"50\" cy=\"50\" r=\"38\" fill=\"none\" stroke=\"#fff\" stroke-width=\"1.6\"/>" +
                   "<circle cx=\"50\" cy=\"50\" r=\"34\" fill=\"none\" stroke=\"#fff\" stroke-width=\"0.8\" stroke-dasharray=\"1.6 2.2\"/>" +
                   text + "</svg>";
        }

        /// <summary>
        /// Builds a closed SVG path whose points alternate between the outer and inner radius
        /// around the centre (50,50), which gives the serrated rim.
        /// </summary>
        private static string BuildSealEdge(int teeth, decimal outer, decimal inner)
        {
            StringBuilder sb = new StringBuilder();
            // Two points per tooth. With 40 teeth that is 80 points, for i from 0 to 79.
            for (int i = 0; i < teeth * 2; i++)
            {
                // Even points use the outer radius and odd points the inner one, so each outer tip
                // is followed by an inner notch.
                double r = (double)((((i % 2) != 0) ? inner : outer));
                // The angle steps by pi/teeth, which is 4.5 degrees for 40 teeth. The last point
                // is one step short of a full turn, and Z closes the gap.
                double a = Math.PI * (double)i / (double)teeth;
                // The first point is a move, the rest are lines. Invariant culture keeps the
                // decimal point a dot, as SVG requires. For example, i=0 gives "M99,50", and i=1
                // (radius 44.5 at 4.5 degrees) gives "L94.36,53.49".
                sb.Append((((i != 0) ? "L" : "M"))).Append((50 + r * Math.Cos(a)).ToString("0.##", CultureInfo.InvariantCulture)).Append(',').Append((50 + r * Math.Sin(a)).ToString("0.##", CultureInfo.InvariantCulture))
                  .Append(' ');
            }
            // Closing the path joins the last inner point back to the first outer point.
            return sb.Append('Z').ToString();
        }

        // Status stamp text. Cancelled overrides Paid / Returned; a sales credit
        // note shows REFUNDED once paid; any other state shows no stamp.
        private string StampText
        {
            // Returns an empty string when no stamp applies. Every caller tests for empty before
            // drawing the seal.
            get
            {
                string result;

                if (IsPurchase)
                {
                    // Cancelled is checked first, so a cancelled purchase shows CANCELLED even if
                    // it is fully paid.
                    if (PurchaseData?.Status == StatusEnum.Cancelled) return "CANCELLED";
                    // A purchase payment status other than fully paid or fully returned, including
                    // null, gives no stamp.
                    switch (PurchaseData?.PaymentStatus)
                    {
                        case PaymentStatus.FullyPaid:     result = "PAID"; break;
                        case PaymentStatus.FullyReturned: result = "RETURNED"; break;
                        default:                     result = string.Empty; break;
                    }
                    return result;
                }

                // The same cancelled-first rule applies to sales.
                if (SalesData?.Status == StatusEnum.Cancelled) return "CANCELLED";
                // A credit note can only show REFUNDED, and only once fully paid. It never shows
                // PAID or RETURNED, even when its payment status says so.
                if (SalesData?.SalesType == SalesTypeEnum.CreditNote)
                    return SalesData?.PaymentStatus == PaymentStatus.FullyPaid ? "REFUNDED" : string.Empty;
                // Other sales follow the same payment mapping as purchases.
                switch (SalesData?.PaymentStatus)
                {
                    case PaymentStatus.FullyPaid:     result = "PAID"; break;
                    case PaymentStatus.FullyReturned: result = "RETURNED"; break;
                    default:                     result = string.Empty; break;
                }
                return result;
            }
        }

        // Stamp ink color keyed by status text so the print-visible marker always matches
        // the bill state. Neutral grey fallback for any status without a defined ink.
        private string StampColor => StampText switch
        {
            "PAID" => "#2e7d32",
            "CANCELLED" => "#9e9e9e",
            "REFUNDED" => "#5e35b1",
            "RETURNED" => "#5e35b1",
            _ => "#888888",
        };

        /// <summary>
        /// Base accent, used for header bands, rules and the default Grand Total bar. Null becomes
        /// null through the conditional call and takes the default arm.
        /// </summary>
        private string AccentHex => Color?.ToLower() switch
        {
            "red" => "#F44336",
            "green" => "#4CAF50",
            "orange" => "#FF9800",
            "purple" => "#9C27B0",
            "pink" => "#E91E63",
            "teal" => "#009688",
            "cyan" => "#00BCD4",
            "indigo" => "#3F51B5",
            "brown" => "#795548",
            "grey" => "#9E9E9E",
            "amber" => "#FFC107",
            "lime" => "#8BC34A",
            _ => "#2196F3",
        };

        /// <summary>
        /// Pale tint for striped rows, bill-to backgrounds and highlight boxes. Each colour name
        /// must appear in all four tables, or that colour mixes with default tones.
        /// </summary>
        private string AccentLightHex => Color?.ToLower() switch
        {
            "red" => "#FFEBEE",
            "green" => "#E8F5E9",
            "orange" => "#FFF3E0",
            "purple" => "#F3E5F5",
            "pink" => "#FCE4EC",
            "teal" => "#E0F2F1",
            "cyan" => "#E0F7FA",
            "indigo" => "#E8EAF6",
            "brown" => "#EFEBE9",
            "grey" => "#F5F5F5",
            "amber" => "#FFF8E1",
            "lime" => "#F9FBE7",
            _ => "#E3F2FD",
        };

        /// <summary>
        /// Dark shade for titles, classic borders and the header bar colour of several templates.
        /// </summary>
        private string AccentDarkHex => Color?.ToLower() switch
        {
            "red" => "#B71C1C",
            "green" => "#1B5E20",
            "orange" => "#E65100",
            "purple" => "#4A148C",
            "pink" => "#880E4F",
            "teal" => "#004D40",
            "cyan" => "#006064",
            "indigo" => "#1A237E",
            "brown" => "#4E342E",
            "grey" => "#424242",
            "amber" => "#FF8F00",
            "lime" => "#558B2F",
            _ => "#1565C0",
        };

        /// <summary>
        /// Soft mid tint for thin borders around the bill-to block, the classic title box and
        /// classic row rules.
        /// </summary>
        private string AccentSoftHex => Color?.ToLower() switch
        {
            "red" => "#FFCDD2",
            "green" => "#C8E6C9",
            "orange" => "#FFE0B2",
            "purple" => "#E1BEE7",
            "pink" => "#F8BBD0",
            "teal" => "#B2DFDB",
            "cyan" => "#B2EBF2",
            "indigo" => "#C5CAE9",
            "brown" => "#D7CCC8",
            "grey" => "#E0E0E0",
            "amber" => "#FFECB3",
            "lime" => "#F0F4C3",
            _ => "#BBDEFB",
        };
    }
}
