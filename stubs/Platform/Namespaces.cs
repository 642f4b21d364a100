// Stand-in namespaces of MAUI that the app imports without using a member from them.
namespace Microsoft.Maui.Devices { internal static class Namespace { } }
namespace Microsoft.Maui.ApplicationModel.DataTransfer { internal static class Namespace { } }
namespace Microsoft.Maui.Controls.PlatformConfiguration { internal static class Namespace { } }

namespace Microsoft.Maui.Controls.Xaml
{
    /// <summary>Names the XAML file a page's code belongs to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath) { FilePath = filePath; }
        public string FilePath { get; }
    }
}
