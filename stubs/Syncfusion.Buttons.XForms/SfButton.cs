// Stand-in for Syncfusion's SfButton: a Xamarin.Forms Button with a shadow setting.
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfButton : Button
    {
        public bool HasShadow { get; set; }
    }
}
