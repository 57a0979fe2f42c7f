// Stand-in for Syncfusion's SfTextInputLayout: a hint above the input view inside it, with the
// properties that the app's XAML sets.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ContainerType
    {
        Filled,
        Outlined,
        None
    }

    public enum ViewPosition
    {
        Inside,
        Outside
    }

    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty FocusedColorProperty = BindableProperty.Create(nameof(FocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);

        public View InputView
        {
            get { return Content; }
            set { Content = value; }
        }

        /// <summary>
        /// Unlike Syncfusion's control, Hint here is a plain property rather than a bindable one,
        /// so XAML can't bind it.
        /// </summary>
        public string Hint { get; set; }

        public ContainerType ContainerType { get; set; }

        public Color FocusedColor
        {
            get { return (Color)GetValue(FocusedColorProperty); }
            set { SetValue(FocusedColorProperty, value); }
        }

        public ViewPosition TrailingViewPosition { get; set; }

        public double FocusedStrokeWidth { get; set; }

        public double UnfocusedStrokeWidth { get; set; }

        public Thickness InputViewPadding { get; set; }

        public bool EnablePasswordVisibilityToggle { get; set; }
    }
}
