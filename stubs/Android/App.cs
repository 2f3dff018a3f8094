// Stand-in for Mono.Android and AndroidX (no Android here): contexts, activities, intents,
// views, menus and drawables, with only the members CalneLor.Droid, the library stand-ins and the
// headless phone call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Graphics;
using Android.OS;
using Android.Views;

namespace Java.IO
{
    public class File
    {
        public File(string path) { AbsolutePath = path; }
        public string AbsolutePath { get; }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Library resource ids need no update: all of them are the app's own.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.Content
{
    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public string Action { get; }
        public Android.Net.Uri Data { get; }
    }

    public class Context
    {
        /// <summary>Activities of other apps that this one started, oldest first; the screen shows them.</summary>
        public static List<Intent> StartedIntents { get; } = new List<Intent>();

        /// <summary>The app's private storage: the CALNELOR_STORAGE folder, else ./phone-storage.</summary>
        public Java.IO.File FilesDir
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("CALNELOR_STORAGE") ?? "phone-storage";
                Directory.CreateDirectory(dir);
                return new Java.IO.File(Path.GetFullPath(dir));
            }
        }

        public Content.Res.Resources Resources { get; } = new Content.Res.Resources();

        /// <summary>
        /// Only records the intent here; Android resolves it to an activity and throws
        /// ActivityNotFoundException when nothing can handle it.
        /// </summary>
        public void StartActivity(Intent intent) { lock (StartedIntents) StartedIntents.Add(intent); }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    /// <summary>A 1080 x 2400 screen at 420 dpi.</summary>
    public class DisplayMetrics
    {
        public int WidthPixels { get; } = 1080;
        public int HeightPixels { get; } = 2400;
        public float Density { get; } = 2.625f;
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Content.Context
    {
        View content;

        public Window Window { get; } = new Window();

        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        /// <summary>Leaves the app, as the back button does on the first screen.</summary>
        public virtual void OnBackPressed() { Finished = true; }

        public bool Finished { get; private set; }

        public void SetContentView(View view) { content = view; }

        public T FindViewById<T>(int id) where T : View => content?.FindViewById(id) as T;

        public void RunOnUiThread(Action action)
        {
            if (System.Threading.Thread.CurrentThread == Looper.MainLooper.Thread) action();
            else new Handler(Looper.MainLooper).Post(action);
        }

        /// <summary>What the system does to start an activity: create it and call OnCreate.</summary>
        public static Activity Launch(Type activityType)
        {
            var activity = (Activity)Activator.CreateInstance(activityType);
            activity.OnCreate(null);
            return activity;
        }
    }
}

namespace Android.Views
{
    public enum LayoutDirection { Ltr = 0, Rtl = 1 }

    [Flags]
    public enum SystemUiFlags { Visible = 0, LightStatusBar = 8192 }

    public enum StatusBarVisibility { Visible = 0 }

