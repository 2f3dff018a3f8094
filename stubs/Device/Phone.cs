// The stand-in phone (no phone here): starts the app's launcher activity on a main thread as
// Android would, waits until the app settles, and acts on its screen as a finger does: tap, type,
// pick, check, scroll a carousel, back, open the flyout menu, answer an alert, follow a web link.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Switch = Xamarin.Forms.Switch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace CalneLor.Device
{
    public sealed class Phone
    {
        static int requests;
        Looper looper;
        FormsAppCompatActivity activity;
        int seenIntents;
        bool stopped;
        VisualElement focused;

        public const string Commands = "tap <what> | type <what>=<text> | pick <what>=<choice or date or time> | check <what> | scroll <carousel>[=<position>] | back | menu | answer <button> | follow <link> | wait <seconds or text> | screen | quit";

        /// <summary>Starts the app's launcher activity, as the phone does when its icon is tapped.</summary>
        public static Phone Start()
        {
            var phone = new Phone();
            lock (Android.Content.Context.StartedIntents) phone.seenIntents = Android.Content.Context.StartedIntents.Count;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                // The stub prepares the main looper itself on a background thread named main. On
                // Android the system prepares it on the process's first thread before any app code
                // runs, and a second PrepareMainLooper call throws.
                Looper.PrepareMainLooper();
                phone.looper = Looper.MainLooper;
                ready.Set();
                Looper.Loop();
            }) { IsBackground = true, Name = "main" };
            thread.Start();
            ready.Wait();
            DiagnosticListener.AllListeners.Subscribe(new HttpWatch(phone));
            var launcher = Assembly.Load("CalneLor.Droid").GetTypes().First(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
            phone.OnMain(() => phone.activity = (FormsAppCompatActivity)Android.App.Activity.Launch(launcher));
            phone.WaitIdle();
            return phone;
        }

        /// <summary>Ends the app's process: its main thread stops.</summary>
        public void Stop()
        {
            stopped = true;
            looper.Quit();
        }

        /// <summary>Runs code on the main thread and hands back its result.</summary>
        public T OnMain<T>(Func<T> code)
        {
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                new Handler(looper).Post(() => { try { result = code(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
                if (!done.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("The main thread is blocked.");
            }
            if (error != null) throw new InvalidOperationException(error.Message, error);
            return result;
        }

        public void OnMain(Action code) => OnMain(() => { code(); return 0; });

        /// <summary>Waits until the main thread has nothing to do and no request is under way.</summary>
        public void WaitIdle(int quietMilliseconds = 300)
        {
            var clock = Stopwatch.StartNew();
            long? since = null;
            while (clock.ElapsedMilliseconds < 30000)
            {
                if (looper.IsIdle && Volatile.Read(ref requests) == 0)
                {
                    since ??= clock.ElapsedMilliseconds;
                    if (clock.ElapsedMilliseconds - since >= quietMilliseconds) return;
                }
                else since = null;
                Thread.Sleep(10);
            }
        }

        /// <summary>Moves the phone's clock on, so its timers fire as if the time had passed.</summary>
        public void Advance(TimeSpan span)
        {
            looper.Advance(span);
            WaitIdle();
        }

        /// <summary>Apps the phone opened over this one that back has not closed yet.</summary>
        int OtherApps { get { lock (Android.Content.Context.StartedIntents) return Android.Content.Context.StartedIntents.Count - seenIntents; } }

        public List<Line> Lines() => OnMain(() => CalneLor.Device.Screen.Draw(activity, OtherApps));

        public string Screen() => Format(Lines());

        public static string Format(List<Line> lines) =>
            string.Join(Environment.NewLine, lines.Select((l, i) => $"{(l.Target == null ? "    " : $"{i + 1,3}")} {new string(' ', l.Depth * 2)}{l.Text}"));

        /// <summary>What identifies the screen, without the contents that change in place.</summary>
        public string Signature() => OnMain(() =>
            $"{activity.CurrentPage?.GetType().Name}|{activity.CurrentPage?.Title}|{activity.ModalStack.Count}|{PopupNavigation.Instance.PopupStack.Count}|{activity.Dialogs.Count}|{OtherApps}|{(activity.FormsApplication.MainPage as FlyoutPage)?.IsPresented}");

        /// <summary>Waits up to the given seconds for a text to be on screen.</summary>
        public bool WaitFor(string text, double seconds = 15)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                WaitIdle(50);
                if (Screen().Contains(text)) return true;
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                Thread.Sleep(100);
            }
        }

        /// <summary>Carries out one typed command and returns the screen after it, or what went wrong.</summary>
        public string Do(string command)
        {
            command = command.Trim();
            var space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            var equals = rest.IndexOf('=');
            var what = equals < 0 ? rest : rest.Substring(0, equals).Trim();
            var value = equals < 0 ? null : rest.Substring(equals + 1).Trim();
            try
            {
                WaitIdle();
                switch (verb)
                {
                    case "screen": break;
                    case "tap": Act(what, Tap); break;
                    case "check": Act(what, Check); break;
                    case "type": Act(what, e => Type(e, value ?? "")); break;
                    case "pick": Act(what, e => Pick(e, value ?? "")); break;
                    case "scroll": Act(what, e => Scroll(e, value)); break;
                    case "back": Back(); break;
                    case "menu": Menu(); break;
                    case "answer": Answer(rest); break;
                    case "follow": Act(rest, Follow, web: true); break;
                    case "wait":
                        if (double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)) Thread.Sleep(TimeSpan.FromSeconds(seconds));
                        else if (!WaitFor(rest)) return $"\"{rest}\" did not show up{Environment.NewLine}{Screen()}";
                        break;
                    default: return "unknown command; commands: " + Commands;
                }
                WaitIdle();
                return Screen();
            }
            catch (Exception ex)
            {
                return $"cannot {command}: {(ex is InvalidOperationException && ex.InnerException != null ? ex.InnerException.Message : ex.Message)}";
            }
        }

        /// <summary>
        /// Finds what a command points at, by its line number or its text, waiting a while for it to
        /// show; of the lines that match, the first that the action suits is acted on.
        /// </summary>
        void Act(string what, Action<object> action, bool web = false)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                var lines = Lines();
                if (!web && lines.FirstOrDefault(l => l.Target is AlertArguments || l.Target is ActionSheetArguments) is Line open)
                    throw new Exception($"an alert is open ({open.Text}); answer it first");
                Exception unsuited = null;
                foreach (var target in Find(lines, what, web))
                {
                    try { OnMain(() => action(target)); return; }
                    catch (InvalidOperationException ex) when (ex.InnerException is NotSupportedException) { unsuited = ex.InnerException; }
                }
                if (unsuited != null) throw unsuited;
                if (clock.Elapsed.TotalSeconds > 10) throw new Exception($"nothing on screen matches \"{what}\"");
                Thread.Sleep(100);
                WaitIdle();
            }
        }

        static IEnumerable<object> Find(List<Line> lines, string what, bool web)
        {
            if (int.TryParse(what, out var number) && number >= 1 && number <= lines.Count) return new[] { lines[number - 1].Target }.Where(t => t != null);
            if (web) return what.Contains("://") ? new[] { what } : lines.Where(l => l.Target is string && l.Text.Contains($"\"{what}\"", StringComparison.OrdinalIgnoreCase)).Select(l => l.Target);
            string Bare(Line l) => l.Text.Trim().Trim('"', '[', ']');
            var pointed = lines.Where(l => l.Target != null && !(l.Target is string)).ToList();
            return pointed.Where(l => string.Equals(Bare(l), what, StringComparison.OrdinalIgnoreCase))
                .Concat(pointed.Where(l => l.Text.Contains(what, StringComparison.OrdinalIgnoreCase))).Select(l => l.Target).Distinct();
        }

        void Tap(object target)
        {
            if (target is CarouselView carousel) target = (Platform.GetRenderer(carousel) as ItemsViewRenderer)?.Rows.ElementAtOrDefault(carousel.Position) ?? target;
            switch (target)
            {
                case Button button: if (button.IsEnabled) ((IButtonController)button).SendClicked(); return;
                case ImageButton imageButton: if (imageButton.IsEnabled) ((IButtonController)imageButton).SendClicked(); return;
                case RadioButton radio: if (radio.IsEnabled) radio.IsChecked = true; return;
                // A check box or switch is flipped here even when IsEnabled is false, unlike on
                // Android, where a disabled control takes no tap. Only a disabled button, image
                // button or radio button is left as it is by this method.
                case CheckBox check: check.IsChecked = !check.IsChecked; return;
                case Switch toggle: toggle.IsToggled = !toggle.IsToggled; return;
                case InputView input: Focus(input); return;
                case ToolbarItem item: ((IMenuItemController)item).Activate(); return;
            }
            for (var element = target as Element; element != null && !(element is Page); element = element.Parent)
            {
                if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(view);
                    return;
                }
                if (element.Parent is SelectableItemsView items && items.SelectionMode != SelectionMode.None)
                {
                    items.SelectedItem = element.BindingContext;
                    return;
                }
                if (element is Cell cell && cell.Parent is ListView list)
                {
                    list.NotifyRowTapped(((ITemplatedItemsView<Cell>)list).TemplatedItems.GetGlobalIndexOfItem(cell.BindingContext), cell);
                    return;
                }
            }
            throw new NotSupportedException("that does nothing when tapped");
        }

        /// <summary>Checks a check box, radio button or switch, or the one beside the text pointed at.</summary>
        void Check(object target)
        {
            var box = target is CheckBox || target is RadioButton || target is Switch ? target
                : ((target as Element)?.Parent as Layout<View>)?.Children.FirstOrDefault(c => c.IsVisible && (c is CheckBox || c is RadioButton || c is Switch));
            if (box == null) throw new NotSupportedException("there is no check box, radio button or switch there");
            Tap(box);
        }

        void Focus(VisualElement element)
        {
            if (focused != null && focused != element) ((IVisualElementController)focused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            focused = element;
            ((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        void Type(object target, string text)
        {
            if (!(target is InputView input)) throw new NotSupportedException("that is not a text field");
            Focus(input);
            switch (input)
            {
                // The whole text is set in one step, so TextChanged fires once with the full value
                // and any earlier text is replaced. Typing on a phone adds characters one by one
                // at the cursor.
                case Entry entry: entry.Text = text; break;
                case Editor editor: editor.Text = text; break;
                case SearchBar search: search.Text = text; break;
            }
        }

        static void Pick(object target, string value)
        {
            switch (target)
            {
                case Picker picker:
                    var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase))
                        ?? picker.Items.FirstOrDefault(i => i.Contains(value, StringComparison.OrdinalIgnoreCase)));
                    if (index < 0) throw new Exception($"the picker has no \"{value}\"");
                    picker.SelectedIndex = index;
                    return;
                case DatePicker date: date.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture); return;
                case TimePicker time: time.Time = TimeSpan.ParseExact(value, "h\\:mm", CultureInfo.InvariantCulture); return;
            }
            throw new NotSupportedException("that is not a picker");
        }

        static void Scroll(object target, string position)
        {
            if (!(target is CarouselView carousel)) throw new NotSupportedException("that is not a carousel");
            carousel.Position = position == null ? carousel.Position + 1 : int.Parse(position, CultureInfo.InvariantCulture) - 1;
        }

        /// <summary>Opens the flyout menu, or closes it when it is open, once the app shows one.</summary>
        void Menu()
        {
            var clock = Stopwatch.StartNew();
            while (!OnMain(() =>
            {
                if (!(activity.FormsApplication.MainPage is FlyoutPage flyout) || activity.ModalStack.Count > 0) return false;
                flyout.IsPresented = !flyout.IsPresented;
                return true;
            }))
            {
                if (clock.Elapsed.TotalSeconds > 10) throw new Exception("this screen has no menu");
                Thread.Sleep(100);
                WaitIdle();
            }
        }

        void Back()
        {
            // Back over another app only moves the count past that app's intent and calls nothing
            // on the activity. On Android the other app closes and this activity is started and
            // resumed again, so its OnResume runs, which does not happen here.
            if (OtherApps > 0) { seenIntents++; return; }
            OnMain(() => activity.OnBackPressed());
        }

        void Answer(string button)
        {
            OnMain(() =>
            {
                var dialog = activity.Dialogs.FirstOrDefault() ?? throw new Exception("no alert is open");
                if (dialog is AlertArguments alert)
                {
                    if (string.Equals(button, alert.Accept, StringComparison.OrdinalIgnoreCase)) alert.SetResult(true);
                    else if (string.Equals(button, alert.Cancel, StringComparison.OrdinalIgnoreCase) || alert.Cancel == null && alert.Accept == null) alert.SetResult(false);
                    else throw new Exception($"the alert has no [{button}]");
                }
                else
                {
                    var sheet = (ActionSheetArguments)dialog;
                    var choice = sheet.Buttons.Concat(new[] { sheet.Cancel, sheet.Destruction }).FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase))
                        ?? throw new Exception($"the action sheet has no [{button}]");
                    sheet.SetResult(choice);
                }
                activity.Dialogs.Remove(dialog);
            });
        }

        void Follow(object target)
        {
            var web = FindWebView(activity.CurrentPage);
            if (web == null || !(Platform.GetRenderer(web) is WebViewRenderer browser)) throw new Exception("no web page is open");
            browser.Follow((string)target);
        }

        static WebView FindWebView(Element element) => element is WebView web ? web : ((IElementController)element).LogicalChildren.Select(FindWebView).FirstOrDefault(w => w != null);

        /// <summary>Counts the app's web requests under way, so the phone can wait for their answers.</summary>
        sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            readonly Phone phone;
            public HttpWatch(Phone phone) { this.phone = phone; }
            public void OnNext(DiagnosticListener listener) { if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this); }
            public void OnNext(KeyValuePair<string, object> e)
            {
                if (phone.stopped) return;
                if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref requests);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                {
                    // An answer with a body stays under way until the body is read, so that the wait
                    // for idle cannot end while the answer is still on its way to the main thread.
                    if (e.Value.GetType().GetProperty("Response")?.GetValue(e.Value) is HttpResponseMessage response && response.Content != null)
                        response.Content = new Arriving(response.Content, phone.looper);
                    else Interlocked.Decrement(ref requests);
                }
            }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        /// <summary>
        /// An answer's body, there only once the main thread has ended the message it was running when
        /// the answer came: over a real network an answer never arrives while the code that asked still runs.
        /// </summary>
        sealed class Arriving : HttpContent
        {
            readonly HttpContent body;
            readonly Looper looper;
            int read;

            public Arriving(HttpContent body, Looper looper)
            {
                this.body = body;
                this.looper = looper;
                foreach (var header in body.Headers) Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                var arrived = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                new Handler(looper).Post(() => arrived.SetResult(true));
                try
                {
                    await Task.WhenAny(arrived.Task, Task.Delay(1000));
                    await body.CopyToAsync(stream);
                }
                finally { Read(); }
            }

            void Read()
            {
                if (Interlocked.Exchange(ref read, 1) == 0) Interlocked.Decrement(ref requests);
            }

            protected override bool TryComputeLength(out long length)
            {
                length = 0;
                return false;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing) { Read(); body.Dispose(); }
                base.Dispose(disposing);
            }
        }
    }
}
