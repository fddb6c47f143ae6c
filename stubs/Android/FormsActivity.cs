// Stand-in for Xamarin.Forms.Platform.Android's activity, renderer lookup and entry/editor renderers (the Android platform
// assembly of Xamarin.Forms), and for Xamarin.Essentials' Android-only members (Platform.Init, ToPlatformColor).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        /// <summary>Shows the application: it becomes current, its Shell's current page is kept created, and it starts.</summary>
        public void LoadApplication(Application application)
        {
            Application.Current = application;
            foreach (var element in ((IElementController)application).Descendants())
                Platform.Enable(element);
            application.DescendantAdded += (_, e) => Platform.Enable(e.Element);
            application.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Watch(application.MainPage);
            };
            Watch(application.MainPage);
            application.SendStart();
        }

        /// <summary>The Shell renderer's part: the current content's page is created on every change of state.</summary>
        private static void Watch(Page page)
        {
            if (page is not Shell shell)
                return;
            void Create()
            {
                try
                {
                    (shell.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();
                }
                catch (Exception e)
                {
                    global::Android.Util.Log.Error("ShellRenderer", e.ToString());
                }
            }
            shell.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(Shell.CurrentState) || e.PropertyName == nameof(Shell.CurrentItem))
                    Create();
            };
            Create();
        }
    }

    public static partial class Platform
    {
        private static readonly List<IVisualElementRenderer> Live = new();

        internal static void Enable(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
        }

        /// <summary>What the screen shows, in tree order, skipping invisible subtrees unless <paramref name="hidden"/>: the current
        /// page (a Shell's current page or the top modal page) or, when <paramref name="flyout"/>, the flyout header while the flyout shows.</summary>
        public static IEnumerable<Element> OnScreen(bool flyout = false, bool hidden = false)
        {
            var main = Application.Current?.MainPage;
            if (main == null)
                return Enumerable.Empty<Element>();
            if (flyout)
                return FlyoutShown() ? Visible(((IShellController)main).FlyoutHeader, hidden) : Enumerable.Empty<Element>();
            return Visible(main.Navigation.ModalStack.LastOrDefault() ?? (main as Shell)?.CurrentPage ?? main, hidden);
        }

        /// <summary>The flyout shows when the current page's flyout behaviour locks it open, or it has been opened.</summary>
        public static bool FlyoutShown() => CurrentFlyoutBehavior() is FlyoutBehavior.Locked ||
            CurrentFlyoutBehavior() is FlyoutBehavior.Flyout && ((Shell)Application.Current.MainPage).FlyoutIsPresented;

        /// <summary>The Shell's flyout behaviour for its current page (the nearest one set on the way up); Disabled without a Shell.</summary>
        public static FlyoutBehavior CurrentFlyoutBehavior()
        {
            if (Application.Current?.MainPage is not Shell shell)
                return Xamarin.Forms.FlyoutBehavior.Disabled;
            for (Element e = shell.CurrentPage; e != null && e != shell; e = e.Parent)
                if (e.IsSet(Shell.FlyoutBehaviorProperty))
                    return Shell.GetFlyoutBehavior(e);
            return shell.FlyoutBehavior;
        }

        public static IEnumerable<Element> Visible(Element element, bool hidden = false)
        {
            if (element == null || !hidden && element is VisualElement { IsVisible: false })
                yield break;
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            foreach (var e in Visible(child, hidden))
                yield return e;
        }

        /// <summary>Runs on the looper when it goes idle: elements of the page on screen, hidden ones too, with a registered
        /// renderer get one; renderers of elements no longer in the application are disposed.</summary>
        internal static void Update()
        {
            foreach (var renderer in Live.ToList())
                if (!InApplication(renderer.Element))
                {
                    Live.Remove(renderer);
                    renderer.Dispose();
                }
            foreach (var element in OnScreen(false, true).Concat(OnScreen(true, true)).OfType<VisualElement>())
            {
                if (GetRenderer(element) != null)
                    continue;
                var type = Registrar.Registered.GetHandlerTypeForObject(element);
                if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
                    continue;
                var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, Forms.Context);
                Live.Add(renderer);
                renderer.SetElement(element);
            }
        }

        private static bool InApplication(Element element)
        {
            while (element?.Parent != null)
                element = element.Parent;
            return element != null && element == Application.Current;
        }
    }

    public class EditorRenderer : ViewRenderer<Editor, global::Android.Widget.EditText>
    {
        public EditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            if (Control == null && e.NewElement != null)
                SetNativeControl(new global::Android.Widget.EditText(Context));
            base.OnElementChanged(e);
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            if (Control == null && e.NewElement != null)
                SetNativeControl(new global::Android.Widget.EditText(Context));
            base.OnElementChanged(e);
        }
    }
}

namespace Android.Widget
{
    public class EditText : Android.Views.View
    {
        public EditText(Context context) : base(context)
        {
        }

        public Android.Graphics.Color? TextColor { get; private set; }

        public void SetTextColor(Android.Graphics.Color color) => TextColor = color;
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;
    }

    public static class ColorExtensions
    {
        public static Android.Graphics.Color ToPlatformColor(this System.Drawing.Color color) => new(color.ToArgb());
    }
}
