// Stand-in for TMPro.TMP_SpriteAsset (TextMesh Pro): a sprite sheet used inline in texts; known by its name.
namespace TMPro
{
    public class TMP_SpriteAsset : TMP_Asset
    {
    }
}
