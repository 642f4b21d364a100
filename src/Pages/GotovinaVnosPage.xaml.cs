/*
 * Cash amount entry page: buttons fill the amount box with a preset value, the remaining balance
 * or a numeric prompt's text, and confirming parses that box into the status line. Cancel pops the
 * page.
 */
namespace BrileNix.Pages;

public partial class GotovinaVnosPage : PosContentPage
{
    private decimal _preostanek = 0;

    public GotovinaVnosPage()
    {
        InitializeComponent();
        GotovinaVnosWindow_Loaded();
    }

    private void GotovinaVnosWindow_Loaded()
    {
        HeadingText.Text = "Gotovina";

        PreostanekText.Text = "Preostanek: 0.00 EUR";
    }

    private void HitriZnesek_Click(object sender, EventArgs e)
    {
        // A button without a CommandParameter clears the box instead of keeping old text.
        ZnesekTextBox.Text = (sender as Button)?.CommandParameter?.ToString() ?? "";
    }

    private void TocenZnesek_Click(object sender, EventArgs e)
    {
        ZnesekTextBox.Text = _preostanek.ToString("F2");
    }

    private void CelotenPreostanek_Click(object sender, EventArgs e)
    {
        TocenZnesek_Click(sender, e);
    }

    private async void Preklici_Click(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void Potrdi_Click(object sender, EventArgs e)
    {
        // TryParse follows the current culture; with a dot separator "12.5" shows "Gotovina: 12.50
        // EUR".
        StatusText.Text = decimal.TryParse(ZnesekTextBox.Text, out decimal znesek)
            ? $"Gotovina: {znesek:F2} EUR"
            : "Vnesi veljaven znesek.";
    }

    private async void CashPrompt_Click(object sender, EventArgs e)
    {
        string? value = await DisplayPromptAsync("Gotovina", "Vnesi znesek", "OK", "Cancel", keyboard: Keyboard.Numeric);
        // A cancelled prompt returns null, which clears the box.
        ZnesekTextBox.Text = value ?? "";
    }
}
