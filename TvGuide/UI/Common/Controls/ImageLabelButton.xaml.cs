/*
 * Tappable image-and-caption pair that acts as a button. The constructor sets the image, the text
 * and their LayoutValues sizes, and a tap raises Clicked.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TvGuide.UI.Common.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageLabelButton : StackLayout
    {
        /// <summary>
        /// The empty default delegate lets Clicked be raised without subscribers or a null check.
        /// </summary>
        public event EventHandler Clicked = delegate { };

        public ImageLabelButton(ImageSource image, string text)
        {
            InitializeComponent();

            _image.WidthRequest = LayoutValues.ImageLabelButton_Image_WidthRequest;
            _image.HeightRequest = LayoutValues.ImageLabelButton_Image_HeightRequest;
            _image.Source = image;

            _label.FontSize = LayoutValues.ImageLabelButton_Label_FontSize;
            _label.Text = text;
        }

        private void ImageLabelButton_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            Clicked(this, EventArgs.Empty);
        }
    }
}
