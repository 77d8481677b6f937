// Stands in for the phone's screen: prints the page shown (title, tabs, then each visible element that shows text
// or can be acted on, numbered) whenever it changes, shows alerts and action sheets, and acts on typed lines:
// "N" taps element N, "N text" types into it or picks the item named text, "back", "tab NAME", "quit".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.Launcher
{
    public sealed class Screen
    {
        readonly AndroidApp _app;
        readonly TextWriter _output;
        readonly object _sync = new object();
        readonly object _refreshing = new object();
        readonly Queue<Dialog> _dialogs = new Queue<Dialog>();
        readonly HashSet<Page> _appeared = new HashSet<Page>();
        List<Item> _items = new List<Item>();
        Dialog _dialog;
        string _shown;
        DateTime _lastChange = DateTime.UtcNow;

        public Screen(AndroidApp app, TextWriter output)
        {
            _app = app;
            _output = output;
            _app.OnUiThread(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Enqueue(new Dialog(
                    args.Title + ": " + args.Message, new[] { args.Accept, args.Cancel }, choice => args.SetResult(choice == args.Accept && args.Accept != null))));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Enqueue(new Dialog(
                    args.Title, new[] { args.Destruction }.Concat(args.Buttons).Concat(new[] { args.Cancel }), args.SetResult)));
            });
        }

        /// <summary>Shows the screen and acts on each line read until "quit" or the end of input.</summary>
        public void Run(TextReader input)
        {
            // A real screen redraws when a view changes; here a timer rebuilds the page every 300
            // ms and prints it only when its text differs from the last print. _shown is cleared
            // after each line so the page after an action is always printed.
            using (new Timer(_ => Refresh(), null, 0, 300))
            {
                string line;
                while (WaitSettled() && (line = input.ReadLine()) != null && line.Trim() != "quit")
                {
                    try
                    {
                        _app.OnUiThread(() => Act(line.Trim()));
                    }
                    catch (Exception e)
                    {
                        _output.WriteLine("[screen] " + e.Message);
                    }
                    _shown = null;
                    Refresh();
                }
            }
        }

        void Enqueue(Dialog dialog)
        {
            lock (_sync)
            {
                _dialogs.Enqueue(dialog);
            }
        }

        /// <summary>Waits until the screen has not changed for 2 s (at most 20 s), so scripted input meets the page it is for.</summary>
        bool WaitSettled()
        {
            var start = DateTime.UtcNow;
            // A device takes a touch at any moment, but here each line waits until the printed
            // page has stayed the same for 2 s. While nothing has been printed it keeps waiting,
            // for at most 20 s. It always returns true, so only the end of input or quit stops
            // Run.
            while ((_shown == null || DateTime.UtcNow - _lastChange < TimeSpan.FromSeconds(2)) && DateTime.UtcNow - start < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(100);
            }
            return true;
        }

        void Refresh()
        {
            if (!Monitor.TryEnter(_refreshing))
            {
                return;
            }
            try
            {
                string text;
                lock (_sync)
                {
                    if (_dialog == null && _dialogs.Count > 0)
                    {
                        _dialog = _dialogs.Dequeue();
                    }
                    text = _dialog?.Show();
                }
                try
                {
                    text = text ?? _app.OnUiThread(Render);
                }
                catch (Exception e)
                {
                    text = "[screen] cannot show the page: " + e.Message;
                }
                if (text != null && text != _shown)
                {
                    _shown = text;
                    _lastChange = DateTime.UtcNow;
                    _output.WriteLine(text);
                }
            }
            finally
            {
                Monitor.Exit(_refreshing);
            }
        }

        void Act(string line)
        {
            lock (_sync)
            {
                if (_dialog != null)
                {
                    // While a dialog is shown every line goes to it and the page cannot be used; a
                    // line naming no button leaves it open, and back does not cancel it here.
                    _dialog = _dialog.Choose(line) ? null : _dialog;
                    return;
                }
            }
            var words = line.Split(new[] { ' ' }, 2);
            var page = Application.Current?.MainPage;
            if (line == "back")
            {
                var modal = page?.Navigation.ModalStack.LastOrDefault();
                if (modal != null && !modal.SendBackButtonPressed())
                {
                    modal.Navigation.PopModalAsync();
                }
                else if (modal == null && page?.SendBackButtonPressed() == false)
                {
                    _output.WriteLine("[android] back on the first page closes the app: type quit");
                }
            }
            else if (words[0] == "tab" && words.Length == 2)
            {
                var tabs = Chain().OfType<TabbedPage>().First();
                tabs.CurrentPage = tabs.Children.First(c => c.Title?.StartsWith(words[1], StringComparison.OrdinalIgnoreCase) == true);
            }
            else if (int.TryParse(words[0], out var number) && number >= 1 && number <= _items.Count && _items[number - 1].Act != null)
            {
                _items[number - 1].Act(words.Length == 2 ? words[1] : null);
            }
            else if (line.Length > 0)
            {
                _output.WriteLine("[screen] type a number (and text), back, tab NAME or quit");
            }
        }

        /// <summary>The pages shown, from the main page (or the top modal page) down to the innermost page.</summary>
        static IEnumerable<Page> Chain()
        {
            var page = Application.Current?.MainPage;
            page = page?.Navigation.ModalStack.LastOrDefault() ?? page;
            while (page != null)
            {
                yield return page;
                page = page is TabbedPage tabs ? tabs.CurrentPage
                    : page is NavigationPage navigation ? navigation.CurrentPage
                    : page is FlyoutPage flyout ? flyout.Detail
                    : null;
            }
        }

        string Render()
        {
            var chain = Chain().ToList();
            if (chain.Count == 0)
            {
                return null;
            }
            var items = new List<Item>();
            // As a renderer does: the pages no longer shown disappear, the pages shown appear.
            foreach (var gone in _appeared.Except(chain).ToList())
            {
                _appeared.Remove(gone);
                gone.SendDisappearing();
            }
            foreach (var page in chain)
            {
                if (_appeared.Add(page))
                {
                    page.SendAppearing();
                }
                // Shown, as a renderer would mark it: the page's alerts and action sheets are sent from now on.
                page.IsPlatformEnabled = true;
                foreach (var toolbarItem in page.ToolbarItems.Where(t => t.IsEnabled))
                {
                    items.Add(new Item("[toolbar " + toolbarItem.Text + "]", _ => ((IMenuItemController)toolbarItem).Activate()));
                }
            }
            Walk(chain.Last(), items);
            _items = items;
            var lines = new List<string> { "== " + (chain.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t)) ?? chain.Last().GetType().Name) + " ==" };
            var tabbed = chain.OfType<TabbedPage>().FirstOrDefault();
            if (tabbed != null)
            {
                lines.Add("tabs: " + string.Join(" | ", tabbed.Children.Select(c => c == tabbed.CurrentPage ? "[" + c.Title + "]" : c.Title)));
            }
            lines.AddRange(items.Select((item, i) => $"{i + 1,3}. {item.Text}"));
            return string.Join(Environment.NewLine, lines);
        }

        static void Walk(Element element, List<Item> items)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            var view = element as View;
            var tap = view?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrWhiteSpace(text) || tap != null)
                    {
                        items.Add(tap == null ? new Item(text) : new Item("[" + text + "]", _ => tap.SendTapped(view)));
                    }
                    foreach (var span in label.FormattedText?.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) ?? Enumerable.Empty<Span>())
                    {
                        items.Add(new Item("[" + span.Text + "]", _ => span.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view)));
                    }
                    return;
                case Button button:
                    items.Add(new Item("[" + button.Text + "]", _ => button.SendClicked(), button.IsEnabled));
                    return;
                case ImageButton imageButton:
                    items.Add(new Item("[image " + imageButton.Source + "]", _ => imageButton.SendClicked(), imageButton.IsEnabled));
                    return;
                case Entry entry:
                    items.Add(new Item($"entry \"{entry.Placeholder}\": {entry.Text}", text2 =>
                    {
                        // Completed is sent right after the text is set, as if return were
                        // pressed, where on a device it comes only when the user presses it.
                        entry.Text = text2;
                        entry.SendCompleted();
                    }, entry.IsEnabled));
                    return;
                case Editor editor:
                    items.Add(new Item($"editor: {editor.Text}", text2 => editor.Text = text2, editor.IsEnabled));
                    return;
                case Switch toggle:
                    items.Add(new Item("switch " + (toggle.IsToggled ? "on" : "off"), _ => toggle.IsToggled = !toggle.IsToggled, toggle.IsEnabled));
                    return;
                case CheckBox checkBox:
                    items.Add(new Item("checkbox " + (checkBox.IsChecked ? "on" : "off"), _ => checkBox.IsChecked = !checkBox.IsChecked, checkBox.IsEnabled));
                    return;
                case Picker picker:
                    items.Add(new Item($"picker \"{picker.Title}\": {picker.SelectedItem} ({string.Join(" | ", picker.Items)})",
                        text2 => picker.SelectedIndex = picker.Items.IndexOf(picker.Items.First(i => string.Equals(i, text2, StringComparison.OrdinalIgnoreCase))), picker.IsEnabled));
                    return;
                case Plugin.Segmented.Control.SegmentedControl segments:
                    items.Add(new Item("segments " + string.Join(" | ", segments.Children.Select((o, i) => i == segments.SelectedSegment ? "[" + o.Text + "]" : o.Text)),
                        text2 => segments.SelectSegment(segments.Children.IndexOf(segments.Children.First(o => string.Equals(o.Text, text2, StringComparison.OrdinalIgnoreCase)))), segments.IsEnabled));
                    return;
                case Slider slider:
                    items.Add(new Item($"slider {slider.Minimum}..{slider.Maximum}: {slider.Value}", text2 => slider.Value = double.Parse(text2), slider.IsEnabled));
                    return;
                case TimePicker timePicker:
                    items.Add(new Item("time " + timePicker.Time.ToString(@"hh\:mm"), text2 =>
                    {
                        timePicker.Time = TimeSpan.Parse(text2);
                        (timePicker as NodeV2.Views.CustomControls.CbTimePicker)?.OnTimeWasSet(timePicker.Time);
                    }, timePicker.IsEnabled));
                    return;
                case DatePicker datePicker:
                    items.Add(new Item("date " + datePicker.Date.ToString("yyyy-MM-dd"), text2 => datePicker.Date = DateTime.Parse(text2), datePicker.IsEnabled));
                    return;
                case XamForms.Controls.Calendar dayPicker:
                    items.Add(new Item($"calendar {dayPicker.SelectedDate:yyyy-MM-dd} ({dayPicker.MinDate:yyyy-MM-dd}..{dayPicker.MaxDate:yyyy-MM-dd})",
                        text2 => dayPicker.SelectDate(DateTime.Parse(text2)), dayPicker.IsEnabled));
                    return;
                case Xamarin.Plugin.Calendar.Controls.Calendar calendar:
                    // Each marked day with the colour of its marker.
                    items.Add(new Item("calendar: " + string.Join(", ", (calendar.Events ?? new Xamarin.Plugin.Calendar.Models.EventCollection()).OrderBy(e => e.Key)
                        .Select(e => e.Key.ToString("yyyy-MM-dd") + " " + (e.Value as Xamarin.Plugin.Calendar.Interfaces.IPersonalizableDayEvent)?.EventIndicatorColor?.ToHex()))));
                    return;
                case ListView listView:
                    // Every cell of the list is walked, including those a device would have
                    // scrolled out of view.
                    var cells = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
                    var groups = listView.IsGroupingEnabled ? Enumerable.Range(0, cells.Count).Select(g => cells.GetGroup(g)) : new[] { cells };
                    foreach (var (group, groupIndex) in groups.Select((g, i) => (g, i)))
                    {
                        if (listView.IsGroupingEnabled)
                        {
                            WalkCell(group.HeaderContent, items, null);
                        }
                        foreach (var (cell, index) in group.Select((c, i) => (c, i)))
                        {
                            WalkCell(cell, items, () => listView.NotifyRowTapped(groupIndex, index, cell));
                        }
                    }
                    return;
                case TableView tableView:
                    foreach (var section in tableView.Root)
                    {
                        if (!string.IsNullOrEmpty(section.Title))
                        {
                            items.Add(new Item("-- " + section.Title + " --"));
                        }
                        foreach (var cell in section)
                        {
                            WalkCell(cell, items, () => ((ITableViewController)tableView).Model.RowSelected(cell));
                        }
                    }
                    return;
                case ItemsView itemsView:
                    // A renderer makes views only for items on screen and keeps them; here a new
                    // view is made from the template for every item on every render, so anything
                    // set on one is gone by the next render.
                    foreach (var item in itemsView.ItemsSource ?? new object[0])
                    {
                        var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
                        var content = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                        content.BindingContext = item;
                        Walk(content, items);
                    }
                    return;
            }
            if (tap != null)
            {
                var name = element.GetType().GetProperty("ResourceId")?.GetValue(element) as string ?? element.AutomationId ?? element.GetType().Name;
                AddRow(element, items, "[", "]", _ => tap.SendTapped(view), true, Path.GetFileNameWithoutExtension(name).Split('.').Last());
                return;
            }
            var children = ((IElementController)element).LogicalChildren.ToList();
            // As a renderer lays them out: a visible view with a background over a whole absolute layout hides, and takes
            // the taps of, the views laid out before it.
            var cover = element is AbsoluteLayout ? children.FindLastIndex(c => c is VisualElement v && v.IsVisible && v.BackgroundColor != Color.Default
                && AbsoluteLayout.GetLayoutFlags(c) == AbsoluteLayoutFlags.All && AbsoluteLayout.GetLayoutBounds(c) == new Rectangle(0, 0, 1, 1)) : -1;
            foreach (var child in children.Skip(Math.Max(cover, 0)))
            {
                Walk(child, items);
            }
        }

        /// <summary>One item for content (its texts, else name) that acts as one, then what can be acted on inside it.</summary>
        static void AddRow(Element content, List<Item> items, string before, string after, Action<string> act, bool enabled, string name)
        {
            var inner = new List<Item>();
            foreach (var child in ((IElementController)content).LogicalChildren)
            {
                Walk(child, inner);
            }
            var texts = inner.Where(i => i.Act == null).Select(i => i.Text).ToList();
            if (texts.Count > 0 || act != null)
            {
                items.Add(new Item(before + (texts.Count > 0 ? string.Join(" | ", texts) : name) + after, act, enabled));
            }
            items.AddRange(inner.Where(i => i.Act != null));
        }

        /// <summary>The cells shown so far: a renderer sends each cell's appearing once, when it first shows it.</summary>
        static readonly ConditionalWeakTable<Cell, Cell> Appeared = new ConditionalWeakTable<Cell, Cell>();

        static void WalkCell(Cell cell, List<Item> items, Action tapped)
        {
            Appeared.GetValue(cell, shown =>
            {
                shown.SendAppearing();
                return shown;
            });
            switch (cell)
            {
                case TextCell textCell:
                    var text = textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " / " + textCell.Detail);
                    if (tapped != null || !string.IsNullOrEmpty(text))
                    {
                        items.Add(tapped == null ? new Item("-- " + text + " --") : new Item("> " + text, _ => tapped(), cell.IsEnabled));
                    }
                    break;
                case SwitchCell switchCell:
                    items.Add(new Item(switchCell.Text + ": switch " + (switchCell.On ? "on" : "off"), _ => switchCell.On = !switchCell.On, cell.IsEnabled));
                    break;
                case EntryCell entryCell:
                    items.Add(new Item($"{entryCell.Label}: entry {entryCell.Text}", text => entryCell.Text = text, cell.IsEnabled));
                    break;
                case ViewCell viewCell when viewCell.View != null:
                    AddRow(viewCell, items, tapped == null ? "-- " : "> ", tapped == null ? " --" : "", tapped == null ? null : (Action<string>)(_ => tapped()), cell.IsEnabled, "");
                    break;
            }
            // A long press on a row shows its context actions.
            foreach (var action in cell.HasContextActions ? cell.ContextActions : Enumerable.Empty<MenuItem>())
            {
                items.Add(new Item("[" + action.Text + "]", _ => ((IMenuItemController)action).Activate(), action.IsEnabled));
            }
        }

        sealed class Item
        {
            public Item(string text, Action<string> act = null, bool enabled = true)
            {
                Text = enabled || act == null ? text : text + " (disabled)";
                Act = enabled ? act : null;
            }

            public string Text { get; }

            public Action<string> Act { get; }
        }

        sealed class Dialog
        {
            readonly string _title;
            readonly List<string> _buttons;
            readonly Action<string> _result;

            public Dialog(string title, IEnumerable<string> buttons, Action<string> result)
            {
                _title = title;
                _buttons = buttons.Where(b => b != null).ToList();
                _result = result;
            }

            public string Show()
            {
                return "[dialog] " + _title + Environment.NewLine + string.Join(Environment.NewLine, _buttons.Select((b, i) => $"{i + 1,3}. [{b}]"));
            }

            /// <summary>Answers with button N; false (the dialog stays) for anything else.</summary>
            public bool Choose(string line)
            {
                if (!int.TryParse(line, out var n) || n < 1 || n > _buttons.Count)
                {
                    return false;
                }
                _result(_buttons[n - 1]);
                return true;
            }
        }
    }
}
