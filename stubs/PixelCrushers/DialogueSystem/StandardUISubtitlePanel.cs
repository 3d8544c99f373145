// Stand-in for PixelCrushers.DialogueSystem.StandardUISubtitlePanel (Dialogue System): a subtitle panel of the
// dialogue UI. Nothing is drawn; it holds the speaker's portrait and name and the subtitle text put on it.
using UnityEngine;
using UnityEngine.UI;

namespace PixelCrushers.DialogueSystem
{
    public class StandardUISubtitlePanel : MonoBehaviour
    {
        public Image portraitImage;
        public UITextField portraitName = new UITextField();
        public UITextField subtitleText = new UITextField();
    }
}
