// The start: loads the real App through the headless platform and prints the page it shows.
// Usage: dotnet run --project example -- [API base URL]
using System;
using System.Linq;
using HeadlessPlatform;
using TrashAnalyzer;
using TrashAnalyzer.Helpers;
using Xamarin.Forms;

if (args.Length > 0)
    Settings.Host = args[0].TrimEnd('/');

Platform.Load(() => new App());
var page = Platform.Shown;
Console.WriteLine($"{page.GetType().Name} \"{page.Title}\"");
Print(page, "  ");

static void Print(Element element, string indent)
{
    var text = element switch
    {
        Label label => label.Text,
        Entry entry => $"[{entry.Placeholder}: {entry.Text}]",
        Button button => $"({button.Text})",
        ToolbarItem item => $"({item.Text})",
        _ => null,
    };
    if (!string.IsNullOrEmpty(text))
        Console.WriteLine(indent + text);
    foreach (var child in ((IElementController)element).LogicalChildren)
        Print(child, indent);
}
