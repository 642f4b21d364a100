/*
 * Computes a discount on a base amount, either as a percentage or a fixed sum, and writes it with
 * the total into the result label; confirming repeats that label in an alert.
 */
namespace BrileNix.Pages;

public partial class PopustPage : PosContentPage
{
    public PopustPage()
    {
        InitializeComponent();
        PopustWindow_Loaded();
    }

    private void PopustWindow_Loaded()
    {
        this.HeadingText.Text = "Popust";
        this.TipPopusta.SelectedIndex = 0;
    }

    private void Izracunaj_Click(object sender, EventArgs e)
    {
        // Text that does not parse leaves the value at zero.
        decimal.TryParse(this.OsnovaText.Text, out var osnova);
        decimal.TryParse(this.PopustText.Text, out var input);
        // Index 1 treats the input as a fixed sum; otherwise it is a percent, so base 50 and input
        // 10 give 5.
        decimal discount = this.TipPopusta.SelectedIndex == 1 ? input : osnova * input / 100m;
        // The total is clamped so it never goes below zero.
        this.RezultatText.Text = $"Popust: {discount:F2} EUR | Skupaj: {Math.Max(0m, osnova - discount):F2} EUR";
    }

    private async void Potrdi_Click(object sender, EventArgs e)
    {
        await this.DisplayAlert("Popust", this.RezultatText.Text, "OK");
    }

    private async void Preklici_Click(object sender, EventArgs e)
    {
        await this.Navigation.PopAsync();
    }

    private async void DiscountPrompt_Click(object sender, EventArgs e)
    {
        // Cancelling returns null, which is stored as empty text.
        this.PopustText.Text = await this.DisplayPromptAsync("Popust", "Vnesi popust", "OK", "Cancel", keyboard: Keyboard.Numeric) ?? "";
    }
}
