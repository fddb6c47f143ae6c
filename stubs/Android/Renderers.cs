// Stand-in for Xamarin.Forms.Platform.Android (the Android platform assembly of Xamarin.Forms): renderers, their registration
// attribute and lookup, and the Forms-to-Android colour conversion.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Content;

namespace Xamarin.Forms
{
    /// <summary>Assembly-level registration of a renderer (handler) for a Forms element type (target).</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        /// <summary>The native view the renderer shows (its Control).</summary>
        global::Android.Views.View NativeView { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        global::Android.Views.View IVisualElementRenderer.NativeView => Control;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TView)element);

        /// <summary>
        /// A null element is accepted here and only unbinds the old one, whereas Xamarin.Forms
        /// throws ArgumentException for an element that is not a TView, null included.
        /// </summary>
        public void SetElement(TView element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnElementPropertyChanged;
                Platform.SetRenderer(old, null);
            }
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
                Platform.SetRenderer(element, this);
            }
            OnElementChanged(new ElementChangedEventArgs<TView>(old, element));
        }

        /// <summary>
        /// Only stores the control, whereas the Xamarin.Forms renderer also adds it to the renderer
        /// as a child view and hooks up its focus handling.
        /// </summary>
        protected void SetNativeControl(TNativeView control) => Control = control;

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Only unhooks the element, whereas the Xamarin.Forms renderer also removes Control from
        /// its parent and disposes it when disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
                Platform.SetRenderer(Element, null);
            }
            base.Dispose(disposing);
        }
    }

    public static partial class Platform
    {
        private static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers = new();

        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            element != null && Renderers.TryGetValue(element, out var renderer) ? renderer : null;

        public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer)
        {
            Renderers.Remove(element);
            if (renderer != null)
                Renderers.Add(element, renderer);
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color) =>
            new global::Android.Graphics.Color((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));

        public static global::Android.Graphics.Color ToAndroid(this Color color, Color defaultColor) =>
            (color == Color.Default ? defaultColor : color).ToAndroid();
    }
}
