// Stand-in for UnityEngine.UI.MaskableGraphic (Unity UI): a graphic that masks can clip.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
        public override bool Raycast(Vector2 sp, Camera eventCamera)
        {
            return base.Raycast(sp, eventCamera);
        }
    }
}
