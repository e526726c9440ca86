using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Components {
    /// <summary>
    /// Flaring Bolt's orbs: flaming spheres wheeling around the shot. This is what spins them.
    /// </summary>
    public class BoltOrbs : MonoBehaviour {
        public Transform[] orbs;
        public float radius = 0.25f;
        public float period = 0.3f;
        public float centerZ;
        private float angle;

        private void Update() {
            if (orbs == null) {
                return;
            }
            // The floor keeps a zero period from dividing by zero. A period of 0.3 s is about 20.9
            // radians, or 3.3 turns, per second.
            angle += Mathf.PI * 2f * Time.deltaTime / Mathf.Max(0.02f, period);
            for (var i = 0; i < orbs.Length; i++) {
                if (!orbs[i]) {
                    continue;
                }
                // Evenly spaced: three orbs sit 120° apart.
                var a = angle + Mathf.PI * 2f * i / orbs.Length;
                // They circle in the local XY plane, around the Z axis at centerZ.
                orbs[i].localPosition = new Vector3(Mathf.Cos(a) * radius, Mathf.Sin(a) * radius, centerZ);
            }
        }

        /// <summary>
        /// Builds the orbs into a bolt's ghost, from the bolt's own length so they wheel by the rear of the shaft.
        /// </summary>
        public static void AddTo(GameObject ghost, int count, float orbSize, float orbitRadius, float period,
            float length, float ghostScale, Color color, float glow) {
            // One material, shared by all the orbs.
            var material = ElementalistModel.PlainMaterial("matElementalistBoltOrb");
            if (!ghost || !material) {
                Log.Error("Bolt orbs: no ghost or no material");
                return;
            }
            material.SetColor("_Color", color);
            material.SetColor("_EmColor", color);
            material.SetFloat("_EmPower", glow);
            // A sphere primitive is made only for its mesh and then destroyed.
            var primitive = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            var mesh = primitive.GetComponent<MeshFilter>().sharedMesh;
            Object.Destroy(primitive);
            // sizes are divided by the ghost's scale so they come out as given
            var divideOut = 1f / Mathf.Max(0.01f, ghostScale);
            var transforms = new Transform[count];
            for (var i = 0; i < count; i++) {
                var orb = new GameObject("Orb" + i);
                orb.transform.SetParent(ghost.transform, false);
                orb.transform.localScale = Vector3.one * orbSize * divideOut;
                orb.AddComponent<MeshFilter>().sharedMesh = mesh;
                var renderer = orb.AddComponent<MeshRenderer>();
                renderer.sharedMaterial = material;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                // a flame on each, the syringe's fire trail shrunk to them, same as Blazing Bola's weights
                var fire = new GameObject("Fire");
                fire.transform.SetParent(orb.transform, false);
                // Cancels the orb's own scale. With the ghost's scale already divided out, the
                // fire ends up at world scale 1, so the sizes below are in metres.
                fire.transform.localScale = Vector3.one / orbSize;
                CrossbowShot.AddFireTrail(fire, orbSize * 0.3f, 0f);
                var fireSystem = fire.GetComponent<ParticleSystem>();
                if (fireSystem) {
                    var main = fireSystem.main;
                    main.startSize = new ParticleSystem.MinMaxCurve(orbSize * 0.8f, orbSize * 1.3f);
                    main.startLifetime = new ParticleSystem.MinMaxCurve(0.1f, 0.2f);
                    // scaled with the whole hierarchy
                    main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                }
                transforms[i] = orb.transform;
            }
            var wheel = ghost.AddComponent<BoltOrbs>();
            wheel.orbs = transforms;
            // The orbit is local to the ghost, so it is divided out like the sizes; centerZ is
            // not.
            wheel.radius = orbitRadius * divideOut;
            wheel.period = period;
            wheel.centerZ = -length * 0.5f;
            Log.Info($"Bolt orbs on {ghost.name}: {count} orbs {orbSize} m, {orbitRadius} m out, round every {period} s");
        }
    }
}
