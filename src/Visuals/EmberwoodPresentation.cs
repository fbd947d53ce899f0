/*
 * Each frame, the emission of every emissive material slot on the ember renderers is scaled by the
 * fire's normalized heat. This is written through per-renderer property blocks, so the shared
 * materials keep their base color. The conveyor rollers are also spun in step with the conveyor's
 * speed unless the conveyor is suspended.
 */
using ElraNix.Fire;
using ElraNix.Fuel;
using UnityEngine;

namespace ElraNix.Visuals
{
    public sealed class EmberwoodPresentation : MonoBehaviour
    {
        public FireController fire;
        public FuelConveyor conveyor;
        public Renderer[] emberRenderers;
        public Transform[] rollers;

        private MaterialPropertyBlock block;
        /// <summary>
        /// Shared materials are cached once in Awake. Swapping materials on these renderers later
        /// is not picked up.
        /// </summary>
        private Material[][] materials;

        private void Awake()
        {
            block = new MaterialPropertyBlock();
            materials = new Material[emberRenderers.Length][];
            for (var index = 0; index < materials.Length; index++)
                materials[index] = emberRenderers[index].sharedMaterials;
        }

        private void LateUpdate()
        {
            var heat = fire.NormalizedHeat;
            for (var index = 0; index < emberRenderers.Length; index++)
            {
                for (var slot = 0; slot < materials[index].Length; slot++)
                {
                    var material = materials[index][slot];
                    // Slots with no material, or without the emission keyword, get no override.
                    if (!material || !material.IsKeywordEnabled("_EMISSION")) continue;
                    // Clearing the block leaves only the emission override on the slot.
                    block.Clear();
                    // The base emission comes from the shared material, so scaling never compounds
                    // across frames.
                    block.SetColor("_EmissionColor", material.GetColor("_EmissionColor") * heat);
                    emberRenderers[index].SetPropertyBlock(block, slot);
                }
            }
            // While the conveyor is suspended, the rollers stop but the emission still follows
            // heat.
            if (conveyor.Suspended) return;
            // Speed divided by 0.115 gives radians per second; Rad2Deg converts to degrees.
            // Example: speed 0.23 gives 2 rad/s, about 114.6 degrees/s.
            var degrees = conveyor.CurrentSpeed / 0.115f * Mathf.Rad2Deg * Time.deltaTime;
            foreach (var roller in rollers)
            {
                // The sign flips rollers whose local up points away from world forward, so every
                // roller turns the same way along the belt.
                var travelSign = Vector3.Dot(roller.TransformDirection(Vector3.up), Vector3.forward) >= 0f ? 1f : -1f;
                roller.Rotate(Vector3.up, degrees * travelSign, Space.Self);
            }
        }
    }
}
