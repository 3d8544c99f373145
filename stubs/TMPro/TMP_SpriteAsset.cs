// Stand-in for TMPro.TMP_SpriteAsset (TextMesh Pro): a sprite sheet used inline in texts; known by its name.
using UnityEngine;

namespace TMPro
{
    public class TMP_SpriteAsset : ScriptableObject
    {
    }
}
