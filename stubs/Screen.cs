// Stand-in for the phone's screen and touch. Xamarin.Forms has no renderer here, so the pages on screen
// are shown as text: the title, toolbar items, tabs, and each visible label, entry, search bar, button
// (enabled or not), picker, slider, activity indicator, video, list row and table cell, with their
// x:Names, then the open alert. It carries out the user's commands, one a line (see the README), and
// does what Android's renderers do for the pages that come on screen: it enables them and sends their
// appearing and disappearing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

#pragma warning disable 618 // ToolbarItem.Name, which the app's XAML sets

namespace StandIn
{
    public class Screen
    {
        readonly Phone _phone;
        List<Page> _shown = new List<Page>();
        (Page, AlertArguments) _printed;

        internal Screen(Phone phone)
        {
            _phone = phone;
        }

        // The alerts shown, the last one on top.
        public List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        AlertArguments Alert => Alerts.LastOrDefault();

        // The app's main page, the top of its navigation stack, the current tab.
        static List<Page> ShownPages()
        {
            var pages = new List<Page>();
            // Only MainPage and each container's current page are walked, so a page pushed modally
            // never shows here, though a device puts it on top.
            for (var page = Application.Current?.MainPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                pages.Add(page);
            return pages;
        }

        // After each message of the main loop: pages that left the screen disappear, new ones appear,
        // and the screen is printed when its page or alert changed.
        internal void Refresh()
        {
            if ((Update().LastOrDefault(), Alert) != _printed)
                Print();
        }

        string Print()
        {
            var screen = Render();
            _phone.Output.WriteLine(screen);
            _printed = (_shown.LastOrDefault(), Alert);
            return screen;
        }

        List<Page> Update()
        {
            var shown = ShownPages();
            foreach (var page in Enumerable.Reverse(_shown.Except(shown).ToList()))
                page.SendDisappearing();
            foreach (var page in shown.Except(_shown))
            {
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
            _shown = shown;
            return shown;
        }

        public string Render()
        {
            var pages = ShownPages();
            var names = NamesOf(pages);
            var text = new StringBuilder();
            text.AppendLine("== " + pages.FirstOrDefault(p => !(p is NavigationPage))?.Title + " ==");
            var toolbar = pages.SelectMany(p => p.ToolbarItems).ToList();
            if (toolbar.Count > 0)
                text.AppendLine("toolbar: " + string.Join(" ", toolbar.Select(item => "[" + (item.Text ?? item.Name) + "]")));
            foreach (var tabs in pages.OfType<TabbedPage>())
                text.AppendLine("tabs: " + string.Join(" ", tabs.Children.Select(tab => tab == tabs.CurrentPage ? "<" + tab.Title + ">" : tab.Title)));

            if (pages.LastOrDefault() is ContentPage content)
            {
                foreach (var element in Shown(content.Content))
                {
                    var head = element.GetType().Name.ToLowerInvariant() + (names.TryGetValue(element, out var name) ? " " + name : "") + ": ";
                    if (element is ListView list)
                    {
                        text.AppendLine(head);
                        for (int row = 0; row < list.TemplatedItems.Count; row++)
                            text.AppendLine($"  row {row}: " + string.Join(" | ", Shown(list.TemplatedItems[row]).Select(Describe).Where(d => d != null)));
                    }
                    else if (Describe(element) is string description)
                        text.AppendLine(head + description);
                }
            }
            if (Alert != null)
                text.AppendLine($"alert: {Alert.Title}: {Alert.Message} " + string.Join(" ", new[] { Alert.Accept, Alert.Cancel }.Where(b => b != null).Select(b => "[" + b + "]")));
            return text.ToString();
        }

        static IEnumerable<Element> Shown(Element element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            var children = element switch
            {
                ViewCell cell => new Element[] { cell.View },
                TableView table => table.Root.SelectMany(section => section),
                ListView _ => Enumerable.Empty<Element>(),
                _ => ((IElementController)element).LogicalChildren
            };
            foreach (var child in children.ToList())
                foreach (var shown in Shown(child))
                    yield return shown;
        }

        static string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    return label.Text;
                case Entry entry:
                    return $"\"{entry.Text}\" ({entry.Placeholder})";
                case SearchBar search:
                    return $"\"{search.Text}\" ({search.Placeholder})";
                case Button button:
                    return "[" + (string.IsNullOrEmpty(button.Text) ? (button.ImageSource as FileImageSource)?.File : button.Text) + "]" + (button.IsEnabled ? "" : " disabled");
                case Picker picker:
                    return $"{picker.SelectedItem} of {string.Join(" / ", picker.Items)}";
                case Slider slider:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.#} of {1:0.#}", slider.Value, slider.Maximum);
                case ActivityIndicator spinner:
                    return spinner.IsRunning ? "running" : "still";
                case Image _:
                    return null;
                case View view when view.GetType().GetProperty("Source")?.GetValue(view) is object source:
                    return source.GetType().GetProperty("File")?.GetValue(source) as string;
                default:
                    return null;
            }
        }

