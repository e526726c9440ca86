using ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Components {
    /// <summary>
    /// The model that spins around the Blazing Bola: a ball and three weights, 120° apart, each on a cord.
    /// Inside the snare it's all drawn tighter and the ring on the ground starts closing.
    /// </summary>
    public class BlazingBolaGhost : MonoBehaviour {
        /// <summary>
        /// Cached property ID, so no string lookup each frame.
        /// </summary>
        private static readonly int emPower = Shader.PropertyToID("_EmPower");
        public Transform spin;
        /// <summary>Three of them, 120° apart.</summary>
        public Transform[] weights;
        /// <summary>One to each weight. Their start is moved to the ball every frame.</summary>
        public LineRenderer[] cords;
        public LineRenderer ring;
        public ParticleSystem ringFlames;
        /// <summary>One flame on each weight.</summary>
        public ParticleSystem[] weightFires;
        public Light knotLight;
        /// <summary>Where the plain bola's weights hang.</summary>
        public float cord = 0.45f;
        public static Material TetherMaterial;

        /// <summary>
        /// Negative means not snared. Update only advances it and draws the ring once Snare has set
        /// it to zero.
        /// </summary>
        private float snareAge = -1f;
        private float snareTime = 0.5f;
        private float snareRadius = 15f;
        /// <summary>
        /// 72 points put the ring's corners 5° apart.
        /// </summary>
        private const int ringPoints = 72;

        private MaterialPropertyBlock block;
        private Renderer[] weightRenderers;
        private Vector3[] ringPositions;
        private float ringY;
        private float flameDebt;
        private bool ringOnGround;

        /// <summary>
        /// Create assigns weights only after AddComponent, so OnEnable can run before they exist.
        /// This returns false until then, and the caches are built on the first call that finds
        /// them.
        /// </summary>
        private bool Ready() {
            if (weights == null) {
                return false;
            }
            if (weightRenderers == null) {
                block = new MaterialPropertyBlock();
                weightRenderers = new Renderer[weights.Length];
                for (int i = 0; i < weights.Length; i++) {
                    // weightRenderers lines up with weights by index. An entry is null when that
                    // weight has no renderer, and Place skips it.
                    weightRenderers[i] = weights[i].GetComponent<Renderer>();
                }
                ringPositions = new Vector3[ringPoints];
            }
            return true;
        }

        private void OnEnable() {
            if (!Ready()) {
                return;
            }
            snareAge = -1f;
            flameDebt = 0f;
            if (ring) {
                ring.enabled = false;
            }
            if (knotLight) {
                knotLight.intensity = FireCrossbowSkills.blazingBolaLight;
            }
            Place(0f);
        }

        /// <summary>Starts drawing in with the given snare radius and time.</summary>
        public void Snare(float radius, float time) {
            // Called only for its caches; the result is ignored. Update still won't draw the ring
            // until weights are set.
            Ready();
            snareAge = 0f;
            // The floor keeps snareAge / snareTime finite when time is zero or negative.
            snareTime = Mathf.Max(0.05f, time);
            snareRadius = radius;
            // how far is the ground under the ball, so the ring lands on it.
            // It raycasts straight down against the world only.
            ringOnGround = Physics.Raycast(transform.position + Vector3.up * 0.5f, Vector3.down, out var hit,
                0.5f + FireCrossbowSkills.blazingBolaRingMaxDrop, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            // The ray starts 0.5 m above the ball and reaches blazingBolaRingMaxDrop below it. On
            // a hit the ring sits 0.15 m above the surface. With no hit it takes the ball's
            // height, and Ring keeps following that height each frame.
            ringY = ringOnGround ? hit.point.y + 0.15f : transform.position.y;
            if (ring) {
                ring.enabled = true;
            }
        }

        private void Update() {
            if (!Ready()) {
                return;
            }
            float k = 0f;
            if (snareAge >= 0f) {
                snareAge += Time.deltaTime;
                // k runs from 0 to 1 over snareTime and then holds at 1. Before a snare it stays
                // 0, so everything below shows the plain bola.
                k = Mathf.Clamp01(snareAge / snareTime);
            }
            // Spin goes from blazingBolaSpin at k 0 to blazingBolaSpin × blazingBolaSnareSpin at k
            // 1. With a factor of 3, k 0.5 spins twice as fast.
            float spinRate = FireCrossbowSkills.blazingBolaSpin * (1f + (FireCrossbowSkills.blazingBolaSnareSpin - 1f) * k);
            if (spin) {
                spin.Rotate(0f, spinRate * Time.deltaTime, 0f, Space.Self);
            }
            Place(k);
            if (snareAge >= 0f) {
                Ring(k);
            }
        }

        /// <summary>The weights slide in and the light grows with how closed the snare is.</summary>
        private void Place(float k) {
            // k(2 − k) eases out: the weights draw in fast and then settle, and it is already 0.75
            // at k 0.5. With cord 0.45 and wrap 0.5 that gives 0.45 × (1 − 0.5 × 0.75) ≈ 0.28 m,
            // and 0.225 m once closed.
            float radius = cord * (1f - (1f - FireCrossbowSkills.blazingBolaSnareWrap) * k * (2f - k));
            for (int i = 0; i < weights.Length; i++) {
                float angle = Mathf.PI * 2f * i / weights.Length;
                // The vertical bob scales with k, so it is zero until snared and snareAge's −1 has
                // no effect.
                weights[i].localPosition = new Vector3(Mathf.Sin(angle), 0.15f * k * Mathf.Sin(angle * 2f + snareAge * 20f), Mathf.Cos(angle)) * radius;
                if (cords != null && i < cords.Length && cords[i]) {
                    // The cords are world-space lines, so both ends are set again every frame to
                    // follow the ball and weights as the model moves and spins.
                    cords[i].SetPosition(0, spin ? spin.position : transform.position);
                    cords[i].SetPosition(1, weights[i].position);
                }
                if (weightRenderers[i]) {
                    // Reading the block first keeps its other overrides. Only this renderer
                    // changes, not the shared material.
                    weightRenderers[i].GetPropertyBlock(block);
                    // Up to 3× the base glow once fully snared.
                    block.SetFloat(emPower, FireCrossbowSkills.blazingBolaGlow * (1f + 2f * k));
                    weightRenderers[i].SetPropertyBlock(block);
                }
            }
            if (knotLight) {
                // Intensity goes to 4× and range from 3 m to 9 m at k 1.
                knotLight.intensity = FireCrossbowSkills.blazingBolaLight * (1f + 3f * k);
                knotLight.range = 3f + 6f * k;
            }
        }

        /// <summary>Draws the circle on the ground, shrinking onto the target, with flames along it.</summary>
        private void Ring(float k) {
            if (!ring) {
                return;
            }
            // 1 − k² eases in. At k 0.5 three quarters of the radius is left, and it reaches zero
            // at k 1.
            float radius = snareRadius * (1f - k * k);
            Vector3 at = new Vector3(transform.position.x, ringOnGround ? ringY : transform.position.y, transform.position.z);
            for (int i = 0; i < ringPoints; i++) {
                float angle = Mathf.PI * 2f * i / ringPoints;
                ringPositions[i] = at + new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle)) * radius;
            }
            ring.SetPositions(ringPositions);
            // Width runs from half to 1.5× blazingBolaRingWidth.
            ring.widthMultiplier = FireCrossbowSkills.blazingBolaRingWidth * (0.5f + k);
            // gone once the snare has closed
            ring.enabled = k < 1f;
            if (ringFlames && k < 1f) {
                // Flames per second fall with the ring's remaining size, but never below a tenth
                // of the rate. The fraction carries across frames, so low rates still emit: 60 a
                // second at 60 frames a second gives one each frame.
                flameDebt += FireCrossbowSkills.blazingBolaRingFlames * Mathf.Max(0.1f, radius / snareRadius) * Time.deltaTime;
                int n = (int)flameDebt;
                flameDebt -= n;
                for (int i = 0; i < n; i++) {
                    float angle = Random.Range(0f, Mathf.PI * 2f);
                    // The spawn point works out to the ring at this angle. This vector points from
                    // there toward the centre, so flames move inward as they rise.
                    var inward = -new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
                    ringFlames.Emit(new ParticleSystem.EmitParams {
                        applyShapeToPosition = false,
                        position = at - inward * radius,
                        velocity = inward * Random.Range(1f, 3f) + Vector3.up * Random.Range(0.5f, 2f)
                    }, 1);
                }
            }
        }

        /// <summary>
        /// Builds the ghost prefab. If a material is missing it returns null and the projectile keeps the
        /// syringe model it already has, so the ability still works without its look.
        /// </summary>
        public static GameObject Create() {
            var fire = ElementalistModel.FireMaterial;
            var weight = ElementalistModel.PlainMaterial("matElementalistBolaWeight");
            var cordMat = ElementalistModel.PlainMaterial("matElementalistBolaCord");
            var ringMat = ElementalistModel.PlainMaterial("matElementalistBolaRing");
            var knot = ElementalistModel.PlainMaterial("matElementalistBolaKnot");
            // fire is left out of the check; without it only the ring flames are skipped.
            if (!weight || !cordMat || !ringMat || !knot) {
                Log.Error("Blazing Bola: no materials, so it keeps the syringe's look");
                return null;
            }
            var glow = FireCrossbowSkills.blazingBolaColor;
            weight.SetColor("_Color", glow);
            weight.SetColor("_EmColor", glow);
            weight.SetFloat("_EmPower", FireCrossbowSkills.blazingBolaGlow);
            cordMat.SetColor("_Color", new Color(0.45f, 0.2f, 0.06f));
            cordMat.SetColor("_EmColor", glow);
            cordMat.SetFloat("_EmPower", 1.5f);
            cordMat.SetFloat("_Cull", 0f);
            ringMat.SetColor("_Color", glow);
            ringMat.SetColor("_EmColor", glow);
            ringMat.SetFloat("_EmPower", 4f);
            ringMat.SetFloat("_Cull", 0f);
            // Set only when Create gets this far; an early return leaves it as it was.
            TetherMaterial = ringMat;
            knot.SetColor("_Color", new Color(0.12f, 0.07f, 0.04f));
            var root = new GameObject("ElementalistBlazingBolaGhost");
            // The clone becomes the prefab and is not registered with the network (false), so the
            // scene copy is no longer needed.
            var ghost = PrefabAPI.InstantiateClone(root, "ElementalistBlazingBolaGhost", false);
            Object.Destroy(root);
            // Lets RoR2 use this object as a projectile's ghost.
            ghost.AddComponent<ProjectileGhostController>();
            // The primitive is made only for its sphere mesh, which outlives the destroyed object.
            var primitive = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            var ball = primitive.GetComponent<MeshFilter>().sharedMesh;
            Object.Destroy(primitive);
            var spin = new GameObject("Spin");
            spin.transform.SetParent(ghost.transform, false);
            // the ball the weights are on cords to, made a bit smaller than one of the weights
            Ball(spin.transform, "Knot", ball, knot, FireCrossbowSkills.blazingBolaWeightSize * 0.6f);
            float weightSize = FireCrossbowSkills.blazingBolaWeightSize;
            var weights = new Transform[3];
            var cords = new LineRenderer[3];
            var fires = new ParticleSystem[3];
            for (int i = 0; i < 3; i++) {
                weights[i] = Ball(spin.transform, "Weight" + i, ball, weight, weightSize);
                // a wisp of flame on each weight is what the bola is ablaze with
                var weightFire = new GameObject("Fire");
                weightFire.transform.SetParent(weights[i], false);
                // Undoes the weight's scale, so the trail sizes below are in metres under
                // Hierarchy scaling.
                weightFire.transform.localScale = Vector3.one / weightSize;
                CrossbowShot.AddFireTrail(weightFire, weightSize * 0.5f, 0f);
                fires[i] = weightFire.GetComponent<ParticleSystem>();
                if (fires[i]) {
                    var emission = fires[i].emission;
                    // emitted both over time, for standing still, and over distance, for moving
                    emission.rateOverTime = 20f;
                    emission.rateOverDistance = 1.5f;
                    var main = fires[i].main;
                    main.startLifetime = new ParticleSystem.MinMaxCurve(0.08f, 0.15f);
                    main.startSize = new ParticleSystem.MinMaxCurve(weightSize * 0.8f, weightSize * 1.4f);
                    // scaled with the whole hierarchy
                    main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                }
                // and a cord up to the ball. They're parented to the root, not the spinning part, and drawn in world space.
                var cordObject = new GameObject("Cord" + i);
                // The parent only ties their lifetime to the ghost; Place sets their positions in
                // world space.
                cordObject.transform.SetParent(ghost.transform, false);
                var line = cordObject.AddComponent<LineRenderer>();
                line.useWorldSpace = true;
                line.positionCount = 2;
                line.widthMultiplier = 0.06f;
                line.sharedMaterial = cordMat;
                line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                cords[i] = line;
            }
            // the ring that shows once it's snared, at first on the ground and then drawing itself in
            var ringObject = new GameObject("SnareRing");
            ringObject.transform.SetParent(ghost.transform, false);
            var ringLine = ringObject.AddComponent<LineRenderer>();
            ringLine.useWorldSpace = true;
            ringLine.loop = true;
            ringLine.positionCount = ringPoints;
            ringLine.sharedMaterial = ringMat;
            ringLine.alignment = LineAlignment.View;
            ringLine.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // Off until Snare turns it on.
            ringLine.enabled = false;
            ParticleSystem ringFlames = null;
            if (fire) {
                var gradient = new Gradient();
                gradient.SetKeys(new[] {
                    new GradientColorKey(new Color(1f, 0.92f, 0.5f), 0f),
                    new GradientColorKey(new Color(1f, 0.5f, 0.1f), 0.4f),
                    new GradientColorKey(new Color(0.8f, 0.12f, 0.03f), 1f)
                }, new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.1f), new GradientAlphaKey(0.8f, 0.6f), new GradientAlphaKey(0f, 1f) });
                ringFlames = ThermalVentSphere.Particles(ringObject, "RingFlames", fire, 0.3f, 0.9f, gradient, 600, 0, 0f);
            }
            var lightObject = new GameObject("KnotLight");
            lightObject.transform.SetParent(spin.transform, false);
            var lightSource = lightObject.AddComponent<Light>();
            lightSource.type = LightType.Point;
            lightSource.color = new Color(1f, 0.55f, 0.18f);
            lightSource.shadows = LightShadows.None;
            lightSource.range = 3f;
            lightSource.intensity = FireCrossbowSkills.blazingBolaLight;
            var component = ghost.AddComponent<BlazingBolaGhost>();
            component.spin = spin.transform;
            component.weights = weights;
            component.cords = cords;
            component.ring = ringLine;
            component.ringFlames = ringFlames;
            component.weightFires = fires;
            component.knotLight = lightSource;
            // Replaces the field's default.
            component.cord = FireCrossbowSkills.blazingBolaCord;
            Log.Info($"Blazing Bola ghost: 3 weights {weightSize:0.##} m on {FireCrossbowSkills.blazingBolaCord:0.##} m cords, ring flames {(ringFlames ? "on" : "off")}");
            return ghost;
        }

        private static Transform Ball(Transform parent, string name, Mesh mesh, Material material, float size) {
            var ball = new GameObject(name);
            ball.transform.SetParent(parent, false);
            ball.transform.localScale = Vector3.one * size;
            ball.AddComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = ball.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            return ball.transform;
        }
    }
}
