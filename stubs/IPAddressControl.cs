// Stand-in for the third-party IPAddressControlLib.IPAddressControl, which NuGet does not serve:
// a plain TextBox with only the members that main_screen sets.
using System;
using System.Windows.Forms;

namespace IPAddressControlLib
{
    public class IPAddressControl : TextBox
    {
        public Boolean AllowInternalTab { get; set; }
        public Boolean AutoHeight { get; set; }
    }
}
