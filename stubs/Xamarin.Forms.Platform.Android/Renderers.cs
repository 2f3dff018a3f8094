// Stand-in for Xamarin.Forms' Android platform (no Android here): renderers are rowsByItem for the
// elements they are registered for (ExportRenderer), the project's own among them. Frames and
// navigation pages get overridable renderers; scroll views answer their scroll requests; items
// views and list views build their rows from their templates; web views load their address and
// follow links.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            global::Android.Graphics.Color.Argb((int)(self.A * 255), (int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255));
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        public static IVisualElementRenderer GetRenderer(VisualElement element) => renderers.TryGetValue(element, out var renderer) ? renderer : null;

        /// <summary>Takes an element and everything in it onto the screen: enabled, with its renderer.</summary>
        public static void Attach(Element element, Context context)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                if (!renderers.TryGetValue(visual, out _))
                {
                    var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(visual, context);
                    if (renderer != null)
                    {
                        renderers.Add(visual, renderer);
                        renderer.SetElement(visual);
                    }
                }
            }
            foreach (var child in Children(element).ToList()) Attach(child, context);
        }

        /// <summary>The element's logical children, then the rows its renderer built.</summary>
        public static IEnumerable<Element> Children(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren) yield return child;
            if (element is VisualElement visual && GetRenderer(visual) is IRowsRenderer rows)
                foreach (var row in rows.Rows) yield return row;
        }
    }

    interface IRowsRenderer
    {
        IReadOnlyList<View> Rows { get; }
    }

    /// <summary>Answers scroll requests at once, at the requested place.</summary>
    public class ScrollViewRenderer : IVisualElementRenderer
    {
        public ScrollViewRenderer(Context context) { }
        public VisualElement Element { get; private set; }
        public void SetElement(VisualElement element)
        {
            Element = element;
            var controller = (IScrollViewController)element;
            // ShouldAnimate is ignored: the position jumps and ScrollFinished is sent at once,
            // where the real renderer can smooth-scroll.
            controller.ScrollToRequested += (s, e) =>
            {
                controller.SetScrolledPosition(e.ScrollX, e.ScrollY);
                controller.SendScrollFinished();
            };
        }
    }

    /// <summary>Collection and carousel views: one row a data item, rowsByItem from the item template.</summary>
    public class ItemsViewRenderer : IVisualElementRenderer, IRowsRenderer
    {
        readonly Context context;
        readonly Dictionary<object, View> rowsByItem = new Dictionary<object, View>(ReferenceEqualityComparer.Instance);
        object source, template;

        public ItemsViewRenderer(Context context) { this.context = context; }
        public VisualElement Element { get; private set; }
        public void SetElement(VisualElement element) { Element = element; }

        public IReadOnlyList<View> Rows
        {
            get
            {
                var view = (ItemsView)Element;
                if (view.ItemsSource != source || view.ItemTemplate != template)
                {
                    rowsByItem.Clear();
                    source = view.ItemsSource;
                    template = view.ItemTemplate;
                }
                var rows = new List<View>();
                // Header, footer, grouping and the empty view add no rows here, unlike the real
                // renderer.
                foreach (var item in view.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                {
                    if (!rowsByItem.TryGetValue(item, out var row))
                    {
                        var chosen = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : view.ItemTemplate;
                        var content = chosen?.CreateContent();
                        row = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item.ToString() };
                        row.BindingContext = item;
                        row.Parent = view;
                        rowsByItem[item] = row;
                        Platform.Attach(row, context);
                    }
                    rows.Add(row);
                }
                return rows;
            }
        }
    }

    /// <summary>List views: header, the rows of their cells, footer.</summary>
    public class ListViewRenderer : IVisualElementRenderer, IRowsRenderer
    {
        public ListViewRenderer(Context context) { }
        public VisualElement Element { get; private set; }
        public void SetElement(VisualElement element) { Element = element; }

        public IReadOnlyList<Cell> Cells => ((ITemplatedItemsView<Cell>)Element).TemplatedItems.Cast<Cell>().ToList();

        public IReadOnlyList<View> Rows
        {
            get
            {
                var list = (IListViewController)Element;
                // Only ViewCells give rows; text, image, switch and entry cells stay in Cells
                // alone, though the real list view shows them.
                var rows = Cells.OfType<ViewCell>().Select(c => c.View).ToList();
                if (list.HeaderElement is View header) rows.Insert(0, header);
                if (list.FooterElement is View footer) rows.Add(footer);
                return rows;
            }
        }
    }

    /// <summary>Loads the web view's address; Follow goes on to another one, as a tapped link does.</summary>
    public class WebViewRenderer : IVisualElementRenderer
    {
        static readonly HttpClient http = new HttpClient();
        public WebViewRenderer(Context context) { }
        public VisualElement Element { get; private set; }
        public string Url { get; private set; }
        /// <summary>Text and address of each link on the loaded page.</summary>
        public IReadOnlyList<(string Text, string Url)> Links { get; private set; } = new List<(string, string)>();

        public void SetElement(VisualElement element)
        {
            Element = element;
            element.PropertyChanged += (s, e) => { if (e.PropertyName == WebView.SourceProperty.PropertyName) Load(); };
            Load();
        }

        void Load()
        {
            // An HtmlWebViewSource loads nothing here, where the real web view shows its HTML.
            if (((WebView)Element).Source is UrlWebViewSource source) Follow(source.Url);
        }

        public async void Follow(string url)
        {
            var controller = (IWebViewController)Element;
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            controller.SendNavigating(navigating);
            if (navigating.Cancel) return;
            Url = url;
            Links = new List<(string, string)>();
            var result = WebNavigationResult.Success;
            try
            {
                // Only the HTML is fetched: no script runs and no image or style loads, so Links
                // holds only anchors written in the markup.
                var html = await http.GetStringAsync(url);
                Links = Regex.Matches(html, "<a [^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase)
                    .Select(m => (Regex.Replace(m.Groups[2].Value, "<[^>]*>", "").Trim(), new Uri(new Uri(url), System.Net.WebUtility.HtmlDecode(m.Groups[1].Value)).AbsoluteUri)).ToList();
            }
            catch (Exception) { result = WebNavigationResult.Failure; }
            controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
        }
    }

    /// <summary>A flyout page's detail appears and disappears with it, and when it is replaced.</summary>
    public class FlyoutPageRenderer : IVisualElementRenderer
    {
        readonly Context context;
        public FlyoutPageRenderer(Context context) { this.context = context; }
        public VisualElement Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            Element = element;
            var page = (FlyoutPage)element;
            var shown = false;
            page.Appearing += (s, e) => { shown = true; ((IPageController)page.Detail).SendAppearing(); };
            page.Disappearing += (s, e) => { shown = false; ((IPageController)page.Detail).SendDisappearing(); };
            page.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(FlyoutPage.Detail) && page.Detail != null) ((IPageController)page.Detail).SendDisappearing(); };
            page.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(FlyoutPage.Detail) || !shown) return;
                Platform.Attach(page.Detail, context);
                (context as FormsAppCompatActivity)?.UpdateToolbar();
                ((IPageController)page.Detail).SendAppearing();
            };
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>A frame on screen; derived renderers set its elevation and shadow.</summary>
    public class FrameRenderer : global::Android.Views.View, IVisualElementRenderer
    {
        public FrameRenderer(Context context) : base(context) { }
        public Frame Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (Frame)element;
            OnElementChanged(new ElementChangedEventArgs<Frame>(old, Element));
        }

        /// <summary>
        /// Draws nothing here; the real renderer paints the frame's background, corners, border and
        /// shadow.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<Frame> e) { }
    }

    /// <summary>
    /// Shows the page a navigation page pushes or pops to: the page left disappears, the page shown
    /// appears. Each change is logged with whether it was animated.
    /// </summary>
    public class NavigationPageRenderer : IVisualElementRenderer
    {
        readonly Context context;
        public NavigationPageRenderer(Context context) { this.context = context; }
        public VisualElement Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            Element = element;
            var controller = (INavigationPageController)element;
            controller.PushRequested += (s, e) => e.Task = OnPushAsync(e.Page, e.Animated);
            controller.PopRequested += (s, e) => e.Task = OnPopViewAsync(e.Page, e.Animated);
            controller.PopToRootRequested += (s, e) => e.Task = OnPopToRootAsync(e.Page, e.Animated);
        }

        protected virtual Task<bool> OnPushAsync(Page view, bool animated)
        {
            var stack = ((INavigationPageController)Element).Pages.ToList();
            return Switch(stack.Count > 1 ? stack[stack.Count - 2] : null, view, "push", animated);
        }

        protected virtual Task<bool> OnPopViewAsync(Page page, bool animated)
        {
            var stack = ((INavigationPageController)Element).Pages.ToList();
            return Switch(page, stack[stack.IndexOf(page) - 1], "pop", animated);
        }

        protected virtual Task<bool> OnPopToRootAsync(Page page, bool animated) => Switch(null, page, "pop to root", animated);

        Task<bool> Switch(Page from, Page to, string change, bool animated)
        {
            if (from != null) ((IPageController)from).SendDisappearing();
            Platform.Attach(to, context);
            var activity = context as FormsAppCompatActivity;
            activity?.UpdateToolbar(to);
            activity?.Transitions.Add($"{change} to {to.GetType().Name}, {(animated ? "animated" : "not animated")}");
            ((IPageController)to).SendAppearing();
            // Completes at once with true; animated only goes into the log, where the real
            // renderer waits for its transition.
            return Task.FromResult(true);
        }
    }
}
