// Does the phone's part for the edge app: starts the platform stand-in, gives the app a folder
// for its database, creates App and starts it, then drives the screens a person can reach through
// their view models and commands (accept the terms, refresh and pick a roping, read the carousel
// pages), printing what each screen shows.
//   dotnet run --project examples/EdgeHost                      (starts the roping server stand-in)
//   dotnet run --project examples/EdgeHost -- http://127.0.0.1:5080/   (uses a running one)
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using edge;
using edge.Page;
using edge.ViewModel;
using FormsPlatform;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

class FileHelper : IFileHelper
{
    public static string Folder = Path.Combine(Path.GetTempPath(), "edgehost-" + Guid.NewGuid().ToString("N"));
    public string GetLocalFilePath(string fileName) => Path.Combine(Folder, fileName);
}

static class Program
{
    static async Task Main(string[] args)
    {
        var server = args.Length > 0 ? null : new RopingServer.RopingServer(RopingServer.RopingServer.FreePort());
        PrimaryModel.ServerAddress = args.Length > 0 ? args[0] : server.Address;
        Directory.CreateDirectory(FileHelper.Folder);
        HostPlatform.Init();
        DependencyService.RegisterSingleton<IFileHelper>(new FileHelper());

        var app = new App();
        HostPlatform.LoadApplication(app);

        var terms = (TermsOfUsePage)((NavigationPage)app.MainPage).CurrentPage;
        Show(terms);
        ((TermsOfUseVM)terms.BindingContext).OnAgreeCommand.Execute(null);

        var ropingsPage = (ContentPage)((NavigationPage)app.MainPage).CurrentPage;
        var ropings = (LiveRopingsVM)ropingsPage.Content.BindingContext;
        await Until(() => !ropings.IsBusy);
        ropings.OnRefreshCommand.Execute(null);
        await Until(() => !ropings.IsBusy);
        Show(ropingsPage);

        ropings.OnSelectRopingCommand.Execute(ropings.LiveRopings[0]);
        var carousel = (LiveRopingsPage)((NavigationPage)app.MainPage).CurrentPage;
        var roping = (LiveRopingsVM)carousel.BindingContext;
        await Until(() => roping.Data != null && roping.Partners != null);
        foreach (var page in carousel.Children)
            Show(page);

        HostPlatform.Services.FireTimers();
        Console.WriteLine($"polled {roping.Ticks} time(s), updated {roping.LastUpdated}");
        server?.Dispose();
        Directory.Delete(FileHelper.Folder, true);
    }

    static async Task Until(Func<bool> done)
    {
        for (int i = 0; i < 100 && !done(); i++)
            await Task.Delay(50);
    }

    static void Show(Xamarin.Forms.Page page)
    {
        Console.WriteLine($"== {page.GetType().Name} {page.Title}");
        Show(page, "  ");
    }

    // Prints the text of labels, buttons, entries and list rows, as the screen would show them.
    static void Show(Element element, string indent)
    {
        switch (element)
        {
            case Label label:
                if (!string.IsNullOrEmpty(label.Text))
                    Console.WriteLine(indent + (label.Text.Length > 100 ? label.Text.Substring(0, 100) + "..." : label.Text));
                return;
            case Button button:
                Console.WriteLine(indent + "[" + button.Text + "]");
                return;
            case Entry entry:
                Console.WriteLine(indent + "<" + (entry.Text ?? entry.Placeholder) + ">");
                return;
            case ListView list:
                foreach (var item in list.ItemsSource ?? new object[0])
                    ShowItem(list.ItemTemplate, item, indent);
                return;
            case SfListView list:
                foreach (var group in list.DataSource.Groups)
                {
                    Console.WriteLine(indent + group.Key);
                    foreach (var item in group)
                        ShowItem(list.ItemTemplate, item, indent + "  ");
                }
                return;
        }
        foreach (var child in ((IElementController)element).LogicalChildren)
            Show(child, indent);
    }

    static void ShowItem(DataTemplate template, object item, string indent)
    {
        var cell = template?.CreateContent() as Cell;
        if (cell == null)
        {
            Console.WriteLine(indent + item);
            return;
        }
        cell.BindingContext = item;
        if (cell is TextCell text)
            Console.WriteLine(indent + text.Text + " - " + text.Detail);
        else if (cell is ViewCell view)
            Show(view.View, indent);
    }
}
