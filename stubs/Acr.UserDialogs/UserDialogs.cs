// Stand-in for Acr.UserDialogs (not served by the registry): the loading indicator. Loading shows
// it until the dialog is hidden or disposed; the phone's screen draws what Showing holds.
using System;
using System.Collections.Generic;
using Android.App;

namespace Acr.UserDialogs
{
    public enum MaskType { Black, Clear, Gradient, None }

    public interface IProgressDialog : IDisposable
    {
        void Hide();
    }

    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new Dialogs();

        /// <summary>Titles of the loading indicators on screen, oldest first.</summary>
        public static List<string> Showing { get; } = new List<string>();

        public static void Init(Activity activity) { }

        sealed class Dialogs : IUserDialogs
        {
            public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
            {
                var dialog = new Progress(title ?? "Loading");
                if (show) dialog.Show();
                return dialog;
            }
        }

        sealed class Progress : IProgressDialog
        {
            readonly string title;
            bool shown;
            public Progress(string title) { this.title = title; }
            public void Show() { lock (Showing) { if (!shown) Showing.Add(title); shown = true; } }
            public void Hide() { lock (Showing) { if (shown) Showing.Remove(title); shown = false; } }
            public void Dispose() => Hide();
        }
    }
}
