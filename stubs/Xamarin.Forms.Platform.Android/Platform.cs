// Stand-in for Xamarin.Forms.Platform.Android (not available here): the activity that shows a Forms app on the Android main thread, and renderers for the views on the shown page.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// This does no Android setup beyond routing main-thread posts through the host loop, only
        /// when no Poster is set yet, and installing the platform services.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Looper.MainLooper.Poster ??= MainLoop.Current.BeginInvokeOnMainThread;
            Device.PlatformServices = new AndroidPlatformServices();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    internal class AndroidPlatformServices : IPlatformServices
    {
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => MainLoop.Current.StartTimer(interval, callback);
    }

    public class FormsAppCompatActivity : Activity
    {
        /// <summary>
        /// No native view tree is built here. Renderers are made only for elements whose type or a
        /// base type has an ExportRenderer attribute, and nothing is measured or laid out.
        /// </summary>
        public void LoadApplication(Application application)
        {
            Application.Current = application;
            Platform.Show(this, application.MainPage);
            application.SendStart();
            application.MainPage.SendAppearing();
        }

        protected override void OnDestroy()
        {
            Platform.Show(this, null);
            base.OnDestroy();
        }
    }

    public static class Platform
    {
        #region Private fields

        private static readonly Dictionary<Element, VisualElementRenderer> _renderers = new Dictionary<Element, VisualElementRenderer>();
        private static Dictionary<Type, Type> _rendererTypes;
        private static Context _context;
        private static Page _page;

        #endregion

        #region Host API

        public static void Launch(Assembly appAssembly)
        {
            Looper.MainLooper.Poster = MainLoop.Current.BeginInvokeOnMainThread;
            global::Android.App.Application.LaunchMainActivity(appAssembly);
        }

        public static VisualElementRenderer GetRenderer(VisualElement element) => _renderers.TryGetValue(element, out var renderer) ? renderer : null;

        #endregion

        internal static void Show(Context context, Page page)
        {
            if (_page != null)
            {
                _page.DescendantAdded -= _page_OnDescendantAdded;
                _page.DescendantRemoved -= _page_OnDescendantRemoved;
                _page.PropertyChanged -= _page_OnPropertyChanged;
            }

            _rendererTypes ??= AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetCustomAttributes<ExportRendererAttribute>())
                .GroupBy(a => a.Handler).ToDictionary(g => g.Key, g => g.Last().Target);
            _context = context;
            _page = page;
            if (page != null)
            {
                page.DescendantAdded += _page_OnDescendantAdded;
                page.DescendantRemoved += _page_OnDescendantRemoved;
                page.PropertyChanged += _page_OnPropertyChanged;
            }

            var shown = new List<Element>();
            Walk(page, shown);
            foreach (var element in _renderers.Keys.Except(shown).ToList())
            {
                Detach(element);
            }

            foreach (var element in shown)
            {
                Attach(element);
            }
        }

        private static void _page_OnDescendantAdded(object sender, ElementEventArgs e)
        {
            if (RendererType(e.Element) != null && IsShown(e.Element))
            {
                Attach(e.Element);
            }
        }

        private static void _page_OnDescendantRemoved(object sender, ElementEventArgs e) => Detach(e.Element);

        private static void _page_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NavigationPage.CurrentPage))
            {
                Show(_context, _page);
            }
        }

        private static void Walk(Element element, List<Element> list)
        {
            if (element != null)
            {
                list.Add(element);
                foreach (var child in ElementTree.GetChildren(element))
                {
                    Walk(child, list);
                }
            }
        }

        private static bool IsShown(Element element)
        {
            for (; element != _page; element = element.Parent)
            {
                if (element.Parent == null || !ElementTree.GetChildren(element.Parent).Contains(element))
                {
                    return false;
                }
            }

            return true;
        }

        private static Type RendererType(Element element)
        {
            for (var type = element.GetType(); type != null; type = type.BaseType)
            {
                if (_rendererTypes.TryGetValue(type, out var rendererType))
                {
                    return rendererType;
                }
            }

            return null;
        }

        private static void Attach(Element element)
        {
            var type = RendererType(element);
            if (type != null && !_renderers.ContainsKey(element))
            {
                var renderer = (VisualElementRenderer)Activator.CreateInstance(type, _context);
                _renderers[element] = renderer;
                renderer.SetElement((VisualElement)element);
            }
        }

        private static void Detach(Element element)
        {
            if (_renderers.Remove(element, out var renderer))
            {
                renderer.DispatchDetachedFromWindow();
                renderer.SetElement(null);
            }
        }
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

    public abstract class VisualElementRenderer : global::Android.Views.ViewGroup
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        internal abstract void SetElement(VisualElement element);
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(Context context) : base(context)
        {
        }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected void SetNativeControl(TNativeView control) => Control = control;

        internal override void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Unlike the real EntryRenderer, which creates its EditText once and maps placeholder,
        /// font and colors, this stub makes a new EditText for each new element. It copies only
        /// Text and puts the cursor at its end, and typing into the EditText is not written back to
        /// Entry.Text.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                e.OldElement.TextChanged -= Element_OnTextChanged;
            }

            if (e.NewElement != null)
            {
                SetNativeControl(new EditText(Context));
                Element_OnTextChanged(this, null);
                e.NewElement.TextChanged += Element_OnTextChanged;
            }
        }

        private void Element_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Control.SetText(Element.Text, TextView.BufferType.Normal);
            Control.SelectionStart = Control.SelectionEnd = Control.Text.Length;
        }
    }
}
