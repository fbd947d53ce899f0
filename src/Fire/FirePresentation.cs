/*
 * Drives a fire's flame scale, light and flame colours from a FireController's heat. Awake records
 * the full-heat scale, the light intensity and each flame renderer's base colour. Refresh rescales
 * these whenever HeatChanged fires, and LateUpdate layers a noise-based flicker on top while the
 * fire burns.
 */
using UnityEngine;

namespace ElraNix.Fire
{
    [DisallowMultipleComponent]
    public sealed class FirePresentation : MonoBehaviour
    {
        private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
        [SerializeField] private FireController fire;
        [SerializeField] private Transform flameRoot;
        [SerializeField] private Light fireLight;
        private Vector3 fullScale;
        private float fullIntensity;
        private Material[] flameMaterials;
        private Color[] fullColors;
        private float flickerTime;

        public void Configure(FireController source, Transform flames, Light lightSource)
        { fire = source; flameRoot = flames; fireLight = lightSource; }

        private void Awake()
        {
            // flameRoot and fireLight must already be assigned when Awake runs, because their
            // full-heat values are read here.
            fullScale = flameRoot.localScale;
            fullIntensity = fireLight.intensity;
            Renderer[] renderers = flameRoot.GetComponentsInChildren<Renderer>();
            flameMaterials = new Material[renderers.Length];
            fullColors = new Color[renderers.Length];
            for (int i=0;i<renderers.Length;i++)
            {
                // Renderer.material gives each renderer its own material instance, which is why
                // OnDestroy destroys these.
                flameMaterials[i] = renderers[i].material;
                fullColors[i] = flameMaterials[i].GetColor(BaseColor);
            }
        }

        /// <summary>
        /// The immediate Refresh applies the current heat, which may have changed while this
        /// component was disabled.
        /// </summary>
        private void OnEnable() { fire.HeatChanged += Refresh; Refresh(fire.Heat); }
        private void OnDisable() { fire.HeatChanged -= Refresh; }

        private void LateUpdate()
        {
            if (fire.IsExtinguished) return;
            flickerTime += Time.deltaTime;
            // Perlin noise from 0 to 1 maps to a factor from 0.94 to 1.06, so the flames pulse by
            // about six percent.
            float flicker = Mathf.Lerp(0.94f, 1.06f, Mathf.PerlinNoise(flickerTime * 7f, 0.4f));
            // Heat 50 gives NormalizedHeat 0.5, a scale of 0.57 of full, and a light of 0.5^1.2,
            // about 0.44 of full intensity.
            flameRoot.localScale = fullScale * Mathf.Lerp(0.14f, 1f, fire.NormalizedHeat) * flicker;
            fireLight.intensity = fullIntensity * Mathf.Pow(fire.NormalizedHeat, 1.2f) * flicker;
        }

        private void Refresh(float heat)
        {
            float normalized = Mathf.Clamp01(heat / FireController.MaximumHeat);
            // At zero heat the flames are hidden and the light drops to zero. LateUpdate then
            // stops overwriting them, because the fire reports itself extinguished.
            flameRoot.gameObject.SetActive(heat > 0f);
            flameRoot.localScale = fullScale * Mathf.Lerp(0.14f, 1f, normalized);
            fireLight.intensity = heat > 0f ? fullIntensity * Mathf.Pow(normalized, 1.2f) : 0f;
            // The light shifts from a deep red at no heat toward a warmer orange at full heat, and
            // each material moves from a dark red back to its recorded colour.
            fireLight.color = Color.Lerp(new Color(1f, 0.22f, 0.06f), new Color(1f, 0.56f, 0.25f), normalized);
            for (int i=0;i<flameMaterials.Length;i++)
                flameMaterials[i].SetColor(BaseColor, Color.Lerp(new Color(0.8f,0.16f,0.04f), fullColors[i], normalized));
        }

        private void OnDestroy()
        {
            if (flameMaterials == null) return;
            foreach (Material material in flameMaterials) if (material) Destroy(material);
        }
    }
}
