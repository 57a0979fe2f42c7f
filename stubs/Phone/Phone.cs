// Stand-in for the phone: what Forms.Init, the app's platform head and the renderers do. It starts
// the real App, sends Appearing and Disappearing to the pages that come on or leave the screen,
// shows alerts and presses their button, prints the screen as text and carries out the user's
// commands. The tests drive the app through it too.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Text;
using Com.OneSignal;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Zalmezo.Mobile.Authorizations;

namespace Zalmezo.Mobile.Phone
{
    public class Phone : IDisposable
    {
        private readonly MainThread mainThread = new MainThread();
        private readonly List<string> alerts = new List<string>();
        private List<Page> onScreen = new List<Page>();

        public App App { get; private set; }

        /// <summary>
        /// Starts the app as the phone does and returns its first screen.
        /// </summary>
        public string Start()
        {
            AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.UnauthenticatedPrincipal);
            mainThread.Run(() =>
            {
                Device.PlatformServices = new PlatformServices(mainThread);
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
                App = new App();
                App.SendStart();
            });
            return Settle();
        }

        private void OnAlert(Page page, AlertArguments arguments)
        {
            string button = arguments.Accept ?? arguments.Cancel;
            alerts.Add($"(alert) {arguments.Title}{(arguments.Title == null ? "" : ": ")}{arguments.Message} [{button}]");
            // Each alert is answered at once with a true result, as if its accept button (or its
            // only button) were pressed, whereas on a real phone the DisplayAlert task completes
            // only when the user taps a button.
            arguments.SetResult(true);
        }

