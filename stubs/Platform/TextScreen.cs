// Stand-in for a phone's screen and touch input: prints the shown page as text and reads commands from a terminal.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CarouselView.FormsPlugin.Abstractions;
using Mapsui.Layers;
using Mapsui.Projection;
using Mapsui.UI.Forms;
using TouchTracking;
using TouchTracking.Forms;
using Xamarin.Forms;

namespace HeadlessForms
{
    /// <summary>
    /// Drives the app from text: after each input has settled it prints the top page, and it turns
    /// commands (tap, item, enter, pick, swipe, maptap, touch, wait, back, quit) into touches.
    /// </summary>
    public class TextScreen
    {
        static readonly TimeSpan SettleTime = TimeSpan.FromSeconds(30);

        readonly TextReader _input;
        readonly bool _echo;
        readonly HashSet<Element> _touched = new HashSet<Element>();
        bool _ended;

        public TextScreen(TextReader input, TextWriter output)
        {
            _input = input;
            Output = output;
            _echo = input != Console.In || Console.IsInputRedirected;
            Current = this;
        }

        public static TextScreen Current { get; private set; }

        public TextWriter Output { get; }

        /// <summary>Prints the screen, then runs commands until quit or the end of the input.</summary>
        public void Run()
        {
            HeadlessPlatform.Init();
            var loop = HeadlessPlatform.Loop;
            var previousContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(loop);
            try
            {
                Settle(null);
                while (!_ended && !loop.IsQuitting)
                {
                    var line = ReadLine(false);
                    if (line == null)
                        break;
                    line = line.Trim();
                    if (line.Length == 0)
                        continue;
                    if (line.Equals("quit", StringComparison.OrdinalIgnoreCase))
                        break;
                    Execute(line);
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }
        }

        void Execute(string line)
        {
            var space = line.IndexOf(' ');
            var command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            Func<Task> action;
            TimeSpan? wait = null;
            try
            {
                switch (command)
                {
                    case "tap":
                        action = Tap(rest);
                        break;
                    case "item":
                        action = Item(rest);
                        break;
                    case "enter":
                        action = Enter(rest);
                        break;
                    case "pick":
                        action = Pick(rest);
                        break;
                    case "swipe":
                        action = Swipe(rest);
                        break;
                    case "maptap":
                        action = MapTap(rest);
                        break;
                    case "touch":
                        action = Touch(rest);
                        break;
                    case "back":
                        action = Back();
                        break;
                    case "wait":
                        if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds) || seconds < 0)
                            throw new ScreenException("usage: wait SECONDS");
                        wait = TimeSpan.FromSeconds(seconds);
                        action = null;
                        break;
                    default:
                        throw new ScreenException($"unknown command '{command}' (tap, item, enter, pick, swipe, maptap, touch, wait, back, quit)");
                }
            }
            catch (ScreenException e)
            {
                Output.WriteLine($"? {e.Message}");
                return;
            }
            var task = action != null ? HeadlessPlatform.Loop.Run(action) : null;
            Settle(wait, task);
        }

        /// <summary>Pumps the loop until settled (or for the given time), answering prompts from the input, then prints the screen.</summary>
        void Settle(TimeSpan? wait, Task command = null)
        {
            var loop = HeadlessPlatform.Loop;
            var until = DateTime.UtcNow + (wait ?? TimeSpan.Zero);
            while (true)
            {
                if (wait.HasValue)
                {
                    var left = until - DateTime.UtcNow;
                    if (left > TimeSpan.Zero)
                        loop.RunFor(left);
                }
                else
                {
                    loop.RunUntilSettled(SettleTime);
                }
                PrintErrors();
                if (command != null && command.IsFaulted)
                {
                    var error = command.Exception.GetBaseException();
                    Output.WriteLine($"! {error.GetType().Name}: {error.Message}");
                    command = null;
                }
                if (loop.IsQuitting)
                    return;
                var prompt = HeadlessPlatform.WaitingPrompt;
                if (prompt == null)
                    break;
                if (!prompt.Text.StartsWith("? "))
                    PrintScreen();
                Output.WriteLine(prompt.Text);
                var answer = ReadLine(prompt.IsSecret);
                if (answer == null)
                {
                    _ended = true;
                    return;
                }
                prompt.Answer(answer.Trim());
            }
            PrintScreen();
        }

        void PrintErrors()
        {
            foreach (var error in HeadlessPlatform.Loop.TakeErrors())
            {
                var inner = error is AggregateException aggregate ? aggregate.GetBaseException() : error;
                if (inner is ScreenException)
                    Output.WriteLine($"? {inner.Message}");
                else
                    Output.WriteLine($"! {inner.GetType().Name}: {inner.Message}");
            }
        }

