/*
 * Lays out the dashboard's five chart panels in one Bootstrap row and forwards the same Sales,
 * DataReady and, where a chart accepts it, ChartCurrencySymbol values to each child, so every
 * panel renders from one data set and shows its loading state at the same time. Only the
 * income-versus-expense column chart receives Purchases. The wrapper computes nothing itself and
 * leaves all filtering and grouping to the children.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MELNOVO.RetailManagement.UI.Shared.Common;
using System;
using System.Collections.Generic;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Dashboard
{
    public class ChartWrapper : BaseComponent
    {

        /// <summary>
        /// Defaults to an empty array, so children receive an empty list rather than null when the
        /// parameter is not set.
        /// </summary>
        [Parameter]
        public IReadOnlyList<GetSales> Sales { get; set; } = Array.Empty<GetSales>();
        [Parameter]
        public IReadOnlyList<GetPurchase> Purchases { get; set; } = Array.Empty<GetPurchase>();

        [Parameter]
        public string ChartCurrencySymbol { get; set; } = "";

        /// <summary>
        /// Passed unchanged to every child; ExpColumnChart, ExpInvoiceCountChart and ExpLineChart
        /// show a spinner and clear their computed data while it is false.
        /// </summary>
        [Parameter]
        public bool DataReady { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row g-2 mb-1 dashboard-chart-row");

            // Each chart takes the full width on small screens. From the md breakpoint, the first
            // two charts share a row at six columns each, the trend and pie charts split eight and
            // four, and the column chart spans the whole row. d-flex lets the card inside stretch
            // to the column's height.
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-12 col-md-6 d-flex");
            builder.OpenComponent<ExpInvoiceCountChart>(4);
            builder.AddComponentParameter(5, "Sales", Sales);
            builder.AddComponentParameter(6, "DataReady", DataReady);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "col-12 col-md-6 d-flex");
            builder.OpenComponent<ExpTopCustomersChart>(10);
            builder.AddComponentParameter(11, "Sales", Sales);
            builder.AddComponentParameter(12, "DataReady", DataReady);
            builder.AddComponentParameter(13, "ChartCurrencySymbol", ChartCurrencySymbol);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "col-12 col-md-8 d-flex");
            builder.OpenComponent<ExpLineChart>(17);
            builder.AddComponentParameter(18, "Sales", Sales);
            builder.AddComponentParameter(19, "DataReady", DataReady);
            builder.AddComponentParameter(20, "ChartCurrencySymbol", ChartCurrencySymbol);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "col-12 col-md-4 d-flex");
            builder.OpenComponent<ExpPieChart>(24);
            builder.AddComponentParameter(25, "Sales", Sales);
            builder.AddComponentParameter(26, "DataReady", DataReady);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "col-12 d-flex");
            builder.OpenComponent<ExpColumnChart>(30);
            builder.AddComponentParameter(31, "Sales", Sales);
            builder.AddComponentParameter(32, "Purchases", Purchases);
            builder.AddComponentParameter(33, "DataReady", DataReady);
            builder.AddComponentParameter(34, "ChartCurrencySymbol", ChartCurrencySymbol);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