    public class View
    {
        public View() { }
        public View(Content.Context context) { Context = context; }
        public Content.Context Context { get; }
        public int Id { get; set; }
        public float Elevation { get; set; }
        public float TranslationZ { get; set; }
        public float GetZ() => Elevation + TranslationZ;
        public void SetZ(float z) { TranslationZ = z - Elevation; }
        public Color OutlineAmbientShadowColor { get; private set; }
        public Color OutlineSpotShadowColor { get; private set; }
        public void SetOutlineAmbientShadowColor(Color color) { OutlineAmbientShadowColor = color; }
        public void SetOutlineSpotShadowColor(Color color) { OutlineSpotShadowColor = color; }
        public LayoutDirection LayoutDirection { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        /// <summary>
        /// Views without an id keep Id 0 here, so FindViewById(0) returns the first such view; on
        /// Android an unset id is View.NO_ID, which findViewById never matches.
        /// </summary>
        public virtual View FindViewById(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        public ViewGroup(Content.Context context) : base(context) { }
        public void AddView(View child) { children.Add(child); }
        public override View FindViewById(int id) => base.FindViewById(id) ?? children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
    }

    public class Window
    {
        public View DecorView { get; } = new View();
        public Color StatusBarColor { get; private set; }
        /// <summary>
        /// Stored whatever the window flags are; on Android the colour shows only while the window
        /// draws the system bar backgrounds and its status bar is not translucent.
        /// </summary>
        public void SetStatusBarColor(Color color) { StatusBarColor = color; }
    }

    public interface IMenuItem
    {
        string TitleFormatted { get; }
        Graphics.Drawables.Drawable Icon { get; }
        IMenuItem SetIcon(Graphics.Drawables.Drawable icon);
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem Add(string title);
        void Clear();
    }

    /// <summary>
    /// Builds views from the app's layout files (Resources/layout/*.xml beside its assembly), with
    /// ids from its Resource class, as aapt and the inflater do.
    /// </summary>
    public class LayoutInflater
    {
        readonly Content.Context context;
        public LayoutInflater(Content.Context context) { this.context = context; }

        public View Inflate(int resource, ViewGroup root)
        {
            var assembly = context.GetType().Assembly;
            string Name(string kind, int value) => assembly.GetTypes().Where(t => t.Name == kind && t.DeclaringType?.Name == "Resource")
                .SelectMany(t => t.GetFields()).First(f => (int)f.GetRawConstantValue() == value).Name;
            int Id(string name) => (int)assembly.GetTypes().First(t => t.Name == "Id" && t.DeclaringType?.Name == "Resource").GetField(name).GetRawConstantValue();
            var file = Path.Combine(Path.GetDirectoryName(assembly.Location), "Resources", "layout", Name("Layout", resource) + ".xml");
            XNamespace android = "http://schemas.android.com/apk/res/android";
            View Create(XElement e)
            {
                // Each element other than the AppCompat Toolbar becomes a plain ViewGroup and only
                // android:id is read; Android instead builds the class the element names and
                // applies all its attributes.
                var view = e.Name.LocalName == "androidx.appcompat.widget.Toolbar" ? new AndroidX.AppCompat.Widget.Toolbar(context) : new ViewGroup(context);
                var id = (string)e.Attribute(android + "id");
                if (id != null) view.Id = Id(id.Substring(id.IndexOf('/') + 1));
                foreach (var child in e.Elements()) (view as ViewGroup)?.AddView(Create(child));
                return view;
            }
            var made = Create(XDocument.Load(file).Root);
            root?.AddView(made);
            // Returns the inflated view even when it was added to root; Android's
            // Inflate(resource, root) with a non-null root returns root.
            return made;
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public static Color Argb(int a, int r, int g, int b) => new Color(r, g, b, a);
        public static Color Gray => new Color(0x88, 0x88, 0x88, 0xFF);
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public class Paint
    {
        public Color Color { get; set; }
        public float TextSize { get; set; }
    }

    /// <summary>
    /// A canvas with no pixels: it keeps what is drawn on it, so the phone's screen can tell it.
    /// </summary>
    public class Canvas
    {
        public List<string> Drawn { get; } = new List<string>();
        /// <summary>
        /// DrawCircle and DrawText keep only the shape or text and the paint colour; positions,
        /// radius and text size are dropped, whereas Android paints them at those coordinates.
        /// </summary>
        public void DrawCircle(float cx, float cy, float radius, Paint paint) { Drawn.Add($"circle {paint.Color}"); }
        public void DrawText(string text, float x, float y, Paint paint) { Drawn.Add($"text \"{text}\" {paint.Color}"); }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable
    {
        public abstract void Draw(Canvas canvas);
    }

    public class LayerDrawable : Drawable
    {
        readonly Drawable[] layers;
        public LayerDrawable(Drawable[] layers) { this.layers = layers; }
        public int NumberOfLayers => layers.Length;
        public Drawable GetDrawable(int index) => layers[index];
        public override void Draw(Canvas canvas) { foreach (var layer in layers) layer.Draw(canvas); }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Android.Content.Context context) : base(context) { }
        public IMenu Menu { get; } = new ToolbarMenu();
        public string Title { get; set; }

        sealed class ToolbarMenu : IMenu
        {
            readonly List<IMenuItem> items = new List<IMenuItem>();
            public int Size() => items.Count;
            public IMenuItem GetItem(int index) => items[index];
            public IMenuItem Add(string title) { var item = new MenuItem(title); items.Add(item); return item; }
            public void Clear() => items.Clear();
        }

        sealed class MenuItem : IMenuItem
        {
            public MenuItem(string title) { TitleFormatted = title; }
            public string TitleFormatted { get; }
            public Android.Graphics.Drawables.Drawable Icon { get; private set; }
            public IMenuItem SetIcon(Android.Graphics.Drawables.Drawable icon) { Icon = icon; return this; }
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity { }
}
