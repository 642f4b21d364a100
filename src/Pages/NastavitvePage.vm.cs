/*
 * Nests a sealed partial class in the page and gives it an empty public constructor.
 */
using Microsoft.Maui.Controls;

namespace BrileNix.Pages;

public partial class NastavitvePage : PosContentPage {
    sealed partial class vm {
        public vm() {
        }
    }
}
