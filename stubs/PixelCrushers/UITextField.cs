// Stand-in for PixelCrushers.UITextField (Pixel Crushers common library): a text field of the UI. Nothing is drawn;
// it holds its text.
using System;

namespace PixelCrushers
{
    [Serializable]
    public class UITextField
    {
        public string text { get; set; }
    }
}
