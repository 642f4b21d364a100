/*
 * Declares record types, nested in the page, that hold one report's totals together with its
 * payment, VAT, waiter, group and article rows, plus a shared zero-valued snapshot.
 */
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using SQLite;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.PlatformConfiguration;

namespace BrileNix.Pages
{
    public partial class PorocilaPage : PosContentPage
    {
        /// <summary>
        /// This is a positional record, so equality compares every member, but the five lists are
        /// compared by reference and not by their contents.
        /// </summary>
        private sealed record ReportSnapshot(
            decimal Total,
            decimal Discount,
            int ReceiptCount,
            decimal Average,
            int StornoCount,
            decimal StornoTotal,
            List<PaymentReportRow> Payments,
            List<VatReportRow> Vat,
            List<WaiterReportRow> Waiters,
            List<GroupReportRow> Groups,
            List<ArticleReportRow> Articles)
        {
            /// <summary>
            /// A single static instance is reused wherever it is read, holding zero totals and five
            /// empty lists.
            /// </summary>
            public static readonly ReportSnapshot Empty = new(
                0m,
                0m,
                0,
                0m,
                0,
                0m,
                new List<PaymentReportRow>(),
                new List<VatReportRow>(),
                new List<WaiterReportRow>(),
                new List<GroupReportRow>(),
                new List<ArticleReportRow>());
        }

        private sealed record PaymentReportRow(string Naziv, decimal Znesek, int Stevilo);
        /// <summary>
        /// StopnjaText is a string, so the rate arrives here already formatted for display.
        /// </summary>
        private sealed record VatReportRow(string StopnjaText, decimal Osnova, decimal Ddv, decimal Skupaj);
        private sealed record WaiterReportRow(string Ime, decimal Promet, int Stevilo, decimal Povprecje);
        private sealed record GroupReportRow(string Naziv, decimal Kolicina, decimal Promet, decimal Delez);
    }
}
