/*
 * Enumerates two paper widths for ESC/POS printing: Mm58 and Mm80.
 */
using ESCPOS_NET;

namespace LorlaNex.Services
{
    public enum EscPosPaperWidth
    {
        Mm58,
        Mm80
    }
}
