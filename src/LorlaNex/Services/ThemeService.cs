/*
 * Keeps a list of named colour themes and a table that maps Slovenian interface strings to
 * Macedonian ("mk") and Albanian ("sq") versions. SetTheme and SetThemeByIndex pick CurrentTheme
 * and call ApplyTheme, which writes the theme's colours into the application's resource dictionary
 * and then raises OnThemeChanged. ApplyToPage and ApplyToView are called separately on a page or
 * view tree. They recolour containers and controls from CurrentTheme and swap literal texts for
 * the language in LocalizationService.CurrentLanguage. Private attached properties on each control
 * remember its untranslated text and the background colour last assigned by a theme, so repeated
 * passes can re-translate and re-theme without losing either.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace LorlaNex.Services;

/// <summary>
/// Static, so the current theme and the translation state are shared by every page that calls in;
/// nothing here is per instance.
/// </summary>
public static class ThemeService
{
    /// <summary>
    /// Attached to each Label and Button that has been translated, and holds the text as it was
    /// before translation. Later passes translate from this value instead of from a string that has
    /// already been translated. Being private, only GetOriginal reads or writes it.
    /// </summary>
    private static readonly BindableProperty OriginalTextProperty = BindableProperty.CreateAttached(
        "OriginalText", typeof(string), typeof(ThemeService), null);

    /// <summary>
    /// Holds the untranslated title for both pages and pickers; the two never collide because each
    /// control carries its own attached value.
    /// </summary>
    private static readonly BindableProperty OriginalTitleProperty = BindableProperty.CreateAttached(
        "OriginalTitle", typeof(string), typeof(ThemeService), null);

    /// <summary>
    /// Holds the untranslated placeholder of an Entry; the Entry's typed Text is never stored or
    /// translated.
    /// </summary>
    private static readonly BindableProperty OriginalPlaceholderProperty = BindableProperty.CreateAttached(
        "OriginalPlaceholder", typeof(string), typeof(ThemeService), null);

    /// <summary>
    /// Records the background colour PreserveTransparent last gave a container, so a later pass can
    /// tell a theme-assigned background from one the view set itself. The default is null, so on
    /// the first pass a non-transparent colour never counts as theme-assigned.
    /// </summary>
    private static readonly BindableProperty ThemedBackgroundProperty = BindableProperty.CreateAttached(
        "ThemedBackground", typeof(Color), typeof(ThemeService), null);

    /// <summary>
    /// Outer keys are the exact Slovenian texts, compared case-sensitively with the default string
    /// comparer, so spacing, punctuation and case all matter: "Naročila", "NAROČILA" and "Prijava
    /// ..." are separate entries from their near twins. Each inner dictionary holds only "mk" and
    /// "sq". TranslateClean also searches the inner values to map already translated text back to
    /// its key; where the same translation sits under several keys, as with "Vsa" and "Vse", that
    /// reverse search settles on one of them.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> LiteralTranslations = new()
    {
        ["Prijava"] = new Dictionary<string, string>
        {
            ["mk"] = "Најава",
            ["sq"] = "Hyrje"
        },
        ["Prijava v POS terminal"] = new Dictionary<string, string>
        {
            ["mk"] = "Најава во POS терминал",
            ["sq"] = "Hyrje në terminalin POS"
        },
        ["Pripravljeno"] = new Dictionary<string, string>
        {
            ["mk"] = "Подготвено",
            ["sq"] = "Gati"
        },
        ["Geslo"] = new Dictionary<string, string>
        {
            ["mk"] = "Лозинка",
            ["sq"] = "Fjalëkalimi"
        },
        ["Vnesi email in geslo."] = new Dictionary<string, string>
        {
            ["mk"] = "Внесете е-пошта и лозинка.",
            ["sq"] = "Shkruani emailin dhe fjalëkalimin."
        },
        ["Prijava ..."] = new Dictionary<string, string>
        {
            ["mk"] = "Најава ...",
            ["sq"] = "Duke hyrë ..."
        },
        ["Prijava ni uspela."] = new Dictionary<string, string>
        {
            ["mk"] = "Најавата не успеа.",
            ["sq"] = "Hyrja dështoi."
        },
        ["Izbira poslovalnice"] = new Dictionary<string, string>
        {
            ["mk"] = "Избор на деловна единица",
            ["sq"] = "Zgjedhja e filialit"
        },
        ["Izberi poslovalnico in blagajno"] = new Dictionary<string, string>
        {
            ["mk"] = "Изберете деловна единица и каса",
            ["sq"] = "Zgjidhni filialin dhe arkën"
        },
        ["Izbira se shrani in bo uporabljena pri naslednjih zagonih."] = new Dictionary<string, string>
        {
            ["mk"] = "Изборот се зачувува и ќе се користи при следните стартувања.",
            ["sq"] = "Zgjedhja ruhet dhe përdoret në nisjet e ardhshme."
        },
        ["Poslovalnica"] = new Dictionary<string, string>
        {
            ["mk"] = "Деловна единица",
            ["sq"] = "Filiali"
        },
        ["Blagajna"] = new Dictionary<string, string>
        {
            ["mk"] = "Каса",
            ["sq"] = "Arka"
        },
        ["Shrani in nadaljuj"] = new Dictionary<string, string>
        {
            ["mk"] = "Зачувај и продолжи",
            ["sq"] = "Ruaj dhe vazhdo"
        },
        ["Nalagam poslovalnice ..."] = new Dictionary<string, string>
        {
            ["mk"] = "Ги вчитувам деловните единици ...",
            ["sq"] = "Duke ngarkuar filialet ..."
        },
        ["Izberi blagajno in nadaljuj."] = new Dictionary<string, string>
        {
            ["mk"] = "Изберете каса и продолжете.",
            ["sq"] = "Zgjidhni arkën dhe vazhdoni."
        },
        ["Izberi poslovalnico in blagajno."] = new Dictionary<string, string>
        {
            ["mk"] = "Изберете деловна единица и каса.",
            ["sq"] = "Zgjidhni filialin dhe arkën."
        },
        ["Privzeta poslovalnica"] = new Dictionary<string, string>
        {
            ["mk"] = "Стандардна деловна единица",
            ["sq"] = "Filiali i parazgjedhur"
        },
        ["Privzeta blagajna"] = new Dictionary<string, string>
        {
            ["mk"] = "Стандардна каса",
            ["sq"] = "Arka e parazgjedhur"
        },
        ["Zapri"] = new Dictionary<string, string>
        {
            ["mk"] = "Затвори",
            ["sq"] = "Mbyll"
        },
        ["Nazaj"] = new Dictionary<string, string>
        {
            ["mk"] = "Назад",
            ["sq"] = "Prapa"
        },
        ["Osveži"] = new Dictionary<string, string>
        {
            ["mk"] = "Освежи",
            ["sq"] = "Rifresko"
        },
        ["Naloži aktivna naročila"] = new Dictionary<string, string>
        {
            ["mk"] = "Вчитај активни нарачки",
            ["sq"] = "Ngarko porositë aktive"
        },
        ["Aktivna naročila"] = new Dictionary<string, string>
        {
            ["mk"] = "Активни нарачки",
            ["sq"] = "Porositë aktive"
        },
        ["Naročila"] = new Dictionary<string, string>
        {
            ["mk"] = "Нарачки",
            ["sq"] = "Porositë"
        },
        ["Tiskaj izbrano"] = new Dictionary<string, string>
        {
            ["mk"] = "Печати избрано",
            ["sq"] = "Printo të zgjedhurën"
        },
        ["Odpri izbrano"] = new Dictionary<string, string>
        {
            ["mk"] = "Отвори избрано",
            ["sq"] = "Hap të zgjedhurën"
        },
        ["Plačano"] = new Dictionary<string, string>
        {
            ["mk"] = "Платено",
            ["sq"] = "Paguar"
        },
        ["Tisk"] = new Dictionary<string, string>
        {
            ["mk"] = "Печат",
            ["sq"] = "Print"
        },
        ["Odpri"] = new Dictionary<string, string>
        {
            ["mk"] = "Отвори",
            ["sq"] = "Hap"
        },
        ["Danes"] = new Dictionary<string, string>
        {
            ["mk"] = "Денес",
            ["sq"] = "Sot"
        },
        ["Včeraj"] = new Dictionary<string, string>
        {
            ["mk"] = "Вчера",
            ["sq"] = "Dje"
        },
        ["Teden"] = new Dictionary<string, string>
        {
            ["mk"] = "Недела",
            ["sq"] = "Java"
        },
        ["Mesec"] = new Dictionary<string, string>
        {
            ["mk"] = "Месец",
            ["sq"] = "Muaj"
        },
        ["Od:"] = new Dictionary<string, string>
        {
            ["mk"] = "Од:",
            ["sq"] = "Nga:"
        },
        ["Do:"] = new Dictionary<string, string>
        {
            ["mk"] = "До:",
            ["sq"] = "Deri:"
        },
        ["Delavec"] = new Dictionary<string, string>
        {
            ["mk"] = "Вработен",
            ["sq"] = "Punonjësi"
        },
        ["Vnesi PIN natakarja"] = new Dictionary<string, string>
        {
            ["mk"] = "Внесете PIN на келнерот",
            ["sq"] = "Shkruani PIN-in e kamarierit"
        },
        ["Izberi mizo"] = new Dictionary<string, string>
        {
            ["mk"] = "Избери маса",
            ["sq"] = "Zgjidh tavolinën"
        },
        ["Izberi stranko"] = new Dictionary<string, string>
        {
            ["mk"] = "Избери клиент",
            ["sq"] = "Zgjidh klientin"
        },
        ["Gotovina"] = new Dictionary<string, string>
        {
            ["mk"] = "Готовина",
            ["sq"] = "Para në dorë"
        },
        ["Popust"] = new Dictionary<string, string>
        {
            ["mk"] = "Попуст",
            ["sq"] = "Zbritje"
        },
        ["Poročila"] = new Dictionary<string, string>
        {
            ["mk"] = "Извештаи",
            ["sq"] = "Raporte"
        },
        ["Zaključek"] = new Dictionary<string, string>
        {
            ["mk"] = "Заклучок",
            ["sq"] = "Mbyllje"
        },
        ["Arhiv računov"] = new Dictionary<string, string>
        {
            ["mk"] = "Архива на сметки",
            ["sq"] = "Arkiva e faturave"
        },
        ["Plačilo"] = new Dictionary<string, string>
        {
            ["mk"] = "Плаќање",
            ["sq"] = "Pagesa"
        },
        ["Tema"] = new Dictionary<string, string>
        {
            ["mk"] = "Тема",
            ["sq"] = "Tema"
        },
        ["Jezik"] = new Dictionary<string, string>
        {
            ["mk"] = "Јазик",
            ["sq"] = "Gjuha"
        },
        ["Nastavitve"] = new Dictionary<string, string>
        {
            ["mk"] = "Поставки",
            ["sq"] = "Cilësimet"
        },
        ["Sinhroniziraj naročila"] = new Dictionary<string, string>
        {
            ["mk"] = "Синхронизирај нарачки",
            ["sq"] = "Sinkronizo porositë"
        },
        ["Sinhroniziraj zdaj"] = new Dictionary<string, string>
        {
            ["mk"] = "Синхронизирај сега",
            ["sq"] = "Sinkronizo tani"
        },
        ["Sync log"] = new Dictionary<string, string>
        {
            ["mk"] = "Sync лог",
            ["sq"] = "Regjistri sync"
        },
        ["Shrani"] = new Dictionary<string, string>
        {
            ["mk"] = "Зачувај",
            ["sq"] = "Ruaj"
        },
        ["Shrani vse"] = new Dictionary<string, string>
        {
            ["mk"] = "Зачувај сè",
            ["sq"] = "Ruaj të gjitha"
        },
        ["Shrani povezavo"] = new Dictionary<string, string>
        {
            ["mk"] = "Зачувај врска",
            ["sq"] = "Ruaj lidhjen"
        },
        ["Dodaj"] = new Dictionary<string, string>
        {
            ["mk"] = "Додај",
            ["sq"] = "Shto"
        },
        ["Hitro dodaj"] = new Dictionary<string, string>
        {
            ["mk"] = "Брзо додај",
            ["sq"] = "Shto shpejt"
        },
        ["Brez stranke"] = new Dictionary<string, string>
        {
            ["mk"] = "Без клиент",
            ["sq"] = "Pa klient"
        },
        ["Stranka"] = new Dictionary<string, string>
        {
            ["mk"] = "Клиент",
            ["sq"] = "Klient"
        },
        ["Išči stranko"] = new Dictionary<string, string>
        {
            ["mk"] = "Барај клиент",
            ["sq"] = "Kërko klient"
        },
        ["Ime"] = new Dictionary<string, string>
        {
            ["mk"] = "Име",
            ["sq"] = "Emri"
        },
        ["Priimek"] = new Dictionary<string, string>
        {
            ["mk"] = "Презиме",
            ["sq"] = "Mbiemri"
        },
        ["Briši"] = new Dictionary<string, string>
        {
            ["mk"] = "Избриши",
            ["sq"] = "Fshi"
        },
        ["Išči"] = new Dictionary<string, string>
        {
            ["mk"] = "Барај",
            ["sq"] = "Kërko"
        },
        ["Naloži"] = new Dictionary<string, string>
        {
            ["mk"] = "Вчитај",
            ["sq"] = "Ngarko"
        },
        ["Naloži mize"] = new Dictionary<string, string>
        {
            ["mk"] = "Вчитај маси",
            ["sq"] = "Ngarko tavolinat"
        },
        ["Vsa"] = new Dictionary<string, string>
        {
            ["mk"] = "Сите",
            ["sq"] = "Të gjitha"
        },
        ["Vse"] = new Dictionary<string, string>
        {
            ["mk"] = "Сите",
            ["sq"] = "Të gjitha"
        },
        ["Delavci"] = new Dictionary<string, string>
        {
            ["mk"] = "Вработени",
            ["sq"] = "Punonjësit"
        },
        ["Vnesi PIN"] = new Dictionary<string, string>
        {
            ["mk"] = "Внеси PIN",
            ["sq"] = "Shkruaj PIN"
        },
        ["Potrdi"] = new Dictionary<string, string>
        {
            ["mk"] = "Потврди",
            ["sq"] = "Konfirmo"
        },
        ["Prekliči"] = new Dictionary<string, string>
        {
            ["mk"] = "Откажи",
            ["sq"] = "Anulo"
        },
        ["Znesek"] = new Dictionary<string, string>
        {
            ["mk"] = "Износ",
            ["sq"] = "Shuma"
        },
        ["Točen znesek"] = new Dictionary<string, string>
        {
            ["mk"] = "Точен износ",
            ["sq"] = "Shuma e saktë"
        },
        ["Celoten preostanek"] = new Dictionary<string, string>
        {
            ["mk"] = "Цел преостаток",
            ["sq"] = "E gjithë mbetja"
        },
        ["Osnova"] = new Dictionary<string, string>
        {
            ["mk"] = "Основа",
            ["sq"] = "Baza"
        },
        ["Izračunaj"] = new Dictionary<string, string>
        {
            ["mk"] = "Пресметај",
            ["sq"] = "Llogarit"
        },
        ["POS TERMINAL"] = new Dictionary<string, string>
        {
            ["mk"] = "POS ТЕРМИНАЛ",
            ["sq"] = "TERMINALI POS"
        },
        ["ARHIV"] = new Dictionary<string, string>
        {
            ["mk"] = "АРХИВА",
            ["sq"] = "ARKIVA"
        },
        ["NAROČILA"] = new Dictionary<string, string>
        {
            ["mk"] = "НАРАЧКИ",
            ["sq"] = "POROSITË"
        },
        ["NASTAVITVE"] = new Dictionary<string, string>
        {
            ["mk"] = "ПОСТАВКИ",
            ["sq"] = "CILËSIMET"
        },
        ["ZAKLJUČEK"] = new Dictionary<string, string>
        {
            ["mk"] = "ЗАКЛУЧОК",
            ["sq"] = "MBYLLJA"
        },
        ["Android terminal"] = new Dictionary<string, string>
        {
            ["mk"] = "Android терминал",
            ["sq"] = "Terminal Android"
        },
        ["Pripravljen"] = new Dictionary<string, string>
        {
            ["mk"] = "Подготвен",
            ["sq"] = "Gati"
        },
        ["Offline"] = new Dictionary<string, string>
        {
            ["mk"] = "Офлајн",
            ["sq"] = "Jashtë linje"
        },
        ["Test povezave"] = new Dictionary<string, string>
        {
            ["mk"] = "Тест на врска",
            ["sq"] = "Test lidhjeje"
        },
        ["Išči artikel..."] = new Dictionary<string, string>
        {
            ["mk"] = "Барај артикл...",
            ["sq"] = "Kërko artikull..."
        },
        ["Miza: Android"] = new Dictionary<string, string>
        {
            ["mk"] = "Маса: Android",
            ["sq"] = "Tavolinë: Android"
        },
        ["Delavec: Android POS"] = new Dictionary<string, string>
        {
            ["mk"] = "Вработен: Android POS",
            ["sq"] = "Punonjës: Android POS"
        },
        ["Stranka: -"] = new Dictionary<string, string>
        {
            ["mk"] = "Клиент: -",
            ["sq"] = "Klient: -"
        },
        ["SKUPAJ"] = new Dictionary<string, string>
        {
            ["mk"] = "ВКУПНО",
            ["sq"] = "GJITHSEJ"
        },
        ["NAROČILO"] = new Dictionary<string, string>
        {
            ["mk"] = "НАРАЧКА",
            ["sq"] = "POROSI"
        },
        ["PLAČILO"] = new Dictionary<string, string>
        {
            ["mk"] = "ПЛАЌАЊЕ",
            ["sq"] = "PAGESË"
        },
        ["Izbira artiklov"] = new Dictionary<string, string>
        {
            ["mk"] = "Избор на артикли",
            ["sq"] = "Zgjedhja e artikujve"
        },
        ["Izberi skupino na vrhu, da odpreš artikle v novi formi."] = new Dictionary<string, string>
        {
            ["mk"] = "Изберете група горе за да ги отворите артиклите во нова форма.",
            ["sq"] = "Zgjidhni grupin lart për të hapur artikujt në formë të re."
        },
        ["Artikli se zdaj odprejo v novi formi po kliku na skupino."] = new Dictionary<string, string>
        {
            ["mk"] = "Артиклите се отвораат во нова форма по клик на група.",
            ["sq"] = "Artikujt hapen në formë të re pas klikimit të grupit."
        },
        ["Artikel se doda v cart. Forma ostane odprta, dokler ne klikneš Zapri."] = new Dictionary<string, string>
        {
            ["mk"] = "Артиклот се додава во кошничка. Формата останува отворена додека не кликнете Затвори.",
            ["sq"] = "Artikulli shtohet në shportë. Forma mbetet e hapur derisa të klikoni Mbyll."
        },
        ["Ni artiklov za izbrano skupino."] = new Dictionary<string, string>
        {
            ["mk"] = "Нема артикли за избраната група.",
            ["sq"] = "Nuk ka artikuj për grupin e zgjedhur."
        },
        ["Znesek računa"] = new Dictionary<string, string>
        {
            ["mk"] = "Износ на сметка",
            ["sq"] = "Shuma e faturës"
        },
        ["Vnesi ali potrdi skupni znesek."] = new Dictionary<string, string>
        {
            ["mk"] = "Внесете или потврдете го вкупниот износ.",
            ["sq"] = "Shkruani ose konfirmoni shumën totale."
        },
        ["Skupaj"] = new Dictionary<string, string>
        {
            ["mk"] = "Вкупно",
            ["sq"] = "Gjithsej"
        },
        ["Preostanek"] = new Dictionary<string, string>
        {
            ["mk"] = "Преостанува",
            ["sq"] = "Mbetja"
        },
        ["Način plačila"] = new Dictionary<string, string>
        {
            ["mk"] = "Начин на плаќање",
            ["sq"] = "Mënyra e pagesës"
        },
        ["Izberi način in dodaj znesek."] = new Dictionary<string, string>
        {
            ["mk"] = "Изберете начин и додадете износ.",
            ["sq"] = "Zgjidhni mënyrën dhe shtoni shumën."
        },
        ["Dodaj plačilo"] = new Dictionary<string, string>
        {
            ["mk"] = "Додај плаќање",
            ["sq"] = "Shto pagesë"
        },
        ["Plačila"] = new Dictionary<string, string>
        {
            ["mk"] = "Плаќања",
            ["sq"] = "Pagesat"
        },
        ["Dodana plačila za ta račun."] = new Dictionary<string, string>
        {
            ["mk"] = "Додадени плаќања за оваа сметка.",
            ["sq"] = "Pagesat e shtuara për këtë faturë."
        },
        ["Ni dodanih plačil"] = new Dictionary<string, string>
        {
            ["mk"] = "Нема додадени плаќања",
            ["sq"] = "Nuk ka pagesa të shtuara"
        },
        ["Račun se po zaključku natisne in vrne na izbor mize."] = new Dictionary<string, string>
        {
            ["mk"] = "Сметката по завршување се печати и се враќа на избор на маса.",
            ["sq"] = "Fatura pas mbylljes shtypet dhe kthehet te zgjedhja e tavolinës."
        },
        ["Zaključi in tiskaj"] = new Dictionary<string, string>
        {
            ["mk"] = "Заврши и печати",
            ["sq"] = "Mbyll dhe shtyp"
        },
        ["Izgled"] = new Dictionary<string, string>
        {
            ["mk"] = "Изглед",
            ["sq"] = "Pamja"
        },
        ["Artikli - mesta"] = new Dictionary<string, string>
        {
            ["mk"] = "Артикли - места",
            ["sq"] = "Artikuj - vende"
        },
        ["Tiskalniki - mesta"] = new Dictionary<string, string>
        {
            ["mk"] = "Печатачи - места",
            ["sq"] = "Printerë - vende"
        },
        ["Mesta"] = new Dictionary<string, string>
        {
            ["mk"] = "Места",
            ["sq"] = "Vende"
        },
        ["Opombe"] = new Dictionary<string, string>
        {
            ["mk"] = "Забелешки",
            ["sq"] = "Shënime"
        },
        ["Prostori"] = new Dictionary<string, string>
        {
            ["mk"] = "Простории",
            ["sq"] = "Salla"
        },
        ["Mize"] = new Dictionary<string, string>
        {
            ["mk"] = "Маси",
            ["sq"] = "Tavolina"
        },
        ["Podatki"] = new Dictionary<string, string>
        {
            ["mk"] = "Податоци",
            ["sq"] = "Të dhënat"
        },
        ["Izgled POS"] = new Dictionary<string, string>
        {
            ["mk"] = "Изглед POS",
            ["sq"] = "Pamja POS"
        },
        ["Velikost pisave POS"] = new Dictionary<string, string>
        {
            ["mk"] = "Големина на фонт POS",
            ["sq"] = "Madhësia e fontit POS"
        },
        ["Velikost pisave kategorije"] = new Dictionary<string, string>
        {
            ["mk"] = "Големина на фонт за категории",
            ["sq"] = "Madhësia e fontit për kategori"
        },
        ["Velikost gumba"] = new Dictionary<string, string>
        {
            ["mk"] = "Големина на копче",
            ["sq"] = "Madhësia e butonit"
        },
        ["Prikaži iskalnik artiklov"] = new Dictionary<string, string>
        {
            ["mk"] = "Прикажи пребарување артикли",
            ["sq"] = "Shfaq kërkimin e artikujve"
        },
        ["Artikli in proizvodna mesta"] = new Dictionary<string, string>
        {
            ["mk"] = "Артикли и производни места",
            ["sq"] = "Artikuj dhe vende prodhimi"
        },
        ["Proizvodno mesto"] = new Dictionary<string, string>
        {
            ["mk"] = "Производно место",
            ["sq"] = "Vend prodhimi"
        },
        ["Artikel"] = new Dictionary<string, string>
        {
            ["mk"] = "Артикл",
            ["sq"] = "Artikull"
        },
        ["Tiskalnik računa 58/80mm"] = new Dictionary<string, string>
        {
            ["mk"] = "Печатач за сметка 58/80mm",
            ["sq"] = "Printer fature 58/80mm"
        },
        ["Za Bluetooth izberi sparjen tiskalnik iz seznama. Za LAN/80mm izberi TCP/IP in vpiši IP naslov ter port."] = new Dictionary<string, string>
        {
            ["mk"] = "За Bluetooth изберете спарен печатач од списокот. За LAN/80mm изберете TCP/IP и внесете IP адреса и порт.",
            ["sq"] = "Për Bluetooth zgjidhni printerin e çiftuar nga lista. Për LAN/80mm zgjidhni TCP/IP dhe shkruani IP adresën dhe portën."
        },
        ["Povezava tiskalnika računa"] = new Dictionary<string, string>
        {
            ["mk"] = "Врска на печатач за сметка",
            ["sq"] = "Lidhja e printerit të faturës"
        },
        ["Bluetooth tiskalnik računa"] = new Dictionary<string, string>
        {
            ["mk"] = "Bluetooth печатач за сметка",
            ["sq"] = "Printer Bluetooth për faturë"
        },
        ["LAN IP tiskalnika računa"] = new Dictionary<string, string>
        {
            ["mk"] = "LAN IP на печатач за сметка",
            ["sq"] = "LAN IP e printerit të faturës"
        },
        ["Širina računa"] = new Dictionary<string, string>
        {
            ["mk"] = "Ширина на сметка",
            ["sq"] = "Gjerësia e faturës"
        },
        ["Kodna tabela tiska"] = new Dictionary<string, string>
        {
            ["mk"] = "Кодна табела за печатење",
            ["sq"] = "Tabela koduese e shtypjes"
        },
        ["TCP port, če uporablja TCP/IP"] = new Dictionary<string, string>
        {
            ["mk"] = "TCP порт, ако користи TCP/IP",
            ["sq"] = "Porta TCP, nëse përdor TCP/IP"
        },
        ["Avtomatski tisk računa"] = new Dictionary<string, string>
        {
            ["mk"] = "Автоматско печатење сметка",
            ["sq"] = "Shtypje automatike e faturës"
        },
        ["Testni način tiskanja"] = new Dictionary<string, string>
        {
            ["mk"] = "Тест режим на печатење",
            ["sq"] = "Modalitet testimi i shtypjes"
        },
        ["Tiskalniki naročil po proizvodnih mestih"] = new Dictionary<string, string>
        {
            ["mk"] = "Печатачи за нарачки по производни места",
            ["sq"] = "Printerë porosish sipas vendeve të prodhimit"
        },
        ["Za vsako proizvodno mesto izberi tiskalnik. Naročilo se pri shranjevanju razdeli po mestih in pošlje na pripadajoči tiskalnik."] = new Dictionary<string, string>
        {
            ["mk"] = "За секое производно место изберете печатач. Нарачката при зачувување се дели по места и се испраќа на соодветниот печатач.",
            ["sq"] = "Për çdo vend prodhimi zgjidhni printerin. Porosia gjatë ruajtjes ndahet sipas vendeve dhe dërgohet te printeri përkatës."
        },
        ["Povezava tiskalnika naročila"] = new Dictionary<string, string>
        {
            ["mk"] = "Врска на печатач за нарачка",
            ["sq"] = "Lidhja e printerit të porosisë"
        },
        ["IP tiskalnika v routerju, npr. 192.168.1.100"] = new Dictionary<string, string>
        {
            ["mk"] = "IP на печатач во рутер, пр. 192.168.1.100",
            ["sq"] = "IP e printerit në router, p.sh. 192.168.1.100"
        },
        ["Port, običajno 9100"] = new Dictionary<string, string>
        {
            ["mk"] = "Порт, обично 9100",
            ["sq"] = "Porta, zakonisht 9100"
        },
        ["Proizvodna mesta"] = new Dictionary<string, string>
        {
            ["mk"] = "Производни места",
            ["sq"] = "Vende prodhimi"
        },
        ["Osveži mesta"] = new Dictionary<string, string>
        {
            ["mk"] = "Освежи места",
            ["sq"] = "Rifresko vendet"
        },
        ["Naziv prostora"] = new Dictionary<string, string>
        {
            ["mk"] = "Име на просторија",
            ["sq"] = "Emri i sallës"
        },
        ["Tip"] = new Dictionary<string, string>
        {
            ["mk"] = "Тип",
            ["sq"] = "Tipi"
        },
        ["Obvezna izbira mize"] = new Dictionary<string, string>
        {
            ["mk"] = "Задолжителен избор на маса",
            ["sq"] = "Zgjedhje e detyrueshme e tavolinës"
        },
        ["Prostor"] = new Dictionary<string, string>
        {
            ["mk"] = "Просторија",
            ["sq"] = "Sallë"
        },
        ["Oznaka"] = new Dictionary<string, string>
        {
            ["mk"] = "Ознака",
            ["sq"] = "Shenja"
        },
        ["Kapaciteta"] = new Dictionary<string, string>
        {
            ["mk"] = "Капацитет",
            ["sq"] = "Kapaciteti"
        },
        ["Filter prostor"] = new Dictionary<string, string>
        {
            ["mk"] = "Филтер просторија",
            ["sq"] = "Filtro sallën"
        },
        ["Naziv opombe"] = new Dictionary<string, string>
        {
            ["mk"] = "Име на забелешка",
            ["sq"] = "Emri i shënimit"
        },
        ["Kategorija"] = new Dictionary<string, string>
        {
            ["mk"] = "Категорија",
            ["sq"] = "Kategoria"
        },
        ["Filter"] = new Dictionary<string, string>
        {
            ["mk"] = "Филтер",
            ["sq"] = "Filtër"
        },
        ["Interval v minutah"] = new Dictionary<string, string>
        {
            ["mk"] = "Интервал во минути",
            ["sq"] = "Intervali në minuta"
        },
        ["Artikli"] = new Dictionary<string, string>
        {
            ["mk"] = "Артикли",
            ["sq"] = "Artikuj"
        },
        ["Zaloga"] = new Dictionary<string, string>
        {
            ["mk"] = "Залиха",
            ["sq"] = "Stoku"
        },
        ["Stranke"] = new Dictionary<string, string>
        {
            ["mk"] = "Клиенти",
            ["sq"] = "Klientët"
        },
        ["Ceniki"] = new Dictionary<string, string>
        {
            ["mk"] = "Ценовници",
            ["sq"] = "Çmimoret"
        },
        ["Blagajne"] = new Dictionary<string, string>
        {
            ["mk"] = "Каси",
            ["sq"] = "Arkat"
        },
        ["Tihi zaključek"] = new Dictionary<string, string>
        {
            ["mk"] = "Тивок заклучок",
            ["sq"] = "Mbyllje e heshtur"
        },
        ["Timeout sekund"] = new Dictionary<string, string>
        {
            ["mk"] = "Timeout секунди",
            ["sq"] = "Timeout sekonda"
        },
        ["Skladišče ID"] = new Dictionary<string, string>
        {
            ["mk"] = "ID магацин",
            ["sq"] = "ID depoje"
        },
        ["Offline način"] = new Dictionary<string, string>
        {
            ["mk"] = "Офлајн режим",
            ["sq"] = "Modalitet jashtë linje"
        },
        ["Test API"] = new Dictionary<string, string>
        {
            ["mk"] = "Тест API",
            ["sq"] = "Test API"
        },
        ["Test token"] = new Dictionary<string, string>
        {
            ["mk"] = "Тест token",
            ["sq"] = "Test token"
        },
        ["Počisti podatke"] = new Dictionary<string, string>
        {
            ["mk"] = "Исчисти податоци",
            ["sq"] = "Pastro të dhënat"
        },
        ["Mapa baze"] = new Dictionary<string, string>
        {
            ["mk"] = "Папка на база",
            ["sq"] = "Dosja e bazës"
        },
        ["Zaključek blagajne"] = new Dictionary<string, string>
        {
            ["mk"] = "Заклучок на каса",
            ["sq"] = "Mbyllja e arkës"
        },
        ["Tiskanje:"] = new Dictionary<string, string>
        {
            ["mk"] = "Печатење:",
            ["sq"] = "Shtypja:"
        },
        ["Osnovni"] = new Dictionary<string, string>
        {
            ["mk"] = "Основно",
            ["sq"] = "Bazë"
        },
        ["Natakarji"] = new Dictionary<string, string>
        {
            ["mk"] = "Келнери",
            ["sq"] = "Kamarierët"
        },
        ["Tiskaj"] = new Dictionary<string, string>
        {
            ["mk"] = "Печати",
            ["sq"] = "Shtyp"
        },
        ["Nov zaključek"] = new Dictionary<string, string>
        {
            ["mk"] = "Нов заклучок",
            ["sq"] = "Mbyllje e re"
        },
        ["Zaključek št."] = new Dictionary<string, string>
        {
            ["mk"] = "Заклучок бр.",
            ["sq"] = "Mbyllja nr."
        },
        ["Od -"] = new Dictionary<string, string>
        {
            ["mk"] = "Од -",
            ["sq"] = "Nga -"
        },
        ["Od +"] = new Dictionary<string, string>
        {
            ["mk"] = "Од +",
            ["sq"] = "Nga +"
        },
        ["Do -"] = new Dictionary<string, string>
        {
            ["mk"] = "До -",
            ["sq"] = "Deri -"
        },
        ["Do +"] = new Dictionary<string, string>
        {
            ["mk"] = "До +",
            ["sq"] = "Deri +"
        },
        ["Skupine"] = new Dictionary<string, string>
        {
            ["mk"] = "Групи",
            ["sq"] = "Grupet"
        },
        ["Promet"] = new Dictionary<string, string>
        {
            ["mk"] = "Промет",
            ["sq"] = "Qarkullimi"
        },
        ["Računi"] = new Dictionary<string, string>
        {
            ["mk"] = "Сметки",
            ["sq"] = "Fatura"
        },
        ["Povprečje"] = new Dictionary<string, string>
        {
            ["mk"] = "Просек",
            ["sq"] = "Mesatarja"
        },
        ["Storno"] = new Dictionary<string, string>
        {
            ["mk"] = "Сторно",
            ["sq"] = "Storno"
        },
        ["Tiskaj blagajno"] = new Dictionary<string, string>
        {
            ["mk"] = "Печати каса",
            ["sq"] = "Shtyp arkën"
        },
        ["Tiskaj natakarje"] = new Dictionary<string, string>
        {
            ["mk"] = "Печати келнери",
            ["sq"] = "Shtyp kamarierët"
        },
        ["Tiskaj skupine"] = new Dictionary<string, string>
        {
            ["mk"] = "Печати групи",
            ["sq"] = "Shtyp grupet"
        },
        ["Tiskaj artikle"] = new Dictionary<string, string>
        {
            ["mk"] = "Печати артикли",
            ["sq"] = "Shtyp artikujt"
        },
        ["Tiskaj zalogo"] = new Dictionary<string, string>
        {
            ["mk"] = "Печати залиха",
            ["sq"] = "Shtyp stokun"
        },
        ["Kartice"] = new Dictionary<string, string>
        {
            ["mk"] = "Картички",
            ["sq"] = "Kartela"
        },
        ["Za vrniti"] = new Dictionary<string, string>
        {
            ["mk"] = "За враќање",
            ["sq"] = "Për kthim"
        },
        ["Menjalnina"] = new Dictionary<string, string>
        {
            ["mk"] = "Менувачки фонд",
            ["sq"] = "Ndërrimi"
        },
        ["Dodeli"] = new Dictionary<string, string>
        {
            ["mk"] = "Додели",
            ["sq"] = "Cakto"
        },
        ["Ročni vnos"] = new Dictionary<string, string>
        {
            ["mk"] = "Рачен внес",
            ["sq"] = "Futje manuale"
        },
        ["Cancel"] = new Dictionary<string, string>
        {
            ["mk"] = "Откажи",
            ["sq"] = "Anulo"
        },
        ["Opomba"] = new Dictionary<string, string>
        {
            ["mk"] = "Забелешка",
            ["sq"] = "Shënim"
        },
        ["Košarica je prazna."] = new Dictionary<string, string>
        {
            ["mk"] = "Кошничката е празна.",
            ["sq"] = "Shporta është bosh."
        },
        ["Naročilo je shranjeno, natisnjeno in poslano na strežnik."] = new Dictionary<string, string>
        {
            ["mk"] = "Нарачката е зачувана, испечатена и испратена на сервер.",
            ["sq"] = "Porosia u ruajt, u shtyp dhe u dërgua në server."
        },
        ["Tiskalnik"] = new Dictionary<string, string>
        {
            ["mk"] = "Печатач",
            ["sq"] = "Printer"
        },
        ["Izberi proizvodno mesto."] = new Dictionary<string, string>
        {
            ["mk"] = "Изберете производно место.",
            ["sq"] = "Zgjidhni vendin e prodhimit."
        },
        ["Vnesi IP naslov tiskalnika."] = new Dictionary<string, string>
        {
            ["mk"] = "Внесете IP адреса на печатачот.",
            ["sq"] = "Shkruani IP adresën e printerit."
        },
        ["Vnesi Bluetooth ime ali MAC naslov."] = new Dictionary<string, string>
        {
            ["mk"] = "Внесете Bluetooth име или MAC адреса.",
            ["sq"] = "Shkruani emrin Bluetooth ose adresën MAC."
        },
        ["Vnesi naziv prostora."] = new Dictionary<string, string>
        {
            ["mk"] = "Внесете име на просторија.",
            ["sq"] = "Shkruani emrin e sallës."
        },
        ["Izberi prostor in vnesi oznako mize."] = new Dictionary<string, string>
        {
            ["mk"] = "Изберете просторија и внесете ознака на маса.",
            ["sq"] = "Zgjidhni sallën dhe shkruani shenjën e tavolinës."
        },
        ["Najprej dodaj prostor."] = new Dictionary<string, string>
        {
            ["mk"] = "Прво додадете просторија.",
            ["sq"] = "Së pari shtoni sallën."
        },
        ["Vnesi naziv opombe."] = new Dictionary<string, string>
        {
            ["mk"] = "Внесете име на забелешка.",
            ["sq"] = "Shkruani emrin e shënimit."
        },
        ["Sync log je shranjen v lokalni SQLite bazi."] = new Dictionary<string, string>
        {
            ["mk"] = "Sync логот е зачуван во локалната SQLite база.",
            ["sq"] = "Regjistri sync është ruajtur në bazën lokale SQLite."
        },
        ["Ali res želiš pobrisati lokalne podatke?"] = new Dictionary<string, string>
        {
            ["mk"] = "Дали навистина сакате да ги избришете локалните податоци?",
            ["sq"] = "A dëshironi vërtet të fshini të dhënat lokale?"
        },
        ["Ni aktivnega naročila za plačilo."] = new Dictionary<string, string>
        {
            ["mk"] = "Нема активна нарачка за плаќање.",
            ["sq"] = "Nuk ka porosi aktive për pagesë."
        },
        ["Dodaj vsaj en način plačila."] = new Dictionary<string, string>
        {
            ["mk"] = "Додадете барем еден начин на плаќање.",
            ["sq"] = "Shtoni të paktën një mënyrë pagese."
        },
        ["DelavecID je obvezen. Prijavi natakarja in poskusi znova."] = new Dictionary<string, string>
        {
            ["mk"] = "DelavecID е задолжителен. Најавете келнер и обидете се повторно.",
            ["sq"] = "DelavecID është i detyrueshëm. Hyni me kamarierin dhe provoni përsëri."
        },
        ["Račun je že storniran."] = new Dictionary<string, string>
        {
            ["mk"] = "Сметката е веќе сторнирана.",
            ["sq"] = "Fatura është stornuar tashmë."
        },
        ["Ta račun je že storniran."] = new Dictionary<string, string>
        {
            ["mk"] = "Оваа сметка е веќе сторнирана.",
            ["sq"] = "Kjo faturë është stornuar tashmë."
        },
        ["Storno računa"] = new Dictionary<string, string>
        {
            ["mk"] = "Сторно на сметка",
            ["sq"] = "Storno fature"
        },
        ["Odstranim stranko iz računa?"] = new Dictionary<string, string>
        {
            ["mk"] = "Да го отстранам клиентот од сметката?",
            ["sq"] = "Ta heq klientin nga fatura?"
        },
        ["Vnesi znesek"] = new Dictionary<string, string>
        {
            ["mk"] = "Внесете износ",
            ["sq"] = "Shkruani shumën"
        },
        ["Izbira mize je obvezna v nastavitvah."] = new Dictionary<string, string>
        {
            ["mk"] = "Изборот на маса е задолжителен во поставките.",
            ["sq"] = "Zgjedhja e tavolinës është e detyrueshme në cilësime."
        },
        ["Vnesi popust"] = new Dictionary<string, string>
        {
            ["mk"] = "Внесете попуст",
            ["sq"] = "Shkruani zbritjen"
        },
        ["Vnesi veljaven znesek menjalnine."] = new Dictionary<string, string>
        {
            ["mk"] = "Внесете валиден износ на менувачки фонд.",
            ["sq"] = "Shkruani një shumë të vlefshme ndërrimi."
        },
        ["Gotovina pri natakarju"] = new Dictionary<string, string>
        {
            ["mk"] = "Готовина кај келнерот",
            ["sq"] = "Para te kamarieri"
        },
        ["Zaključek je poslan na tiskalnik."] = new Dictionary<string, string>
        {
            ["mk"] = "Заклучокот е испратен на печатач.",
            ["sq"] = "Mbyllja u dërgua në printer."
        },
        ["Tiskalnik za račun ni nastavljen ali tisk ni uspel."] = new Dictionary<string, string>
        {
            ["mk"] = "Печатачот за сметка не е поставен или печатењето не успеа.",
            ["sq"] = "Printeri i faturës nuk është vendosur ose shtypja dështoi."
        },
        ["Poslano"] = new Dictionary<string, string>
        {
            ["mk"] = "Испратено",
            ["sq"] = "Dërguar"
        }
    };

    /// <summary>
    /// Has no initializer, so it stays null until a setter runs or one of ApplyTheme, ApplyToPage
    /// or ApplyToView fills it in. ApplyTheme falls back to the first theme, "Temna", while
    /// ApplyToPage and ApplyToView fall back to "Svetla", so with no theme chosen, whichever of
    /// them runs first decides the colours.
    /// </summary>
    public static ThemeColors CurrentTheme { get; private set; }

    /// <summary>
    /// Raised only at the end of ApplyTheme, after every resource key holds the new colour.
    /// ApplyToPage and ApplyToView never raise it. With no subscribers the null-conditional call
    /// does nothing.
    /// </summary>
    public static event Action? OnThemeChanged;

    /// <summary>
    /// Selects a theme by its position in AllThemes. Any index outside 0..Count-1 is ignored
    /// without error: CurrentTheme, the resources and the event all stay as they were. A -1 from
    /// GetThemeIndex is therefore a no-op here.
    /// </summary>
    public static void SetThemeByIndex(int index)
    {
        if (index >= 0 && index < AllThemes.Count)
        {
            CurrentTheme = AllThemes[index];
            // Runs after the assignment so the resource keys and event listeners see the new
            // theme.
            ApplyTheme();
        }
    }

    public static int GetThemeIndex(string name)
    {
        return AllThemes.FindIndex(t => t.Name == name);
    }

    /// <summary>
    /// Twenty themes in a fixed order. SetThemeByIndex and GetThemeIndex work by position, so
    /// inserting or reordering entries changes which theme any index saved by a caller refers to.
    /// Entry 0 is the fallback for SetTheme and ApplyTheme. Every colour is a "#RRGGBB" string read
    /// by Color.FromArgb, and each entry sets all eleven colour fields. The getter cannot be
    /// replaced, but the list itself can still be changed.
    /// </summary>
    public static List<ThemeColors> AllThemes { get; } = new()
    {
        new() { Name = "Temna", BgMain = "#1a1a2e", BgPanel = "#16213e", BgAccent = "#0f3460", BgLight = "#1a2744",
               TextColor = "#FFFFFF", TextGray = "#95A5A6", Green = "#27AE60", Red = "#E74C3C", Blue = "#3498DB", Orange = "#E67E22", Gold = "#F39C12" },
        new() { Name = "Svetla", BgMain = "#ECF0F1", BgPanel = "#FFFFFF", BgAccent = "#BDC3C7", BgLight = "#F5F6FA",
               TextColor = "#2C3E50", TextGray = "#7F8C8D", Green = "#27AE60", Red = "#E74C3C", Blue = "#2980B9", Orange = "#D35400", Gold = "#F39C12" },
        new() { Name = "Zelena", BgMain = "#E8F8F5", BgPanel = "#FFFFFF", BgAccent = "#A3E4D7", BgLight = "#D5F5E3",
               TextColor = "#1E8449", TextGray = "#5D6D7E", Green = "#27AE60", Red = "#E74C3C", Blue = "#1ABC9C", Orange = "#D35400", Gold = "#F39C12" },
        new() { Name = "Modra", BgMain = "#EBF5FB", BgPanel = "#FFFFFF", BgAccent = "#AED6F1", BgLight = "#D6EAF8",
               TextColor = "#1B4F72", TextGray = "#5D6D7E", Green = "#27AE60", Red = "#E74C3C", Blue = "#2E86C1", Orange = "#D35400", Gold = "#F39C12" },
        new() { Name = "Rumena", BgMain = "#FEF9E7", BgPanel = "#FFFFFF", BgAccent = "#F9E79F", BgLight = "#FCF3CF",
               TextColor = "#7D6608", TextGray = "#5D6D7E", Green = "#27AE60", Red = "#E74C3C", Blue = "#3498DB", Orange = "#D35400", Gold = "#F1C40F" },
        new() { Name = "Vijolična", BgMain = "#F4ECF7", BgPanel = "#FFFFFF", BgAccent = "#D2B4DE", BgLight = "#E8DAEF",
               TextColor = "#6C3483", TextGray = "#5D6D7E", Green = "#27AE60", Red = "#E74C3C", Blue = "#8E44AD", Orange = "#D35400", Gold = "#F39C12" },
        new() { Name = "Rdeča", BgMain = "#FDEDEC", BgPanel = "#FFFFFF", BgAccent = "#F5B7B1", BgLight = "#FADBD8",
               TextColor = "#922B21", TextGray = "#5D6D7E", Green = "#27AE60", Red = "#C0392B", Blue = "#3498DB", Orange = "#D35400", Gold = "#F39C12" },
        new() { Name = "High Contrast", BgMain = "#FFFFFF", BgPanel = "#FFFFFF", BgAccent = "#000000", BgLight = "#F0F0F0",
               TextColor = "#000000", TextGray = "#333333", Green = "#008000", Red = "#CC0000", Blue = "#0000CC", Orange = "#CC6600", Gold = "#CC9900" },
        new() { Name = "Vibrant", BgMain = "#FFF8E1", BgPanel = "#FFFFFF", BgAccent = "#FFCC80", BgLight = "#FFECB3",
               TextColor = "#E65100", TextGray = "#5D6D7E", Green = "#00C853", Red = "#FF1744", Blue = "#2979FF", Orange = "#FF6D00", Gold = "#FFD600" },
        new() { Name = "Blue - White", BgMain = "#E3F2FD", BgPanel = "#FFFFFF", BgAccent = "#90CAF9", BgLight = "#BBDEFB",
               TextColor = "#0D47A1", TextGray = "#5D6D7E", Green = "#27AE60", Red = "#E74C3C", Blue = "#1565C0", Orange = "#D35400", Gold = "#F39C12" },
        // Sezonske teme
        new() { Name = "🌸 Pomlad", BgMain = "#F5F9F0", BgPanel = "#FFFFFF", BgAccent = "#C5E1A5", BgLight = "#E8F5E9",
               TextColor = "#33691E", TextGray = "#689F38", Green = "#4CAF50", Red = "#E91E63", Blue = "#64B5F6", Orange = "#FF8A65", Gold = "#FFD54F" },
        new() { Name = "☀\uFE0F Poletje", BgMain = "#FFFDE7", BgPanel = "#FFFFFF", BgAccent = "#FFE082", BgLight = "#FFF9C4",
               TextColor = "#F57F17", TextGray = "#F9A825", Green = "#00C853", Red = "#FF5252", Blue = "#40C4FF", Orange = "#FF6E40", Gold = "#FFD740" },
        new() { Name = "🍂 Jesen", BgMain = "#FDF2E9", BgPanel = "#FFFFFF", BgAccent = "#F0B27A", BgLight = "#FAE5D3",
               TextColor = "#6E2C00", TextGray = "#A04000", Green = "#27AE60", Red = "#C0392B", Blue = "#5DADE2", Orange = "#E67E22", Gold = "#F39C12" },
        new() { Name = "❄\uFE0F Zima", BgMain = "#F0F8FF", BgPanel = "#FFFFFF", BgAccent = "#B3E5FC", BgLight = "#E1F5FE",
               TextColor = "#01579B", TextGray = "#0288D1", Green = "#26A69A", Red = "#EF5350", Blue = "#42A5F5", Orange = "#FF7043", Gold = "#FFCA28" },
        // Smart POS teme
        new() { Name = "🍎 iOS", BgMain = "#F2F2F7", BgPanel = "#FFFFFF", BgAccent = "#E5E5EA", BgLight = "#F9F9FB",
               TextColor = "#000000", TextGray = "#8E8E93", Green = "#34C759", Red = "#FF3B30", Blue = "#007AFF", Orange = "#FF9500", Gold = "#FFCC00" },
        new() { Name = "🪟 Windows 11", BgMain = "#FAFAFA", BgPanel = "#FFFFFF", BgAccent = "#E0E0E0", BgLight = "#F5F5F5",
               TextColor = "#1A1A1A", TextGray = "#666666", Green = "#107C10", Red = "#E81123", Blue = "#0078D4", Orange = "#FF8C00", Gold = "#FFB900" },
        new() { Name = "🎨 Material", BgMain = "#FAFAFA", BgPanel = "#FFFFFF", BgAccent = "#E0E0E0", BgLight = "#F5F5F5",
               TextColor = "#212121", TextGray = "#757575", Green = "#00C853", Red = "#FF1744", Blue = "#2979FF", Orange = "#FF6D00", Gold = "#FFD600" },
        new() { Name = "🌙 Nočni OLED", BgMain = "#000000", BgPanel = "#0A0A0A", BgAccent = "#1A1A1A", BgLight = "#141414",
               TextColor = "#FFFFFF", TextGray = "#888888", Green = "#00E676", Red = "#FF5252", Blue = "#448AFF", Orange = "#FFAB40", Gold = "#FFD740" },
        new() { Name = "📻 Vintage", BgMain = "#F5E6CC", BgPanel = "#FFF8EE", BgAccent = "#D4A574", BgLight = "#FAEFD6",
               TextColor = "#4A3728", TextGray = "#8B7355", Green = "#6B8E23", Red = "#A0522D", Blue = "#5F9EA0", Orange = "#D2691E", Gold = "#B8860B" },
        new() { Name = "💜 Neon", BgMain = "#0D0221", BgPanel = "#150535", BgAccent = "#1A0A4A", BgLight = "#100330",
               TextColor = "#FFFFFF", TextGray = "#B8B8FF", Green = "#00FF41", Red = "#FF003C", Blue = "#00FFFF", Orange = "#FF6600", Gold = "#FFD700" }
    };

    /// <summary>
    /// Unlike SetThemeByIndex, an unknown or null name is not ignored: Find returns null and the
    /// first theme, "Temna", is applied instead, so a call here always changes CurrentTheme.
    /// </summary>
    public static void SetTheme(string themeName)
    {
        CurrentTheme = AllThemes.Find(t => t.Name == themeName) ?? AllThemes[0];
        ApplyTheme();
    }

    /// <summary>
    /// Copies CurrentTheme into eleven application-wide resource keys. Views that refer to these
    /// keys through DynamicResource pick up the change at once; controls coloured by ApplyToView
    /// keep their colours until ApplyToView runs again. The hex strings go to Color.FromArgb
    /// directly rather than through C, so the empty-string-to-transparent rule does not apply here.
    /// </summary>
    public static void ApplyTheme()
    {
        // Filling in the theme happens before the application check, so CurrentTheme is set even
        // when no Application exists yet.
        if (CurrentTheme == null) CurrentTheme = AllThemes[0];

        var app = Application.Current;
        // Without a running Application nothing is written and OnThemeChanged is not raised; only
        // CurrentTheme keeps the choice.
        if (app == null) return;

        // Resource key names differ from ThemeColors field names: BgMain goes to "BgDark" and
        // BgAccent to "Accent". Styles that use these keys must use the resource names, not the
        // field names.
        app.Resources["BgDark"] = Color.FromArgb(CurrentTheme.BgMain);
        app.Resources["BgPanel"] = Color.FromArgb(CurrentTheme.BgPanel);    // Paneli
        app.Resources["Accent"] = Color.FromArgb(CurrentTheme.BgAccent);
        app.Resources["BgLight"] = Color.FromArgb(CurrentTheme.BgLight);

        app.Resources["Green"] = Color.FromArgb(CurrentTheme.Green);
        app.Resources["Red"] = Color.FromArgb(CurrentTheme.Red);
        app.Resources["Blue"] = Color.FromArgb(CurrentTheme.Blue);
        app.Resources["Orange"] = Color.FromArgb(CurrentTheme.Orange);
        app.Resources["Gold"] = Color.FromArgb(CurrentTheme.Gold);
        // The "White" key holds the main text colour of the theme, so under a light theme such as
        // "Svetla" it is the dark "#2C3E50", not white.
        app.Resources["White"] = Color.FromArgb(CurrentTheme.TextColor);   // Besedilo glavno
        app.Resources["TextGray"] = Color.FromArgb(CurrentTheme.TextGray); // Besedilo sekundarno

        // Raised last so that handlers reading Application resources already see the new values.
        OnThemeChanged?.Invoke();
    }

    /// <summary>
    /// Themes one page and translates its title, then walks its content only when the page is a
    /// ContentPage; other page types get just the background and title. Passing translateText as
    /// false leaves the title and every text below untranslated but still recolours everything.
    /// </summary>
    public static void ApplyToPage(Page page, bool translateText = true)
    {
        if (page == null) return;
        // Falls back to "Svetla" here, not to index 0 as ApplyTheme does.
        if (CurrentTheme == null) CurrentTheme = AllThemes.First(t => t.Name == "Svetla");

        // The page background is overwritten on every call; unlike containers it does not go
        // through PreserveTransparent, so a colour the page set for itself is replaced.
        page.BackgroundColor = C(CurrentTheme.BgMain);
        if (translateText)
        {
            // GetOriginal stores the untranslated title the first time and returns it on later
            // passes while the shown title still matches its translation. A blank title is stored
            // as an empty original but left untouched.
            var originalTitle = GetOriginal(page, OriginalTitleProperty, page.Title);
            if (!string.IsNullOrWhiteSpace(originalTitle))
                page.Title = TranslateLiteral(originalTitle);
        }

        // Content can be null; ApplyToView returns at once in that case.
        if (page is ContentPage cp)
            ApplyToView(cp.Content, translateText);
    }

    /// <summary>
    /// Recolours one view and, for containers, recurses through its children with the same
    /// translateText flag. Two independent checks run in turn: the first handles containers
    /// (Layout, ScrollView, ContentView, Border), the second handles leaf controls. Colours are
    /// read from CurrentTheme on every recursive call, so a theme change mid-walk would mix themes.
    /// </summary>
    public static void ApplyToView(IView view, bool translateText = true)
    {
        if (view == null) return;
        if (CurrentTheme == null) CurrentTheme = AllThemes.First(t => t.Name == "Svetla");

        // Each hex string is turned into a Color once per call. Gold is not read here; it is
        // converted only when a Button needs it.
        var t = CurrentTheme;
        var bgMain = C(t.BgMain);
        var bgPanel = C(t.BgPanel);
        var bgAccent = C(t.BgAccent);
        var bgLight = C(t.BgLight);
        var textColor = C(t.TextColor);
        var textGray = C(t.TextGray);
        var blue = C(t.Blue);
        var red = C(t.Red);
        var green = C(t.Green);
        var orange = C(t.Orange);

        // Layouts and scroll views get the main background, content views and borders the panel
        // background; PreserveTransparent keeps a background the view chose for itself.
        if (view is Layout layout)
        {
            layout.BackgroundColor = PreserveTransparent(layout, bgMain);
            // Recursion goes depth-first through every child, so nested layouts and their controls
            // are all themed in one call.
            foreach (var child in layout.Children)
                ApplyToView(child, translateText);
        }
        else if (view is ScrollView sv)
        {
            sv.BackgroundColor = PreserveTransparent(sv, bgMain);
            ApplyToView(sv.Content, translateText);
        }
        else if (view is ContentView cv)
        {
            // ContentView uses the panel colour instead of the main background, so panels stand
            // out from the page behind them.
            cv.BackgroundColor = PreserveTransparent(cv, bgPanel);
            ApplyToView(cv.Content, translateText);
        }
        else if (view is Border b)
        {
            // Border background and stroke are overwritten on every pass with no preservation, so
            // a border's own colours are replaced by the panel and accent colours.
            b.BackgroundColor = bgPanel;
            b.Stroke = bgAccent;
            ApplyToView(b.Content, translateText);
        }

        if (view is Label label)
        {
            if (translateText)
            {
                // GetOriginal runs before the translation so the stored source is the Slovenian
                // text, or the current text if the code replaced it since the last pass. A Label
                // with null Text comes out with an empty string.
                var originalText = GetOriginal(label, OriginalTextProperty, label.Text);
                label.Text = TranslateLiteral(originalText);
            }
            // The label's own TextColor is always replaced: bold or large labels get the main text
            // colour, all others get the grey one.
            label.TextColor = IsHeading(label) ? textColor : textGray;
        }
        else if (view is Button btn)
        {
            if (translateText)
            {
                // Text is translated before ButtonColor runs, so the colour is chosen from the
                // text in the current language; that is why ButtonColor lists keywords in three
                // languages.
                var originalText = GetOriginal(btn, OriginalTextProperty, btn.Text);
                btn.Text = TranslateLiteral(originalText);
            }
            // Minimums rather than fixed values: a radius of 4 becomes 8 while 12 stays 12, and a
            // minimum height of -1 becomes 42. Together with OR-ing in Bold, which keeps Italic if
            // present, repeated passes leave the button unchanged after the first.
            btn.CornerRadius = Math.Max(btn.CornerRadius, 8);
            btn.FontAttributes |= FontAttributes.Bold;
            btn.MinimumHeightRequest = Math.Max(btn.MinimumHeightRequest, 42);
            // White button text is used under every theme, including light ones; the coloured
            // background from ButtonColor is what keeps it readable.
            btn.TextColor = Colors.White;
            // Gold is converted here only because just the button path needs it.
            btn.BackgroundColor = ButtonColor(btn.Text, blue, red, green, orange, C(t.Gold));
        }
        else if (view is Entry entry)
        {
            if (translateText)
            {
                // Only the placeholder is translated; whatever the user typed in Text is left
                // alone.
                var originalPlaceholder = GetOriginal(entry, OriginalPlaceholderProperty, entry.Placeholder);
                entry.Placeholder = TranslateLiteral(originalPlaceholder);
            }
            entry.TextColor = textColor;
            entry.PlaceholderColor = textGray;
            entry.BackgroundColor = bgLight;
        }
        else if (view is Picker picker)
        {
            if (translateText)
            {
                // Only the picker's title is translated and stored; its items are left as they
                // are.
                var originalTitle = GetOriginal(picker, OriginalTitleProperty, picker.Title);
                picker.Title = TranslateLiteral(originalTitle);
            }
            picker.TextColor = textColor;
            picker.TitleColor = textGray;
            picker.BackgroundColor = bgLight;
        }
        else if (view is DatePicker datePicker)
        {
            // DatePicker has no literal text to translate, so it only gets colours.
            datePicker.TextColor = textColor;
            datePicker.BackgroundColor = bgLight;
        }
        else if (view is CollectionView collection)
        {
            // CollectionView is not a Layout, so ApplyToView does not descend into the views its
            // item template creates; only its own background changes.
            collection.BackgroundColor = bgMain;
        }
    }

    /// <summary>
    /// Returns the text in the current language while keeping a leading icon. Null becomes "" and
    /// whitespace is returned unchanged. Other input is trimmed, split into icon and text,
    /// translated, and rejoined with one space. Example with language "mk": " 💾 Shrani " is
    /// trimmed, split into "💾" and "Shrani", translated to "Зачувај", and returned as "💾 Зачувај".
    /// Text with no entry comes back trimmed but otherwise unchanged.
    /// </summary>
    public static string TranslateLiteral(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return value ?? "";
        // "Miza: Android" has its first space at position 5, so it is not split and is looked up
        // whole as a key.
        var parts = SplitIconPrefix(value.Trim());
        var translated = TranslateClean(parts.Text);
        return string.IsNullOrWhiteSpace(parts.Icon) ? translated : $"{parts.Icon} {translated}";
    }

    /// <summary>
    /// Maps text to its Slovenian key, then to the current language. Text that is already a key is
    /// kept. Otherwise all entries are scanned for a translation equal to the text. If none
    /// matches, FirstOrDefault yields a default pair whose null Key falls through to the text
    /// itself.
    /// </summary>
    private static string TranslateClean(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return text;
        // Besedilo, ki je že prevod, se prevaja iz svojega slovenskega izvirnika.
        text = LiteralTranslations.ContainsKey(text) ? text : LiteralTranslations.FirstOrDefault(t => t.Value.ContainsValue(text)).Key ?? text;
        // The language is read on every call, so switching LocalizationService's language affects
        // the next pass without any reset here.
        var lang = LocalizationService.CurrentLanguage;
        // With Slovenian selected, the reverse lookup above has already turned a Macedonian or
        // Albanian string back into its key, so switching back to "sl" restores the original
        // wording.
        if (lang == "sl") return text;

        // Only "mk" and "sq" have entries, so any other language code, or a differently cased
        // "MK", returns the Slovenian text.
        if (LiteralTranslations.TryGetValue(text, out var translations) &&
            translations.TryGetValue(lang, out var localized))
            return localized;

        return text;
    }

    /// <summary>
    /// Returns the untranslated source for a control's text property and keeps the attached value
    /// current. If the saved original translates, in the current language, to exactly what the
    /// control now shows, the saved original is reused. Otherwise the shown text is taken as the
    /// new original. Trace with "mk": first pass stores "Shrani" and shows "Зачувај". The next pass
    /// matches, so "Shrani" is reused. After switching to "sq", "Зачувај" no longer equals "Ruaj",
    /// so "Зачувај" is stored; TranslateClean then maps it back through "Shrani" to "Ruaj".
    /// </summary>
    private static string GetOriginal(BindableObject view, BindableProperty property, string? current)
    {
        var saved = view.GetValue(property) as string;
        // The comparison also catches text the code assigned after the last pass: a new string
        // differs from the saved original's translation, so it becomes the stored source.
        if (!string.IsNullOrWhiteSpace(saved) && current == TranslateLiteral(saved)) return saved;

        var original = current ?? "";
        // Null is stored as an empty string, so the next pass finds no saved value and takes
        // whatever the control then shows.
        view.SetValue(property, original);
        return original;
    }

    /// <summary>
    /// Picks a button background from keywords in its displayed text, lower-cased with invariant
    /// rules. Checks run in a fixed priority: red, then green, then orange, then gold, and blue if
    /// nothing matches. Matching is by substring, so a keyword inside a longer word counts.
    /// Examples: "Zapri" is red, "Shrani in nadaljuj" is green, "Plačilo" is green through "pla",
    /// "Popust" is orange, "Poročila" is gold, and "Osveži" is blue.
    /// </summary>
    private static Color ButtonColor(string? text, Color blue, Color red, Color green, Color orange, Color gold)
    {
        var lower = (text ?? "").ToLowerInvariant();
        // Closing, going back and cancelling are tested first, so a text with both a cancel word
        // and a save or pay word, such as "Prekliči plačilo", ends up red.
        if (lower.Contains("zapri") || lower.Contains("nazaj") || lower.Contains("prekli") || lower.Contains("odjava") ||
            lower.Contains("затв") || lower.Contains("назад") || lower.Contains("откаж") || lower.Contains("одјава") ||
            lower.Contains("mbyll") || lower.Contains("prapa") || lower.Contains("anulo") || lower.Contains("dil"))
            return red;

        // Save, continue, login and payment words in Slovenian, Macedonian and Albanian; "pla"
        // also matches any Slovenian word containing that sequence.
        if (lower.Contains("shrani") || lower.Contains("nadaljuj") || lower.Contains("prijava") || lower.Contains("pla") ||
            lower.Contains("зачува") || lower.Contains("продолж") || lower.Contains("најава") || lower.Contains("плат") ||
            lower.Contains("ruaj") || lower.Contains("vazhdo") || lower.Contains("hyr") || lower.Contains("pagu"))
            return green;

        // Storno, discount and closing words come after the red and green checks, so they apply
        // only when neither of those matched.
        if (lower.Contains("storno") || lower.Contains("popust") || lower.Contains("заклуч") || lower.Contains("zbrit"))
            return orange;

        // Report words get gold only when no earlier group matched.
        if (lower.Contains("poroč") || lower.Contains("izve") || lower.Contains("raport"))
            return gold;

        // Default for every other button, such as "Osveži" or "Dodaj".
        return blue;
    }

    // Prosojno ozadje ali ozadje, ki ga je nastavila prejšnja tema, dobi barvo trenutne teme; lastno ozadje pogleda ostane.
    private static Color PreserveTransparent(VisualElement view, Color fallback)
    {
        var current = view.BackgroundColor;
        // Keeps the current colour only when it is visible (alpha above 0.01) and differs from the
        // colour the last theme pass stored. Trace: under "Temna" a layout with no background gets
        // "#1a1a2e", which is stored. Switching to "Svetla", the layout's colour equals the stored
        // one, so it gets "#ECF0F1". A layout set to red by its page keeps red. A view whose own
        // colour happened to equal the fallback on the first pass is stored as themed and changes
        // with later themes.
        if (current is not null && current.Alpha > 0.01 && !current.Equals(view.GetValue(ThemedBackgroundProperty))) return current;
        // The fallback is stored before being returned, and the caller assigns it, so the stored
        // and actual backgrounds stay equal until something else changes the view.
        view.SetValue(ThemedBackgroundProperty, fallback);
        return fallback;
    }

    /// <summary>
    /// An empty or blank hex string becomes transparent; anything else is parsed by Color.FromArgb,
    /// which here receives the "#RRGGBB" strings of the theme list.
    /// </summary>
    private static Color C(string? hex)
    {
        return string.IsNullOrWhiteSpace(hex) ? Colors.Transparent : Color.FromArgb(hex);
    }

    /// <summary>
    /// A label counts as a heading when it is bold or at least 18 units in size. Example: bold at
    /// 14 is a heading, plain at 18 is a heading, and plain at 14 gets the grey text colour.
    /// </summary>
    private static bool IsHeading(Label label)
    {
        return label.FontAttributes.HasFlag(FontAttributes.Bold) || label.FontSize >= 18;
    }

    /// <summary>
    /// Separates a short leading icon from the text so that only the text is looked up. The prefix
    /// is everything before the first space, and it is accepted only when that space is at position
    /// 1, 2 or 3 and the prefix holds a qualifying character.
    /// </summary>
    private static (string Icon, string Text) SplitIconPrefix(string text)
    {
        var index = text.IndexOf(' ');
        // No space, a leading space, or a first word longer than three characters means no icon:
        // "Ime", "Miza: Android" and "Vnesi PIN" all pass through whole.
        if (index <= 0 || index > 3) return ("", text);

        var icon = text[..index].Trim();
        var rest = text[(index + 1)..].Trim();
        // Any character above code 255 counts, which covers both halves of an emoji surrogate pair
        // and also non-Latin letters such as Cyrillic. Symbol or punctuation characters count too,
        // so "Od -" stays whole because "Od" is plain letters, while "💾 Shrani" splits at position
        // 2.
        var hasSymbol = icon.Any(ch => ch > 255 || char.IsSymbol(ch) || char.IsPunctuation(ch));
        // When the prefix has no qualifying character, the full original text is returned, not the
        // trimmed remainder, so nothing is lost.
        return hasSymbol ? (icon, rest) : ("", text);
    }
}
