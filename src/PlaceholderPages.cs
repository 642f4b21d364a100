// ZAČASNO: nadomestki strani, ki jih dopolnjujeta naslednja koraka (nastavitve, poročila, naročila).
namespace BrileNix.Pages;

public class NastavitvePage : PosContentPage { }
