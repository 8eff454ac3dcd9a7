/*
 * Lookless control whose look comes from a control template found through its default style key.
 * It exposes text, two images, an orientation and two styles for that template to bind to.
 * ActiveImage, PassiveImage and IsActive each have a change callback that runs UpdateImage, which
 * chooses the image stored in CurrentImage. OnApplyTemplate then fetches the named image and text
 * parts from whatever template is applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;



namespace PELLERIX.Controls
{
    [TemplatePart(Name = ElementImage, Type = typeof(Image))]
    [TemplatePart(Name = ElementText, Type = typeof(TextBlock))]
    public class ButtonImageTextContent : Control
    {
        /// <summary>
        /// These names must match the x:Name values in the control template for the part lookups to
        /// succeed.
        /// </summary>
        private const string ElementImage = "PART_Image";
        private const string ElementText = "PART_Text";
        /// <summary>
        /// Null until OnApplyTemplate runs. They stay null if the template lacks a part of that
        /// name or the part is of another type.
        /// </summary>
        private Image _image;
        private TextBlock _textblock;

        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ButtonImageTextContent), new PropertyMetadata(""));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty ActiveImageProperty =
            DependencyProperty.Register("ActiveImage", typeof(ImageSource), typeof(ButtonImageTextContent), new PropertyMetadata(null, (o, e) => { (o as ButtonImageTextContent).UpdateImage(); }));

        public ImageSource ActiveImage
        {
            get { return (ImageSource)GetValue(ActiveImageProperty); }
            set { SetValue(ActiveImageProperty, value); }
        }

        public static readonly DependencyProperty PassiveImageProperty =
            DependencyProperty.Register("PassiveImage", typeof(ImageSource), typeof(ButtonImageTextContent), new PropertyMetadata(null, (o, e) => { (o as ButtonImageTextContent).UpdateImage(); }));

        public ImageSource PassiveImage
        {
            get { return (ImageSource)GetValue(PassiveImageProperty); }
            set { SetValue(PassiveImageProperty, value); }
        }

        /// <summary>
        /// Has no callback of its own. UpdateImage overwrites any value set directly the next time
        /// ActiveImage, PassiveImage or IsActive changes.
        /// </summary>
        public static readonly DependencyProperty CurrentImageProperty =
        DependencyProperty.Register("CurrentImage", typeof(ImageSource), typeof(ButtonImageTextContent), new PropertyMetadata(null));

        public ImageSource CurrentImage
        {
            get { return (ImageSource)GetValue(CurrentImageProperty); }
            set { SetValue(CurrentImageProperty, value); }
        }

        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(ButtonImageTextContent), new PropertyMetadata(false, (o, e) => { (o as ButtonImageTextContent).UpdateImage(); }));

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        /// <summary>
        /// Defaults to Horizontal. Nothing in this class reads it, so any effect on layout depends
        /// on the template.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ButtonImageTextContent), new PropertyMetadata(Orientation.Horizontal));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// ImageStyle and TextStyle default to null and are stored for the template to apply to its
        /// parts.
        /// </summary>
        public static readonly DependencyProperty ImageStyleProperty =
            DependencyProperty.Register("ImageStyle", typeof(Style), typeof(ButtonImageTextContent), new PropertyMetadata(null));

        public Style ImageStyle
        {
            get { return (Style)GetValue(ImageStyleProperty); }
            set { SetValue(ImageStyleProperty, value); }
        }

        public static readonly DependencyProperty TextStyleProperty =
           DependencyProperty.Register("TextStyle", typeof(Style), typeof(ButtonImageTextContent), new PropertyMetadata(null));

        public Style TextStyle
        {
            get { return (Style)GetValue(TextStyleProperty); }
            set { SetValue(TextStyleProperty, value); }
        }

        /// <summary>
        /// Uses the active image only when one is set and the control is active. Otherwise it falls
        /// back to the passive image. Example: IsActive true, ActiveImage null, PassiveImage P
        /// gives P. IsActive false gives P even if ActiveImage is set. Both images null gives null.
        /// </summary>
        private void UpdateImage()
        {
            if (ActiveImage != null && IsActive)
            {
                this.CurrentImage = ActiveImage;
            }
            else
            {
                this.CurrentImage = PassiveImage;
            }
        }

        public ButtonImageTextContent()
        {
        }

        /// <summary>
        /// Points WPF's default-style lookup at this type, so the theme style keyed by this type
        /// supplies the template. Without such a style the control renders nothing.
        /// </summary>
        static ButtonImageTextContent()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonImageTextContent), new FrameworkPropertyMetadata(typeof(ButtonImageTextContent)));
        }

        /// <summary>
        /// The base call comes first. The safe casts leave a field null instead of throwing when a
        /// part is missing or mistyped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this._image = GetTemplateChild(ElementImage) as System.Windows.Controls.Image;
            this._textblock = GetTemplateChild(ElementText) as System.Windows.Controls.TextBlock;
        }
    }

}
