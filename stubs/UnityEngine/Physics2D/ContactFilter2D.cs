// Stand-in for UnityEngine.ContactFilter2D (Unity 2D physics): which colliders a query reports (layer mask and
// trigger switches).
namespace UnityEngine
{
    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        public void SetLayerMask(LayerMask layerMask)
        {
            this.layerMask = layerMask;
            useLayerMask = true;
        }

        /// <summary>Whether a collider passes the filter: trigger switch, then the layer bit of its object.</summary>
        internal bool Accepts(Collider2D collider)
        {
            if (collider.isTrigger && !useTriggers)
            {
                return false;
            }
            return !useLayerMask || (layerMask.value & (1 << collider.gameObject.layer)) != 0;
        }
    }
}
