// The stand-in phone's screen (no screen here): writes what the phone shows as text lines, each
// numbered so that a command can point at it: status bar, toolbar with its badges, the page's
// texts, entries, buttons, images that take a tap, pickers, check boxes and radio buttons, rows of
// lists and carousels made from their templates, web view address and links, popups on top, alerts,
// loading indicator and the other app the phone opened.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Graphics;
using LayoutDirection = Android.Views.LayoutDirection;
using StatusBarVisibility = Android.Views.StatusBarVisibility;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

namespace CalneLor.Device
{
    /// <summary>One line of the screen and the element it shows.</summary>
    public sealed class Line
    {
        public Line(object target, string text, int depth) { Target = target; Text = text; Depth = depth; }
        public object Target { get; }
        public string Text { get; }
        public int Depth { get; }
    }

    static class Screen
    {
        public static List<Line> Draw(FormsAppCompatActivity activity, int otherApps)
        {
            var lines = new List<Line>();
            var window = activity.Window;
            lines.Add(new Line(null, $"status bar {window.StatusBarColor}{(window.DecorView.SystemUiVisibility != StatusBarVisibility.Visible ? " dark icons" : "")} | layout {(window.DecorView.LayoutDirection == LayoutDirection.Rtl ? "right-to-left" : "left-to-right")}", 0));
            var page = activity.ModalStack.LastOrDefault() ?? activity.FormsApplication.MainPage;
            var frames = new List<Frame>();
            DrawPage(activity, page, lines, frames, 0);
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                lines.Add(new Line(null, "-- popup --", 0));
                DrawView(popup.Content, lines, frames, 1, 1);
            }
            var raised = frames.Where(f => Platform.GetRenderer(f) is FrameRenderer r && r.GetZ() > 0).ToList();
            if (frames.Count > 0)
                lines.Insert(1, new Line(null, $"frames: {raised.Count} raised{(raised.Count > 0 ? $" (z {((FrameRenderer)Platform.GetRenderer(raised[0])).GetZ()})" : "")}, {frames.Count - raised.Count} flat", 0));
            foreach (var transition in activity.Transitions.Skip(Math.Max(0, activity.Transitions.Count - 1)))
                lines.Insert(1, new Line(null, "last navigation: " + transition, 0));
            lock (Acr.UserDialogs.UserDialogs.Showing)
                foreach (var loading in Acr.UserDialogs.UserDialogs.Showing)
                    lines.Add(new Line(null, $"(( {loading}... ))", 0));
            foreach (var dialog in activity.Dialogs)
            {
                if (dialog is AlertArguments alert)
                    lines.Add(new Line(dialog, $"ALERT {alert.Title}: {alert.Message} {Buttons(alert.Accept, alert.Cancel)}", 0));
                else if (dialog is ActionSheetArguments sheet)
                    lines.Add(new Line(dialog, $"ACTION SHEET {sheet.Title}: {Buttons(sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).ToArray())}", 0));
            }
            lock (Android.Content.Context.StartedIntents)
                foreach (var intent in Android.Content.Context.StartedIntents.Skip(Android.Content.Context.StartedIntents.Count - otherApps))
                    lines.Add(new Line(intent, $"OTHER APP opened: {intent.Action} {intent.Data} (back returns)", 0));
            return lines;
        }

        static string Buttons(params string[] names) => string.Join(" ", names.Where(n => !string.IsNullOrEmpty(n)).Select(n => $"[{n}]"));

