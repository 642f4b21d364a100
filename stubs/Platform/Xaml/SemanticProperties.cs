// Stand-in for Microsoft.Maui.Controls.SemanticProperties: the screen-reader description the XAML
// attaches to views (SemanticProperties.Description) is only held.
namespace Microsoft.Maui.Controls;

public static class SemanticProperties
{
    public static readonly BindableProperty DescriptionProperty =
        BindableProperty.CreateAttached("Description", typeof(string), typeof(SemanticProperties), null);
}