        string ReadLine(bool secret)
        {
            Output.Flush();
            var line = _input.ReadLine();
            if (line != null && _echo)
                Output.WriteLine("> " + (secret ? new string('*', line.Length) : line));
            return line;
        }

        /// <summary>Prints the top page: title, toolbar items, then the visible views' texts.</summary>
        public void PrintScreen()
        {
            var screen = Snapshot();
            Output.WriteLine($"== {screen.Title} ==");
            foreach (var line in screen.Lines)
                Output.WriteLine(line);
            Output.WriteLine();
            Output.Flush();
        }

        // ---- commands ----

        Func<Task> Tap(string text)
        {
            if (text.Length == 0)
                throw new ScreenException("usage: tap TEXT");
            var matches = Snapshot().Targets.Where(t => string.Equals(t.Text, text, StringComparison.OrdinalIgnoreCase)).ToList();
            if (matches.Count == 0)
                throw new ScreenException($"nothing called '{text}' on the screen");
            var target = matches.FirstOrDefault(t => t.Action != null)
                ?? throw new ScreenException($"'{text}' cannot be tapped");
            return target.Action;
        }

        Func<Task> Item(string text)
        {
            var rows = Snapshot().Rows;
            if (!int.TryParse(text, out int number))
                throw new ScreenException("usage: item N");
            if (number < 1 || number > rows.Count)
                throw new ScreenException($"no item {number} on the screen");
            var row = rows[number - 1];
            return () =>
            {
                row.List.NotifyRowTapped(0, row.Index, row.Cell);
                return Task.CompletedTask;
            };
        }

        Func<Task> Enter(string rest)
        {
            var input = Snapshot().Inputs
                .Where(i => StartsWithWord(rest, i.Placeholder ?? ""))
                .OrderByDescending(i => (i.Placeholder ?? "").Length)
                .FirstOrDefault()
                ?? throw new ScreenException($"no text field for '{rest}'");
            var text = rest.Substring((input.Placeholder ?? "").Length).Trim();
            return () =>
            {
                input.Text = text;
                switch (input)
                {
                    case Entry entry:
                        entry.SendCompleted();
                        break;
                    case Editor editor:
                        editor.SendCompleted();
                        break;
                    case SearchBar searchBar:
                        // OnSearchButtonPressed runs SearchCommand with SearchCommandParameter: the text unless one is set.
                        var ownParameter = searchBar.IsSet(SearchBar.SearchCommandParameterProperty);
                        if (!ownParameter)
                            searchBar.SearchCommandParameter = searchBar.Text;
                        searchBar.OnSearchButtonPressed();
                        if (!ownParameter)
                            searchBar.ClearValue(SearchBar.SearchCommandParameterProperty);
                        break;
                }
                return Task.CompletedTask;
            };
        }