        static void DrawPage(FormsAppCompatActivity activity, Page page, List<Line> lines, List<Frame> frames, int depth)
        {
            switch (page)
            {
                case FlyoutPage flyout:
                    if (flyout.IsPresented)
                    {
                        lines.Add(new Line(flyout, "-- menu --", depth));
                        DrawPage(activity, flyout.Flyout, lines, frames, depth);
                    }
                    else DrawPage(activity, flyout.Detail, lines, frames, depth);
                    break;
                case NavigationPage navigation:
                    var current = navigation.CurrentPage;
                    if (NavigationPage.GetHasNavigationBar(current))
                    {
                        var toolbar = activity.Toolbar;
                        var menu = navigation.Parent is FlyoutPage && navigation.RootPage == current ? "= " : navigation.StackDepth > 1 && NavigationPage.GetHasBackButton(current) ? "< " : "";
                        if ((menu + current.Title).Trim().Length > 0) lines.Add(new Line(current, $"{menu}{current.Title}".Trim(), depth));
                        for (var i = 0; i < current.ToolbarItems.Count; i++)
                            lines.Add(new Line(current.ToolbarItems[i], $"  toolbar [{ToolbarText(current.ToolbarItems[i], toolbar, i)}]", depth));
                    }
                    DrawPage(activity, current, lines, frames, depth);
                    break;
                case ContentPage content:
                    DrawView(content.Content, lines, frames, depth, 1);
                    break;
            }
        }

        /// <summary>The toolbar item's text or icon, with the badge drawn over its menu icon.</summary>
        static string ToolbarText(ToolbarItem item, AndroidX.AppCompat.Widget.Toolbar toolbar, int index)
        {
            var name = string.IsNullOrEmpty(item.Text) ? (item.IconImageSource as FileImageSource)?.File : item.Text;
            if (index >= toolbar.Menu.Size() || toolbar.Menu.GetItem(index).Icon == null) return name;
            var canvas = new Canvas();
            toolbar.Menu.GetItem(index).Icon.Draw(canvas);
            var badge = canvas.Drawn.FirstOrDefault(d => d.StartsWith("text "));
            return badge == null ? name : $"{name} badge {badge.Split('"')[1]}";
        }

