/*
 * Shares a sale's invoice with its customer over WhatsApp as part of the SalesList page. When
 * native sharing is unavailable, OnWhatsAppInvoice first makes sure a store WhatsApp number is
 * known, loading it and, if still missing, prompting the user to configure it. It then fetches the
 * sale detail from the API and checks that the customer has a mobile number. Next it formats that
 * number and gets a PDF link. It builds the message from a settings template and either hands it
 * to native sharing or opens a send dialog. Any exception along the way is reported through
 * ShowError instead of propagating.
 */
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using MELNOVO.RetailManagement.UI.Shared.Helpers;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Sales
{
    public partial class SalesList : BaseComponent, IAsyncDisposable
    {
        #region Variables

        private List<GetParty> _parties = new List<GetParty>();
        private string _searchTerm = string.Empty;
        private string _selectedPeriod = string.Empty;
        /// <summary>
        /// Page numbering is one-based.
        /// </summary>
        private int _currentPage = 1;
        private string _detailsTab = "details";

        private SalesSummary _salesSummary = new SalesSummary();

        /// <summary>
        /// Cached store number; empty means not yet loaded or not configured, which triggers a lazy
        /// load on first use.
        /// </summary>
        private string _storeWhatsAppNumber = string.Empty;

        #endregion

        #region WhatsApp Actions

        private async Task OnWhatsAppInvoice(Guid salesId)
        {
            try
            {
                // Only the non-native path needs the store's own number, so native sharing skips
                // the whole check.
                if (!ShareService.IsNativeShareSupported)
                {
                    if (string.IsNullOrWhiteSpace(_storeWhatsAppNumber))
                        LoadStoreWhatsAppNumber();

                    if (string.IsNullOrWhiteSpace(_storeWhatsAppNumber))
                    {
                        // The configuration dialog may close without a number being set, so the
                        // value is checked again and the send is abandoned quietly if it is still
                        // empty.
                        await OpenConfigureWhatsAppDialog();
                        if (string.IsNullOrWhiteSpace(_storeWhatsAppNumber))
                            return;
                    }
                }

                // Fetch invoice details
                var response = await ApiService.GetAsync<ResponseModel<GetSales>>($"api/Sales/ViewSalesDetail/{salesId}");

                // A null response, a failure flag and missing data are all handled the same way,
                // with one error message.
                if (response?.IsSuccess != true || response.Data == null)
                {
                    ShowError("Failed to load invoice details", 2500);
                    return;
                }

                var sale = response.Data;

                // A sale with no Party also lands here, because the null-conditional turns a
                // missing party into a null mobile.
                if (string.IsNullOrWhiteSpace(sale.Party?.Mobile))
                {
                    ShowError("Customer phone number is not available. Please add it in the Parties section.", 2500);
                    return;
                }

                // Format phone number
                var formattedPhone = Helpers.Helpers.FormatMobileWithCountryCode(sale.Party?.CountryCode, sale.Party?.Mobile);

                // Get PDF download link
                var invoicePdfLink = await GetInvoiceDownloadLinkAsync(salesId, false);

                // Build WhatsApp message using template from settings
                var template = GetSetting("WhatsAppInvoiceTemplate", "") ?? WhatsAppHelper.GetDefaultTemplate();
                // The balance label depends on sign: a balance of -250 yields "Due", while 0, a
                // positive value or a null balance yields "Advance", because a comparison with
                // null is false.
                var message = WhatsAppHelper.BuildInvoiceMessage(
                    template,
                    sale.Party?.Name ?? "Customer",
                    sale.InvoiceNo ?? "",
                    sale.GrandTotal,
                    sale.PaidAmount,
                    sale.Store?.StoreName ?? "Store",
                    CurrencySymbol,
                    sale.Party?.Balance,
                    sale.Party?.Balance < 0 ? "Due" : "Advance",
                    sale.PaymentLink,
                    invoicePdfLink
                );

                // This repeats the earlier capability check so the same message reaches either
                // native sharing or the in-app dialog.
                if (ShareService.IsNativeShareSupported)
                {
                    await ShareService.OpenWhatsAppAsync(formattedPhone, message);
                }
                else
                {
                    await OpenSendWhatsAppDialog(sale.Party?.Name ?? "Customer", formattedPhone, message);
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the API call, the link lookup and the dialogs alike,
                // showing the exception text for 2500 ms.
                ShowError($"Error: {ex.Message}", 2500);
            }
        }

        #endregion


        /// <summary>
        /// Private holder with a single nullable, lowercase url property.
        /// </summary>
        private class ShareLinkResult
        {
            public string? url { get; set; }
        }

    }
}