        Func<Task> Pick(string rest)
        {
            var picker = Snapshot().Pickers
                .Where(p => StartsWithWord(rest, p.Title ?? ""))
                .OrderByDescending(p => (p.Title ?? "").Length)
                .FirstOrDefault()
                ?? throw new ScreenException($"no picker for '{rest}'");
            var item = rest.Substring((picker.Title ?? "").Length).Trim();
            var index = picker.Items.ToList().FindIndex(i => string.Equals(i, item, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                throw new ScreenException($"'{picker.Title}' has no item '{item}' ({string.Join(", ", picker.Items)})");
            return () =>
            {
                picker.SelectedIndex = index;
                return Task.CompletedTask;
            };
        }

        Func<Task> Swipe(string text)
        {
            var carousel = Snapshot().Carousels.FirstOrDefault() ?? throw new ScreenException("no carousel on the screen");
            if (!int.TryParse(text, out int number))
                throw new ScreenException("usage: swipe N");
            var count = carousel.ItemsSource?.Cast<object>().Count() ?? 0;
            if (number < 1 || number > count)
                throw new ScreenException($"the carousel has no page {number}");
            return () =>
            {
                carousel.Position = number - 1;
                return Task.CompletedTask;
            };
        }

        Func<Task> MapTap(string rest)
        {
            var map = Snapshot().Maps.FirstOrDefault() ?? throw new ScreenException("no map on the screen");
            var parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2
                || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lon)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat))
                throw new ScreenException("usage: maptap LON LAT");
            return () =>
            {
                map.TapAt(SphericalMercator.FromLonLat(lon, lat));
                return Task.CompletedTask;
            };
        }

        Func<Task> Touch(string text)
        {
            var (element, effect) = Snapshot().Touchables.FirstOrDefault();
            if (element == null)
                throw new ScreenException("nothing on the screen takes touches");
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double x))
                throw new ScreenException("usage: touch X");
            return () =>
            {
                // Every touch here is a single finger with id 1 at the element's vertical middle,
                // always in contact. The first touch on an element is Pressed and every later one
                // is Moved, and Released or Cancelled is never sent. TouchTracking on a device
                // instead reports each finger's real position and its release.
                var type = _touched.Add(element) ? TouchActionType.Pressed : TouchActionType.Moved;
                var point = new TouchTrackingPoint((float)x, (float)(element.Height / 2));
                effect.OnTouchAction(element, new TouchActionEventArgs(1, type, point, true));
                return Task.CompletedTask;
            };
        }

        Func<Task> Back()
        {
            var main = Application.Current?.MainPage ?? throw new ScreenException("no page");
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (modal == null && !(main is NavigationPage navigation && navigation.Navigation.NavigationStack.Count > 1))
                throw new ScreenException("nothing to go back to");
            return async () =>
            {
                if (modal == null)
                    main.SendBackButtonPressed();
                else if (!modal.SendBackButtonPressed())
                    await main.Navigation.PopModalAsync();
            };
        }

        static bool StartsWithWord(string text, string prefix)
        {
            return text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                && (prefix.Length == 0 || text.Length == prefix.Length || text[prefix.Length] == ' ');
        }

        // ---- reading the screen ----

        class Target
        {
            public string Text;
            public Func<Task> Action;
        }

        class Row
        {
            public ListView List;
            public int Index;
            public Cell Cell;
        }

        class Screen
        {
            public string Title;
            public List<string> Lines = new List<string>();
            public List<Target> Targets = new List<Target>();
            public List<Row> Rows = new List<Row>();
            public List<InputView> Inputs = new List<InputView>();
            public List<Picker> Pickers = new List<Picker>();
            public List<CarouselViewControl> Carousels = new List<CarouselViewControl>();
            public List<MapControl> Maps = new List<MapControl>();
            public List<(VisualElement, TouchEffect)> Touchables = new List<(VisualElement, TouchEffect)>();
        }

        Screen Snapshot()
        {
            var screen = new Screen();
            var main = Application.Current?.MainPage;
            if (main == null)
            {
                screen.Title = "(no page)";
                return screen;
            }
            var page = main.Navigation.ModalStack.LastOrDefault() ?? main;
            var top = TopPage(page);
            // The page is laid out at a fixed 360 by 640 units, whereas on a device Xamarin.Forms
            // lays it out to the size the platform reports for the screen, so any code that reads
            // Width or Height sees these numbers here.
            page.Layout(new Rectangle(0, 0, 360, 640));
            if (top != page)
                top.Layout(new Rectangle(0, 0, 360, 640));
            screen.Title = !string.IsNullOrEmpty(top.Title) ? top.Title : top.GetType().Name;
            AddToolbar(screen, top);
            Walk(screen, top, screen.Lines);
            return screen;
        }

        static Page TopPage(Page page)
        {
            while (true)
            {
                switch (page)
                {
                    case NavigationPage navigation when navigation.CurrentPage != null:
                        page = navigation.CurrentPage;
                        break;
                    case FlyoutPage flyout when flyout.Detail != null:
                        page = flyout.Detail;
                        break;
                    case MultiPage<Page> multi when multi.CurrentPage != null:
                        page = multi.CurrentPage;
                        break;
                    default:
                        return page;
                }
            }
        }

        static void AddToolbar(Screen screen, Page page)
        {
            var items = new List<string>();
            foreach (var item in page.ToolbarItems)
            {
                var icon = (item.IconImageSource as FileImageSource)?.File;
                var text = !string.IsNullOrEmpty(item.Text) ? item.Text
                    : !string.IsNullOrEmpty(item.Name) ? item.Name
                    : icon != null ? Path.GetFileNameWithoutExtension(icon) : "?";
                items.Add($"[{text}]");
                var menuItem = item;
                screen.Targets.Add(new Target { Text = text, Action = () => { ((IMenuItemController)menuItem).Activate(); return Task.CompletedTask; } });
            }
            if (items.Count > 0)
                screen.Lines.Add(string.Join(" ", items));
        }

        void Walk(Screen screen, Element element, List<string> lines)
        {
            var visual = element as VisualElement;
            if (visual != null && !visual.IsVisible)
                return;
            if (visual != null)
            {
                // Each visible element is marked platform-enabled as the walk reaches it, whereas
                // on a device the platform sets this when it creates the element's native view.
                visual.IsPlatformEnabled = true;
                foreach (var effect in visual.Effects.OfType<TouchEffect>())
                    screen.Touchables.Add((visual, effect));
            }
            switch (element)
            {
                case Label label:
                    var text = LabelText(label).Trim();
                    if (text.Length > 0)
                    {
                        lines.Add(text);
                        screen.Targets.Add(new Target { Text = text, Action = GestureAction(label) });
                    }
                    return;
                case Button button:
                    lines.Add($"[{button.Text}]");
                    screen.Targets.Add(new Target { Text = button.Text, Action = ClickAction(button) });
                    return;
                case ImageButton imageButton:
                    var name = ImageName(imageButton.Source) ?? "image";
                    lines.Add($"[{name}]");
                    screen.Targets.Add(new Target { Text = name, Action = ClickAction(imageButton) });
                    return;
                case InputView input when input is Entry || input is Editor || input is SearchBar:
                    var shown = input is Entry entry && entry.IsPassword ? new string('*', (input.Text ?? "").Length) : input.Text;
                    lines.Add($"<{input.Placeholder}: {shown}>");
                    screen.Inputs.Add(input);
                    return;
                case Picker picker:
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                    lines.Add($"<{picker.Title}: {selected}>");
                    screen.Pickers.Add(picker);
                    return;
                case Switch toggle:
                    lines.Add(toggle.IsToggled ? "<on>" : "<off>");
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        lines.Add("(busy)");
                    return;
                case ListView list:
                    WalkList(screen, list, lines);
                    return;
                case CarouselViewControl carousel:
                    var count = carousel.ItemsSource?.Cast<object>().Count() ?? 0;
                    lines.Add(count == 0 ? "< 0/0 >" : $"< {carousel.Position + 1}/{count} >");
                    screen.Carousels.Add(carousel);
                    var current = carousel.CurrentView;
                    if (current != null)
                        Walk(screen, current, lines);
                    return;
                case MapControl map:
                    var layers = map.Map?.Layers?.ToList() ?? new List<ILayer>();
                    var features = layers.OfType<WritableLayer>().Sum(l => l.GetFeatures().Count());
                    lines.Add($"[map: {layers.Count} layers, {features} features]");
                    screen.Maps.Add(map);
                    return;
            }
            if (element is View view && !HasText(view))
            {
                var gesture = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                var name = gesture?.CommandParameter as string ?? (gesture != null ? FirstImageName(view) : null);
                if (name != null)
                {
                    lines.Add($"[{name}]");
                    screen.Targets.Add(new Target { Text = name, Action = GestureAction(view) });
                    return;
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(screen, child, lines);
        }

        void WalkList(Screen screen, ListView list, List<string> lines)
        {
            if (list.Header is View header)
                Walk(screen, header, lines);
            var items = list.TemplatedItems;
            for (int i = 0; i < items.Count; i++)
            {
                var cell = items[i];
                var texts = new List<string>();
                switch (cell)
                {
                    case ViewCell viewCell when viewCell.View != null:
                        Walk(screen, viewCell.View, texts);
                        break;
                    case TextCell textCell:
                        texts.Add(textCell.Text);
                        if (!string.IsNullOrEmpty(textCell.Detail))
                            texts.Add(textCell.Detail);
                        break;
                }
                screen.Rows.Add(new Row { List = list, Index = i, Cell = cell });
                lines.Add($"{screen.Rows.Count}. {string.Join(" | ", texts.Where(t => !string.IsNullOrEmpty(t)))}");
            }
            if (list.Footer is View footer)
                Walk(screen, footer, lines);
        }

        static Func<Task> ClickAction(IButtonController button)
        {
            return () =>
            {
                button.SendClicked();
                return Task.CompletedTask;
            };
        }

        /// <summary>The nearest tap gesture on the element or its ancestors, or null.</summary>
        static Func<Task> GestureAction(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is View view)
                {
                    var gesture = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (gesture != null)
                    {
                        return () =>
                        {
                            gesture.SendTapped(view);
                            return Task.CompletedTask;
                        };
                    }
                }
            }
            return null;
        }

        static bool HasText(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return false;
            switch (element)
            {
                case Label label:
                    return LabelText(label).Length > 0;
                case Button button:
                    return !string.IsNullOrEmpty(button.Text);
                case InputView _:
                case Picker _:
                case ListView _:
                case CarouselViewControl _:
                case MapControl _:
                    return true;
            }
            return ((IElementController)element).LogicalChildren.Any(HasText);
        }

        static string FirstImageName(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return null;
            if (element is Image image)
                return ImageName(image.Source);
            return ((IElementController)element).LogicalChildren.Select(FirstImageName).FirstOrDefault(n => n != null);
        }

        static string ImageName(ImageSource source)
        {
            var file = (source as FileImageSource)?.File;
            return string.IsNullOrEmpty(file) ? null : Path.GetFileNameWithoutExtension(file);
        }

        /// <summary>The label's text, or its formatted text's spans joined.</summary>
        public static string LabelText(Label label)
        {
            if (!string.IsNullOrEmpty(label.Text))
                return label.Text;
            if (label.FormattedText != null)
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            return "";
        }

        class ScreenException : Exception
        {
            public ScreenException(string message) : base(message)
            {
            }
        }
    }
}
