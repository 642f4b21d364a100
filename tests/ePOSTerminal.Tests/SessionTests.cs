using BrileNix.Pages;
using LorlaNex.Services;

namespace ePOSTerminal.Tests;

/// <summary>Session jobs from the start screen: J1 resume a saved login, J2 log in, J3 business unit and register, J4 log out.</summary>
public class SessionTests
{
    [Fact]
    public async Task J2_J3_LogIn_PickUnitAndRegister_OpensTheMenuWithTheCompany()
    {
        // Starts on the login page with no saved login.
        await using var app = await TestApp.StartAsync(loggedIn: false);
        var s = app.Screen;

        s.Type("Email", "demo@eposterminal.si").Type("Geslo", "demo123").Tap("Prijava");
        Assert.IsType<PoslovalnicaBlagajnaPage>(s.Page);
        s.Pick("Poslovalnica", "Bar Obala").Pick("Blagajna", "šank").Tap("✓");

        Assert.IsType<MenuPage>(s.Page);
        Assert.Contains("Bar Obala | Blagajna šank", s.Show());
        Assert.IsType<MenuPage>(s.Back().Tap("✓").Page);                 // nazaj na izbiro: ✓ spet odpre meni
        s.Back().Back().Type("Geslo", "demo123").Tap("Prijava");            // nazaj na prijavo: ponovna prijava spet odpre meni
        Assert.IsType<MenuPage>(s.Page);
        var prijava = await app.Get<ILocalDbService>().GetPrijavaAsync();
        // The picks are saved with the login: Bar Obala is unit 2 and register šank is 3.
        Assert.Equal((2, 3), (prijava!.PoslovalnicaID, prijava.BlagajnaID));
        Assert.Equal(("Slovenija", "Ljubljana"), (prijava.DrzavaPodjetja, prijava.KrajPodjetja)); // company data for the receipt and FURS
        Assert.False(string.IsNullOrEmpty(prijava.DavcnaStevilka));
    }

    [Theory]
    [InlineData("demo@eposterminal.si", "napacno", "Napačen email ali geslo.")]
    [InlineData("demo@eposterminal.si", "", "Vnesi email in geslo.")]
    [InlineData("", "demo123", "Vnesi email in geslo.")]
    public async Task J2_WrongPasswordOrEmptyField_IsRefused(string email, string geslo, string sporocilo)
    {
        await using var app = await TestApp.StartAsync(loggedIn: false);

        app.Screen.Type("Email", email).Type("Geslo", geslo).Tap("Prijava");

        Assert.IsType<LoginPage>(app.Screen.Page);
        Assert.Contains(sporocilo, app.Screen.Show());
        // A refused login leaves nothing saved.
        Assert.Null(await app.Get<ILocalDbService>().GetPrijavaAsync());
    }

    [Fact]
    public async Task J1_StartAgain_ResumesTheSavedLoginInTheMenu()
    {
        await using var app = await TestApp.StartAsync();

        // Restart runs on the same data, so the saved login goes straight to the menu.
        app.Restart();

        Assert.IsType<MenuPage>(app.Screen.Page);
        // The unit and register of the login TestApp saves.
        Assert.Contains("Restavracija Center | Blagajna 1", app.Screen.Show());
    }

    [Fact]
    public async Task J4_LogOut_AfterConfirming_ReturnsToLoginAndForgetsTheLogin()
    {
        await using var app = await TestApp.StartAsync();

        // Ne keeps the session.
        app.Screen.Tap("Odjava").Answer("Ne");
        Assert.IsType<MenuPage>(app.Screen.Page);
        app.Screen.Tap("Odjava").Answer("Da");

        Assert.IsType<LoginPage>(app.Screen.Page);
        Assert.Null(await app.Get<ILocalDbService>().GetPrijavaAsync());
        // The restart proves the login was removed from storage, not only from the screen.
        app.Restart();
        Assert.IsType<LoginPage>(app.Screen.Page);
    }
}
