// Stand-in for UnityEngine.Rendering.Universal.Light2D (URP): a 2D light's settings, held (no lighting is computed).
namespace UnityEngine.Rendering.Universal
{
    public sealed class Light2D : Light2DBase
    {
        [SerializeField]
        private float m_Intensity = 1f;
        [SerializeField]
        private Color m_Color = Color.white;
        [SerializeField]
        private float m_PointLightInnerRadius;
        [SerializeField]
        private bool m_ShadowsEnabled;
        [SerializeField]
        private float m_ShadowIntensity = 0.75f;
        [SerializeField]
        private bool m_ShadowVolumeIntensityEnabled;
        [SerializeField]
        private float m_ShadowVolumeIntensity = 0.75f;
        [SerializeField]
        private bool m_LightVolumeEnabled;
        [SerializeField]
        private float m_LightVolumeIntensity = 1f;

        public float intensity
        {
            get { return m_Intensity; }
            set { m_Intensity = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public float pointLightInnerRadius
        {
            get { return m_PointLightInnerRadius; }
            set { m_PointLightInnerRadius = value; }
        }

        public bool shadowsEnabled
        {
            get { return m_ShadowsEnabled; }
            set { m_ShadowsEnabled = value; }
        }

        public float shadowIntensity
        {
            get { return m_ShadowIntensity; }
            set { m_ShadowIntensity = Mathf.Clamp01(value); }
        }

        public bool volumetricShadowsEnabled
        {
            get { return m_ShadowVolumeIntensityEnabled; }
            set { m_ShadowVolumeIntensityEnabled = value; }
        }

        public float shadowVolumeIntensity
        {
            get { return m_ShadowVolumeIntensity; }
            set { m_ShadowVolumeIntensity = Mathf.Clamp01(value); }
        }

        public bool volumeIntensityEnabled
        {
            get { return m_LightVolumeEnabled; }
            set { m_LightVolumeEnabled = value; }
        }

        public float volumeIntensity
        {
            get { return m_LightVolumeIntensity; }
            set { m_LightVolumeIntensity = value; }
        }
    }
}