        /// <summary>
        /// Carries out one command and returns the screen after it; an unknown one says so.
        /// </summary>
        public string Do(string line)
        {
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return Settle();
            }
            string argument = words.Length > 1 ? line.Trim().Substring(words[0].Length).Trim() : null;
            string error = words[0] == "scroll" ? Scroll() : mainThread.Run(() => Command(words, argument));
            string screen = Settle();
            return error == null ? screen : error + Environment.NewLine + screen;
        }

        /// <summary>
        /// Runs code on the phone's main thread, as the app's own code runs, and waits for it.
        /// </summary>
        public T Run<T>(Func<T> function) => mainThread.Run(function);

        private string Command(string[] words, string argument)
        {
            Page page = Leaf();
            switch (words[0])
            {
                case "type":
                    if (words.Length < 2) return "usage: type <entry> <text>";
                    Entry entry = page.FindByName<Entry>(words[1]) ?? Descendants(page).OfType<Entry>().FirstOrDefault(e => Hint(e) == words[1]);
                    if (entry == null) return "no entry " + words[1];
                    entry.Text = words.Length > 2 ? words[2] : "";
                    return null;
                case "tap":
                    Button button = Descendants(page).OfType<Button>().FirstOrDefault(b => b.Text == argument);
                    if (button != null)
                    {
                        if (!button.IsEnabled) return "(disabled) " + argument;
                        button.SendClicked();
                        return null;
                    }
                    ToolbarItem item = page.ToolbarItems.FirstOrDefault(t => t.Text == argument);
                    if (item == null) return "no button " + argument;
                    ((IMenuItemController)item).Activate();
                    return null;
                case "select":
                    return Tap(Descendants(page).OfType<ListView>().FirstOrDefault(), argument);
                case "menu":
                    if (!(App.MainPage is MasterDetailPage root)) return "no menu on this screen";
                    return Tap(Descendants(root.Master).OfType<ListView>().FirstOrDefault(), argument);
                case "refresh":
                    ListView refreshList = Descendants(page).OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled);
                    if (refreshList != null)
                    {
                        refreshList.BeginRefresh();
                        return null;
                    }
                    RefreshView refreshView = Descendants(page).OfType<RefreshView>().FirstOrDefault();
                    if (refreshView == null) return "nothing to refresh";
                    refreshView.IsRefreshing = true;
                    return null;
                case "back":
                    // The value SendBackButtonPressed returns is ignored, so when no page handles
                    // back nothing happens, whereas on Android an unhandled back press closes the
                    // activity.
                    App.MainPage.SendBackButtonPressed();
                    return null;
                case "network":
                    Connectivity.AirplaneMode = argument == "off";
                    return null;
                case "push":
                case "open":
                    if (words.Length < 2) return "usage: " + words[0] + " <notification guid> [<workflow> <record guid>]";
                    string[] parts = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    Dictionary<string, object> data = parts.Length >= 3 ? new Dictionary<string, object> { ["Workflow"] = parts[1], ["RecordGuid"] = parts[2] } : null;
                    if (words[0] == "push")
                    {
                        OneSignal.Current.Deliver(parts[0], data);
                    }
                    else
                    {
                        OneSignal.Current.Open(parts[0], data);
                    }
                    return null;
                default:
                    return "unknown command " + words[0];
            }
        }

        /// <summary>
        /// The list's loaded rows come into view one after the other, as the user scrolls.
        /// </summary>
        private string Scroll()
        {
            ListView list = mainThread.Run(() => Descendants(Leaf()).OfType<ListView>().FirstOrDefault());
            if (list == null) return "no list on this screen";
            int count = mainThread.Run(() => Cells(list).Count);
            for (int i = 0; i < count; i++)
            {
                // Every loaded row is reported as appearing, first to last, whatever the screen
                // height, whereas a real list raises ItemAppearing only for the rows it actually
                // brings on screen.
                mainThread.Run(() => list.SendCellAppearing(Cells(list)[i]));
            }
            return null;
        }

        private string Tap(ListView list, string row)
        {
            if (list == null) return "no list on this screen";
            List<Cell> cells = Cells(list);
            if (!int.TryParse(row, out int number) || number < 1 || number > cells.Count) return "no row " + row;
            list.NotifyRowTapped(number - 1, cells[number - 1]);
            return null;
        }

        /// <summary>
        /// Waits for the app, then sends Appearing and Disappearing until the screen stays as it
        /// is, and prints it.
        /// </summary>
        private string Settle()
        {
            for (int i = 0; i < 20 && mainThread.Run(UpdateScreen); i++)
            {
            }
            return mainThread.Run(Render);
        }

        private bool UpdateScreen()
        {
            List<Page> now = Chain(App.MainPage).ToList();
            List<Page> gone = onScreen.Where(p => !now.Contains(p)).ToList();
            List<Page> come = now.Where(p => !onScreen.Contains(p)).ToList();
            onScreen = now;
            foreach (Page page in gone.AsEnumerable().Reverse().Where(p => !(p is NavigationPage)))
            {
                page.SendDisappearing();
            }
            foreach (Page page in come)
            {
                page.IsPlatformEnabled = true;
                if (!(page is NavigationPage))
                {
                    page.SendAppearing();
                }
            }
            return gone.Count > 0 || come.Count > 0;
        }

        /// <summary>
        /// The pages on screen, outermost first: a navigation page shows its current page, a
        /// master-detail page its detail.
        /// </summary>
        private static IEnumerable<Page> Chain(Page page)
        {
            while (page != null)
            {
                yield return page;
                page = page is NavigationPage navigation ? navigation.CurrentPage : page is MasterDetailPage master ? master.Detail : null;
            }
        }

        private Page Leaf() => Chain(App.MainPage).Last();

        private string Render()
        {
            StringBuilder screen = new StringBuilder();
            if (App.MainPage is MasterDetailPage root)
            {
                screen.AppendLine("[menu] " + string.Join(" | ", Lines(root.Master).Select(l => l.Trim())));
            }
            Page page = Leaf();
            screen.AppendLine($"== {page.Title} ==");
            if (page.ToolbarItems.Count > 0)
            {
                screen.AppendLine("[toolbar] " + string.Join(" | ", page.ToolbarItems.Select(t => t.Text)));
            }
            foreach (string line in Lines(page))
            {
                screen.AppendLine(line);
            }
            foreach (string alert in alerts)
            {
                screen.AppendLine(alert);
            }
            alerts.Clear();
            return screen.ToString();
        }

        private IEnumerable<string> Lines(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }
            switch (element)
            {
                case Label label:
                    if (!string.IsNullOrEmpty(label.Text)) yield return label.Text;
                    yield break;
                case Entry entry:
                    string text = entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text;
                    yield return $"{Hint(entry)}: [{text}]";
                    yield break;
                case Button button:
                    yield return $"({button.Text}){(button.IsEnabled ? "" : " disabled")}";
                    yield break;
                case ListView list:
                    List<Cell> cells = Cells(list);
                    for (int i = 0; i < cells.Count; i++)
                    {
                        View view = (cells[i] as ViewCell)?.View;
                        yield return $"  {i + 1}. " + string.Join(" | ", view == null ? new string[0] : Lines(view));
                    }
                    yield break;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
            {
                foreach (string line in Lines(child))
                {
                    yield return line;
                }
            }
        }

        private static string Hint(Entry entry) => entry.Parent is SfTextInputLayout layout ? layout.Hint : entry.Placeholder;

        private static List<Cell> Cells(ListView list) => ((ITemplatedItemsView<Cell>)list).TemplatedItems.ToList();

        private static IEnumerable<Element> Descendants(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }
            yield return element;
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
            {
                foreach (Element descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }

        public void Dispose()
        {
            mainThread.Run(() => MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName));
            mainThread.Stop();
        }
    }
}
