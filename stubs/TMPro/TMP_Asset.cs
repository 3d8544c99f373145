// Stand-in for TMPro.TMP_Asset (TextMesh Pro): base of the font and sprite assets; holds the asset's material.
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject
    {
        public Material material;
    }
}
