using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SimpleSmoothStreaming
{
    /// <summary>
    /// A Button that only stores one image per visual state. Nothing in this class switches between
    /// the images.
    /// </summary>
    public class ImageButton : Button
    {
        /// <summary>
        ///     Defines the NormalImageSourceProperty property.
        /// </summary>
        public static readonly DependencyProperty NormalImageSourceProperty =
            DependencyProperty.Register(
                "NormalImageSource",
                typeof(ImageSource),
                typeof(ImageButton),
                null);

        /// <summary>
        ///     Defines the OverImageSourceProperty property.
        /// </summary>
        public static readonly DependencyProperty OverImageSourceProperty =
            DependencyProperty.Register(
                "OverImageSource",
                typeof(ImageSource),
                typeof(ImageButton),
                null);

        /// <summary>
        ///     Defines the PressedImageSourceProperty property.
        /// </summary>
        public static readonly DependencyProperty PressedImageSourceProperty =
            DependencyProperty.Register(
                "PressedImageSource",
                typeof(ImageSource),
                typeof(ImageButton),
                null);

        /// <summary>
        ///     Defines the DisabledImageSourceProperty property.
        /// </summary>
        public static readonly DependencyProperty DisabledImageSourceProperty =
            DependencyProperty.Register(
                "DisabledImageSource",
                typeof(ImageSource),
                typeof(ImageButton),
                null);

        /// <summary>
        ///     Gets or sets the ImageSource for the Normal state.
        /// </summary>
        /// <value>A ImageSource.</value>
        public ImageSource NormalImageSource
        {
            // Reads the Normal state image, or null if none was set.
            get { return (ImageSource)GetValue(NormalImageSourceProperty); }
            set { SetValue(NormalImageSourceProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the ImageSource for the Over state.
        /// </summary>
        /// <value>A ImageSource.</value>
        public ImageSource OverImageSource
        {
            // Reads the Over state image, or null if none was set.
            get { return (ImageSource)GetValue(OverImageSourceProperty); }
            set { SetValue(OverImageSourceProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the ImageSource for the Pressed state.
        /// </summary>
        /// <value>A ImageSource.</value>
        public ImageSource PressedImageSource
        {
            // Reads the Pressed state image, or null if none was set.
            get { return (ImageSource)GetValue(PressedImageSourceProperty); }
            set { SetValue(PressedImageSourceProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the ImageSource for the Disabled state.
        /// </summary>
        /// <value>A ImageSource.</value>
        public ImageSource DisabledImageSource
        {
            // Reads the Disabled state image, or null if none was set.
            get { return (ImageSource)GetValue(DisabledImageSourceProperty); }
            set { SetValue(DisabledImageSourceProperty, value); }
        }
    }
}