        // The x:Names of the pages' elements, as their fields.
        static Dictionary<Element, string> NamesOf(IEnumerable<Page> pages)
        {
            var names = new Dictionary<Element, string>();
            foreach (var page in pages)
                foreach (var field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.GetValue(page) is Element element)
                        names.TryAdd(element, field.Name);
            return names;
        }

        static object Find(string name)
        {
            var pages = ShownPages();
            return NamesOf(pages).FirstOrDefault(entry => entry.Value == name).Key
                ?? (object)pages.SelectMany(p => p.ToolbarItems).FirstOrDefault(item => item.Text == name || item.Name == name)
                ?? throw new ArgumentException("nothing named " + name + " on the screen");
        }

        // Carries out one command line and gives the screen after it; 'wait' waits here while the
        // phone goes on.
        public string Do(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 1 && words[0] == "wait")
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
            return _phone.Run(() =>
            {
                if (words.Length > 0 && words[0] != "wait")
                    Execute(words);
                Update();
                return Print();
            });
        }

        void Execute(string[] words)
        {
            switch (words[0])
            {
                case "show":
                    break;
                case "type":
                    ((InputView)Find(words[1])).Text = string.Join(" ", words.Skip(2));
                    break;
                case "tap" when Find(words[1]) is ListView list:
                    int row = int.Parse(words[2]);
                    if (words.Length > 3)
                        Press(Shown(list.TemplatedItems[row]).OfType<Button>().ElementAt(int.Parse(words[3])));
                    else
                        list.NotifyRowTapped(row, null);
                    break;
                case "tap" when Find(words[1]) is ToolbarItem item:
                    ((IMenuItemController)item).Activate();
                    break;
                case "tap":
                    Press((Button)Find(words[1]));
                    break;
                case "pick":
                    ((Picker)Find(words[1])).SelectedIndex = int.Parse(words[2]);
                    break;
                case "slide":
                    ((Slider)Find(words[1])).Value = double.Parse(words[2], CultureInfo.InvariantCulture);
                    break;
                case "tab":
                    var tabs = ShownPages().OfType<TabbedPage>().Last();
                    tabs.CurrentPage = tabs.Children[int.Parse(words[1])];
                    break;
                case "back" when Alert != null:
                case "cancel":
                    Answer(false);
                    break;
                case "back":
                    Application.Current.MainPage.SendBackButtonPressed();
                    break;
                case "ok":
                    Answer(true);
                    break;
                case "home":
                    // Only OnStop is sent; Android calls OnPause before OnStop when the user
                    // leaves the app.
                    _phone.Activity.PerformStop();
                    break;
                case "open":
                    // Only OnStart is sent; Android also calls OnRestart before it and OnResume
                    // after it when the app comes back.
                    _phone.Activity.PerformStart();
                    break;
                default:
                    throw new ArgumentException("unknown command " + words[0]);
            }
        }

        static void Press(Button button)
        {
            // A tap on a disabled or hidden button is an error here, whereas on a device the tap
            // would simply do nothing.
            if (!button.IsEnabled || !button.IsVisible)
                throw new InvalidOperationException("the button can't be tapped");
            button.SendClicked();
        }

        void Answer(bool accept)
        {
            var alert = Alert ?? throw new InvalidOperationException("no alert is open");
            Alerts.Remove(alert);
            alert.SetResult(accept && alert.Accept != null);
        }
    }
}
