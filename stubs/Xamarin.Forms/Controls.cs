// Stand-in for Xamarin.Forms (not available here): controls, images, gestures and menu items (no rendering).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    #region Text

    [ContentProperty("Text")]
    public class Span : BindableObject
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public FontAttributes FontAttributes { get => Get(FontAttributes.None); set => Set(value); }
        public double FontSize { get => Get(-1.0); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
    }

    [ContentProperty("Spans")]
    public class FormattedString : BindableObject
    {
        public IList<Span> Spans { get; } = new ObservableCollection<Span>();

        public override string ToString() => string.Concat(System.Linq.Enumerable.Select(Spans, s => s.Text));
    }

    [ContentProperty("Text")]
    public class Label : View
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public FormattedString FormattedText { get => Get<FormattedString>(); set => Set(value); }
        /// <summary>
        /// The 14.0 default differs from Xamarin.Forms, where a font size of -1 means the
        /// platform's own size. Entry, Button and Picker here also use 14.0, while Span keeps -1.
        /// </summary>
        public double FontSize { get => Get(14.0); set => Set(value); }
        public FontAttributes FontAttributes { get => Get(FontAttributes.None); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public LineBreakMode LineBreakMode { get => Get(LineBreakMode.WordWrap); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get(TextAlignment.Start); set => Set(value); }
        public TextAlignment VerticalTextAlignment { get => Get(TextAlignment.Start); set => Set(value); }
        public Thickness Padding { get => Get(new Thickness()); set => Set(value); }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue)
        {
            OldTextValue = oldTextValue;
            NewTextValue = newTextValue;
        }

        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class Entry : View
    {
        public string Text
        {
            get => Get<string>();
            set
            {
                string old = Text;
                if (Set(value))
                {
                    TextChanged?.Invoke(this, new TextChangedEventArgs(old, value));
                }
            }
        }

        public string Placeholder { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler Completed;

        public void SendCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    #endregion


    #region Button, Picker, Image, BoxView

    public class Button : View
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        public FontAttributes FontAttributes { get => Get(FontAttributes.None); set => Set(value); }

        public event EventHandler Clicked;

        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Picker : View
    {
        public string Title { get => Get<string>(); set => Set(value); }
        public IList<string> Items { get; } = new ObservableCollection<string>();
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }

        public int SelectedIndex
        {
            get => Get(-1);
            set
            {
                if (Set(Math.Clamp(value, -1, Items.Count - 1)))
                {
                    OnPropertyChanged(nameof(SelectedItem));
                    SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public object SelectedItem
        {
            get => SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null;
            set => SelectedIndex = Items.IndexOf(value as string);
        }

        public event EventHandler SelectedIndexChanged;
    }

    public class Image : View
    {
        public ImageSource Source { get => Get<ImageSource>(); set => Set(value); }
        public Aspect Aspect { get => Get(Aspect.AspectFit); set => Set(value); }
    }

    public class BoxView : View
    {
        public Color Color { get => Get(Color.Default); set => Set(value); }
    }

    #endregion


    #region Image sources

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ImageSource FromResource(string resource)
        {
            return FromResource(resource, Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Xamarin.Forms opens the resource stream lazily through a stream factory. This stub
        /// instead copies the whole resource into Data at once, and leaves Data null, with no
        /// error, when the assembly has no resource by that name.
        /// </summary>
        public static ImageSource FromResource(string resource, Assembly sourceAssembly)
        {
            byte[] data = null;
            using (Stream stream = sourceAssembly.GetManifestResourceStream(resource))
            {
                if (stream != null)
                {
                    var memory = new MemoryStream();
                    stream.CopyTo(memory);
                    data = memory.ToArray();
                }
            }
            return new StreamImageSource { ResourceName = resource, Data = data };
        }

        /// <summary>
        /// Every string becomes a file source here. Xamarin.Forms turns an absolute URI whose
        /// scheme is not file into a URI source, and makes a file source only from the rest.
        /// </summary>
        public static implicit operator ImageSource(string source) => FromFile(source);
    }

    public class FileImageSource : ImageSource
    {
        public string File { get => Get<string>(); set => Set(value); }

        public override string ToString() => File;

        public static implicit operator FileImageSource(string file) => new FileImageSource { File = file };

        public static implicit operator string(FileImageSource file) => file?.File;
    }

    public class StreamImageSource : ImageSource
    {
        public string ResourceName { get; set; }
        public byte[] Data { get; set; }

        public override string ToString() => ResourceName;
    }

    #endregion


    #region Gestures and menu items

    public class GestureRecognizer : Element, IGestureRecognizer
    {
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter)
        {
            Parameter = parameter;
        }

        public object Parameter { get; }
    }

    public class TapGestureRecognizer : GestureRecognizer
    {
        public int NumberOfTapsRequired { get => Get(1); set => Set(value); }
        public object CommandParameter { get => Get<object>(); set => Set(value); }

        public event EventHandler Tapped;

        public void SendTapped(View sender)
        {
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public class MenuItem : Element
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public ImageSource IconImageSource { get => Get<ImageSource>(); set => Set(value); }
        public bool IsEnabled { get => Get(true); set => Set(value); }

        public FileImageSource Icon
        {
            get => IconImageSource as FileImageSource;
            set => IconImageSource = value;
        }

        public event EventHandler Clicked;

        public void Activate()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItemOrder Order { get => Get(ToolbarItemOrder.Default); set => Set(value); }
        public int Priority { get => Get(0); set => Set(value); }
    }

    #endregion
}