        /// <summary>A text field: what is typed in it, then its placeholder.</summary>
        static string Field(string text, string placeholder) =>
            $"{(string.IsNullOrEmpty(text) ? "" : $"\"{text}\" ")}{(string.IsNullOrEmpty(placeholder) ? "" : $"({placeholder})")}".TrimEnd();

        static void Add(List<Line> lines, object target, string text, int depth, double opacity) =>
            lines.Add(new Line(target, $"{text}{(Selected(target) ? " (selected)" : "")}{(opacity < 1 ? $" ({opacity * 100:0}% opacity)" : "")}", depth));

        /// <summary>Whether the element shows its Selected visual state.</summary>
        static bool Selected(object element) =>
            element is VisualElement visual && VisualStateManager.GetVisualStateGroups(visual).Any(g => g.CurrentState?.Name == "Selected");

        /// <summary>
        /// Every visible element is written whatever its size, place or clipping. Content scrolled
        /// out of a ScrollView or lying past the window's edge shows here, though a real screen
        /// would not show it.
        /// </summary>
        static void DrawView(Element element, List<Line> lines, List<Frame> frames, int depth, double opacity)
        {
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible) return;
                opacity *= visual.Opacity;
            }
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrWhiteSpace(text)) Add(lines, label, $"\"{text.Trim()}\"", depth, opacity);
                    return;
                case Button button:
                    Add(lines, button, $"[{button.Text}]{(button.IsEnabled ? "" : " (disabled)")}", depth, opacity);
                    return;
                case ImageButton imageButton:
                    Add(lines, imageButton, $"[icon {(imageButton.Source as FileImageSource)?.File}]", depth, opacity);
                    return;
                case Entry entry:
                    Add(lines, entry, $"entry {Field(entry.Text, entry.Placeholder)}{(entry.IsFocused ? " (focused)" : "")}", depth, opacity);
                    return;
                case Editor editor:
                    Add(lines, editor, $"text box {Field(editor.Text, editor.Placeholder)}", depth, opacity);
                    return;
                case SearchBar search:
                    Add(lines, search, $"search {Field(search.Text, search.Placeholder)}", depth, opacity);
                    return;
                case Picker picker:
                    var options = picker.Items.Count > 12 ? string.Join(" | ", picker.Items.Take(4)) + $" | ... | {picker.Items.Last()} ({picker.Items.Count})" : string.Join(" | ", picker.Items);
                    Add(lines, picker, $"picker {picker.Title}: {(picker.SelectedIndex < 0 ? "(none)" : picker.Items[picker.SelectedIndex])} {{{options}}}{(picker.IsEnabled ? "" : " (disabled)")}", depth, opacity);
                    return;
                case DatePicker date:
                    // The date is written as yyyy-MM-dd whatever the picker's Format, which on
                    // Android sets how it shows (the culture's short date, "d", by default). The
                    // pick command takes this same form.
                    Add(lines, date, $"date {date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}", depth, opacity);
                    return;
                case TimePicker time:
                    // hh is the span's hour count, 00 to 23, and the picker's Format is ignored.
                    // That Format is short time, "t", by default, which a phone may show as
                    // 12-hour with AM or PM. The pick command reads h:mm in the same 24-hour
                    // sense.
                    Add(lines, time, $"time {time.Time:hh\\:mm}", depth, opacity);
                    return;
                case CheckBox check:
                    Add(lines, check, $"[{(check.IsChecked ? "x" : " ")}] check box", depth, opacity);
                    return;
                case RadioButton radio:
                    Add(lines, radio, $"({(radio.IsChecked ? "o" : " ")}) radio{(radio.Content is string s ? " " + s : "")}{(radio.IsEnabled ? "" : " (disabled)")}", depth, opacity);
                    return;
                case Switch toggle:
                    Add(lines, toggle, $"switch {(toggle.IsToggled ? "on" : "off")}", depth, opacity);
                    return;
                case WebView web:
                    var browser = Platform.GetRenderer(web) as WebViewRenderer;
                    Add(lines, web, $"web page {browser?.Url}", depth, opacity);
                    foreach (var link in browser?.Links ?? new List<(string, string)>())
                        Add(lines, link.Url, $"  link \"{link.Text}\" -> {link.Url}", depth, opacity);
                    return;
                case CarouselView carousel:
                    var slides = (Platform.GetRenderer(carousel) as ItemsViewRenderer)?.Rows ?? Array.Empty<View>();
                    if (slides.Count == 0) return;
                    var position = Math.Max(0, Math.Min(carousel.Position, slides.Count - 1));
                    Add(lines, carousel, $"carousel {position + 1}/{slides.Count}", depth, opacity);
                    DrawView(slides[position], lines, frames, depth + 1, opacity);
                    return;
                case ItemsView items:
                    foreach (var row in (Platform.GetRenderer(items) as ItemsViewRenderer)?.Rows ?? Array.Empty<View>())
                    {
                        var selected = items is SelectableItemsView selectable && selectable.SelectedItem != null && Equals(selectable.SelectedItem, row.BindingContext);
                        Add(lines, row, selected ? "* row (selected)" : "* row", depth, opacity);
                        DrawView(row, lines, frames, depth + 1, opacity);
                    }
                    return;
                case ListView list:
                    foreach (var row in (Platform.GetRenderer(list) as ListViewRenderer)?.Rows ?? Array.Empty<View>())
                        DrawView(row, lines, frames, depth + 1, opacity);
                    return;
                case Frame frame:
                    frames.Add(frame);
                    break;
                case BoxView box:
                    if (Selected(box)) Add(lines, box, "----", depth, opacity);
                    return;
                case Image image:
                    // Only pictures loaded from a URI and images with a gesture recognizer get a
                    // line. Other images, which a real screen would show, leave nothing here.
                    if (image.Source is UriImageSource picture) Add(lines, image, $"picture {picture.Uri.Segments.Last()}", depth, opacity);
                    else if (image.GestureRecognizers.Count > 0) Add(lines, image, $"[image {(image.Source as FileImageSource)?.File}]", depth, opacity);
                    return;
                case IndicatorView _:
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                DrawView(child, lines, frames, depth + 1, opacity);
        }
    }
}
