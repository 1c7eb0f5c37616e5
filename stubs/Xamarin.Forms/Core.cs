// Stand-in for Xamarin.Forms (not available here): bindable objects and the element tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    #region Bindable

    public class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal BindingPropertyChangedDelegate PropertyChanged;

        /// <summary>
        /// The validateValue argument is accepted but never stored or called, so a value it would
        /// reject is still set. Xamarin.Forms throws an ArgumentException in that case.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null)
        {
            return new BindableProperty
            {
                PropertyName = propertyName,
                ReturnType = returnType,
                DeclaringType = declaringType,
                DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null),
                DefaultBindingMode = defaultBindingMode,
                PropertyChanged = propertyChanged
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null)
        {
            return Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged);
        }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<string, object> _plainValues = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        public object GetValue(BindableProperty property)
        {
            return _values.TryGetValue(property, out object value) ? value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            object oldValue = GetValue(property);
            _values[property] = value;
            if (!Equals(oldValue, value))
            {
                property.PropertyChanged?.Invoke(this, oldValue, value);
                OnPropertyChanged(property.PropertyName);
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Properties built on Get and Set have no BindableProperty, so unlike their Xamarin.Forms
        /// counterparts they can't be read through GetValue or bound. Each value is keyed by the
        /// calling member's name, and the given default comes back until the first Set.
        /// </summary>
        internal T Get<T>(T defaultValue = default, [CallerMemberName] string name = null)
        {
            return _plainValues.TryGetValue(name, out object value) ? (T)value : defaultValue;
        }

        internal bool Set<T>(T value, [CallerMemberName] string name = null)
        {
            if (_plainValues.TryGetValue(name, out object old) && Equals(old, value))
            {
                return false;
            }
            _plainValues[name] = value;
            OnPropertyChanged(name);
            return true;
        }
    }

    #endregion


    #region Element tree

    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(Element element)
        {
            Element = element;
        }

        public Element Element { get; }
    }

    public class Element : BindableObject
    {
        internal Dictionary<string, object> _names;

        public Element Parent { get; set; }
        public string StyleId { get; set; }

        public event EventHandler<ElementEventArgs> DescendantAdded;
        public event EventHandler<ElementEventArgs> DescendantRemoved;

        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                if (e._names != null && e._names.TryGetValue(name, out object found))
                {
                    return found;
                }
            }
            return null;
        }

        internal void AddChild(Element child)
        {
            if (child == null)
            {
                return;
            }
            child.Parent = this;
            foreach (Element e in ElementTree.Subtree(child))
            {
                for (Element a = this; a != null; a = a.Parent)
                {
                    a.DescendantAdded?.Invoke(a, new ElementEventArgs(e));
                }
            }
        }

        internal void RemoveChild(Element child)
        {
            if (child == null)
            {
                return;
            }
            foreach (Element e in ElementTree.Subtree(child))
            {
                for (Element a = this; a != null; a = a.Parent)
                {
                    a.DescendantRemoved?.Invoke(a, new ElementEventArgs(e));
                }
            }
            child.Parent = null;
        }

        internal void SetChild<T>(ref T field, T value, [CallerMemberName] string name = null) where T : Element
        {
            if (field == value)
            {
                return;
            }
            T old = field;
            field = value;
            RemoveChild(old);
            AddChild(value);
            OnPropertyChanged(name);
        }

        internal virtual IEnumerable<Element> VisualChildren => Enumerable.Empty<Element>();

        internal virtual IEnumerable<Element> TreeChildren => VisualChildren;
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            return (T)element.FindByName(name);
        }
    }

    // A collection whose items become (tree) children of its owner.
    public class ElementCollection<T> : Collection<T>
    {
        readonly Element _owner;
        readonly bool _tree;

        public ElementCollection(Element owner, bool tree = true)
        {
            _owner = owner;
            _tree = tree;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Attach(item);
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            Detach(item);
        }

        protected override void ClearItems()
        {
            List<T> items = this.ToList();
            base.ClearItems();
            items.ForEach(Detach);
        }

        void Attach(T item)
        {
            if (item is Element e)
            {
                if (_tree)
                {
                    _owner.AddChild(e);
                }
                else
                {
                    e.Parent = _owner;
                }
            }
        }

        void Detach(T item)
        {
            if (item is Element e)
            {
                if (_tree)
                {
                    _owner.RemoveChild(e);
                }
                else
                {
                    e.Parent = null;
                }
            }
        }
    }

    #endregion


    #region Visual elements

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement;
            IsFocused = isFocused;
        }

        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public interface IAnimatable
    {
    }

    public class VisualElement : Element, IAnimatable
    {
        public bool IsVisible { get => Get(true); set => Set(value); }
        public bool IsEnabled { get => Get(true); set => Set(value); }
        public bool InputTransparent { get => Get(false); set => Set(value); }
        public double Opacity { get => Get(1.0); set => Set(value); }
        public double Scale { get => Get(1.0); set => Set(value); }
        public double WidthRequest { get => Get(-1.0); set => Set(value); }
        public double HeightRequest { get => Get(-1.0); set => Set(value); }
        public Color BackgroundColor { get => Get(Color.Default); set => Set(value); }
        /// <summary>
        /// Width and Height stay -1 in this stub because nothing measures or lays out elements. In
        /// Xamarin.Forms, layout replaces -1 with the arranged size.
        /// </summary>
        public double Width { get; } = -1;
        public double Height { get; } = -1;
        public bool IsFocused { get; private set; }

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        /// <summary>
        /// This walks up to the nearest NavigationPage and gives null when there is none.
        /// Xamarin.Forms instead gives elements a navigation proxy object.
        /// </summary>
        public INavigation Navigation
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent)
                {
                    if (e is NavigationPage navigationPage)
                    {
                        return navigationPage;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// This always marks the element focused and returns true. Xamarin.Forms passes the request
        /// to the platform and returns false when focus is not granted.
        /// </summary>
        public bool Focus()
        {
            if (!IsFocused)
            {
                IsFocused = true;
                OnPropertyChanged(nameof(IsFocused));
                Focused?.Invoke(this, new FocusEventArgs(this, true));
            }
            return true;
        }

        public void Unfocus()
        {
            if (IsFocused)
            {
                IsFocused = false;
                OnPropertyChanged(nameof(IsFocused));
                Unfocused?.Invoke(this, new FocusEventArgs(this, false));
            }
        }
    }

    public interface IGestureRecognizer
    {
    }

    public class View : VisualElement
    {
        public View()
        {
            GestureRecognizers = new ElementCollection<IGestureRecognizer>(this, false);
        }

        public Thickness Margin { get => Get(new Thickness()); set => Set(value); }
        public LayoutOptions HorizontalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
        public LayoutOptions VerticalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }
    }

    #endregion
}

namespace Xamarin.Forms.Internals
{
    public static class ElementTree
    {
        public static IEnumerable<Element> GetChildren(Element element) => element.VisualChildren.Where(e => e != null).ToList();

        internal static IEnumerable<Element> Subtree(Element element)
        {
            yield return element;
            foreach (Element child in element.TreeChildren.Where(e => e != null).ToList())
            {
                foreach (Element e in Subtree(child))
                {
                    yield return e;
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
