// Stand-in for TMPro.TMP_TextUtilities (TextMesh Pro): which link of a text lies under a screen point. With no glyph
// layout here, the visible characters are taken as one line spread evenly across the text's rectangle.
using UnityEngine;

namespace TMPro
{
    public static class TMP_TextUtilities
    {
        /// <summary>Index in textInfo.linkInfo of the link under the point, or -1.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text == null)
            {
                return -1;
            }
            var info = text.textInfo;
            if (info.linkCount == 0 || info.characterCount == 0)
            {
                return -1;
            }
            RectTransform rect = text.rectTransform;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, position, camera, out Vector2 local))
            {
                return -1;
            }
            Rect area = rect.rect;
            if (!area.Contains(local) || area.width <= 0f)
            {
                return -1;
            }
            int character = Mathf.Min(info.characterCount - 1, Mathf.FloorToInt((local.x - area.xMin) / area.width * info.characterCount));
            for (int i = 0; i < info.linkCount; i++)
            {
                var link = info.linkInfo[i];
                if (character >= link.linkTextfirstCharacterIndex && character < link.linkTextfirstCharacterIndex + link.linkTextLength)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
