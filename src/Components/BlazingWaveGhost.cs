using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Components {
    /// <summary>
    /// The Blazing Wave's flames, and the shape of its hit.
    ///
    /// The wave is an arc about 5 m wide and 100° around. Its shape is built from the same numbers as its hit boxes.
    ///
    /// The flames are plain particles rather than a mesh of fire.
    /// </summary>
    public class BlazingWaveGhost : MonoBehaviour {
        public ParticleSystem flames;
        public ParticleSystem embers;
        private float flameDebt;
        private float emberDebt;
        private Renderer[] renderers;
        private Light glowLight;

        public float width = 5f;
        public float height = 1.5f;
        public float arc = 100f;
        public float flameRate = 500f;  // particles a second
        public float emberRate = 60f;
        public float flameLife = 0.25f; // seconds a flame lives: rate x life keeps about that many alive at once

        /// <summary>
        /// The wave's mesh: a thin, curved sheet about 5 m wide and 100° around, standing up, and curved so
        /// that both ends point along its direction of travel.
        /// </summary>
        public static Mesh BuildMesh(float width, float arc, float thickness, float height, int stations = 40) {
            // Four corners per station, with one more station than gaps: 40 stations give 164
            // vertices.
            var vertices = new Vector3[(stations + 1) * 4];
            var uv = new Vector2[vertices.Length];
            var points = new Vector3[4];
            for (var i = 0; i <= stations; i++) {
                // across the arc, from one end to the other
                var across = 2f * i / stations - 1f;
                Section(across, width, arc, thickness, height, points);
                points.CopyTo(vertices, i * 4);
                for (var k = 0; k < 4; k++) {
                    // U runs along the arc. V steps by corner: 0, 0.25, 0.5, 0.75.
                    uv[i * 4 + k] = new Vector2((float)i / stations, k / 4f);
                }
            }
            // Four quads per gap, two triangles each: 40 stations give 960 indices.
            var triangles = new int[stations * 4 * 6];
            var n = 0;
            for (var i = 0; i < stations; i++) {
                for (var k = 0; k < 4; k++) {
                    // (k + 1) % 4 joins corner 3 back to corner 0, closing the tube. The ends need
                    // no caps because the taper shrinks each end section to a single point.
                    int a = i * 4 + k, b = i * 4 + (k + 1) % 4, c = a + 4, d = b + 4;
                    triangles[n++] = a;
                    triangles[n++] = c;
                    triangles[n++] = b;
                    triangles[n++] = b;
                    triangles[n++] = c;
                    triangles[n++] = d;
                }
            }
            var mesh = new Mesh { name = "ElementalistBlazingWave" };
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// The four corners of one station, measured from the middle of the wave: a thin upright section that
        /// tapers toward the ends of the arc (`pow(1 - across², 0.6)`), with its middle pushed a little forward.
        /// </summary>
        public static void Section(float across, float width, float arc, float thickness, float height, Vector3[] section) {
            var radians = arc * Mathf.Deg2Rad;
            // The radius of the circle whose chord over the arc equals width. Width 5 and 100°
            // give 2.5 / sin 50° ≈ 3.26 m.
            var radius = 0.5f * width / Mathf.Sin(radians * 0.5f);
            var angle = across * radians * 0.5f;
            // Max keeps Pow off negative bases when across strays past ±1 by rounding. Taper is 1
            // in the middle and 0 at the ends; across 0.5 gives 0.75^0.6 ≈ 0.84.
            var taper = Mathf.Pow(Mathf.Max(0f, 1f - across * across), 0.6f);
            // The circle is centred at z = −radius, so the arc's middle sits at the origin. With
            // the numbers above, the ends are about 1.17 m back.
            var onArc = new Vector3(radius * Mathf.Sin(angle), 0f, radius * (Mathf.Cos(angle) - 1f));
            // Points from the arc toward its centre, and the thickness grows that way.
            var inward = -new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
            var t = thickness * taper;
            var h = 0.5f * height * taper;
            // Corners 0 and 2 bound the thickness and 1 and 3 are the top and bottom, so each
            // section is a diamond.
            var middle = onArc + inward * (0.35f * t);
            section[0] = onArc;
            section[1] = middle + Vector3.up * h;
            section[2] = onArc + inward * t;
            section[3] = middle - Vector3.up * h;
        }

        /// <summary>
        /// The wave's hit boxes: one AABB per piece of the arc, covering the sections sampled along that piece.
        /// </summary>
        public static Bounds[] HitBoxes(float width, float arc, float thickness, float height, int pieces) {
            var boxes = new Bounds[pieces];
            var section = new Vector3[4];
            for (var p = 0; p < pieces; p++) {
                boxes[p] = new Bounds();
                // Nine samples per piece, both ends included, so neighbouring boxes share their
                // boundary section.
                for (var i = 0; i <= 8; i++) {
                    Section(-1f + 2f * (p + i / 8f) / pieces, width, arc, thickness, height, section);
                    for (var k = 0; k < 4; k++) {
                        // The first corner seeds the box. Encapsulating into the default Bounds
                        // would stretch every box to the origin.
                        if (i == 0 && k == 0) {
                            boxes[p] = new Bounds(section[0], Vector3.zero);
                        } else {
                            boxes[p].Encapsulate(section[k]);
                        }
                    }
                }
            }
            return boxes;
        }

        private void OnEnable() {
            flameDebt = emberDebt = 0f;
            if (flames) {
                // Already burning when it spawns, rather than growing in
                flames.Clear(true);
                flames.Play(true);
                // Fills the steady count at once: 500 a second living 0.25 s is about 125 flames.
                Emit(flames, flameRate * flameLife, false);
            }
            if (embers) {
                embers.Clear(true);
                embers.Play(true);
            }
        }

        private void Update() {
            if (renderers == null) {
                // Cached once, with inactive children included.
                renderers = GetComponentsInChildren<Renderer>(true);
                glowLight = GetComponentInChildren<Light>(true);
            }
            // Hidden while the hitbox view is on.
            bool show = !ElementalistHitboxView.Active;
            foreach (var r in renderers) {
                if (r) {
                    r.enabled = show;
                }
            }
            if (glowLight) {
                glowLight.enabled = show;
            }
            var dt = Time.deltaTime;
            // Fractions carry over: 500 a second at 60 frames a second emits 8 per frame and
            // carries a third.
            flameDebt += flameRate * dt;
            emberDebt += emberRate * dt;
            int count = (int)flameDebt;
            flameDebt -= count;
            Emit(flames, count, false);
            count = (int)emberDebt;
            emberDebt -= count;
            Emit(embers, count, true);
        }

        private void Emit(ParticleSystem system, float count, bool world) {
            if (!system) {
                return;
            }
            var radians = arc * Mathf.Deg2Rad;
            var radius = 0.5f * width / Mathf.Sin(radians * 0.5f);
            for (var i = 0; i < (int)count; i++) {
                // Along the arc, thinner toward the ends
                var across = Random.Range(-1f, 1f);
                var angle = across * radians * 0.5f;
                // A linear taper down to 0.4 at the ends, unlike Section's, which reaches zero.
                var taper = 1f - 0.6f * Mathf.Abs(across);
                var position = new Vector3(radius * Mathf.Sin(angle), Random.Range(-0.5f, 0.5f) * height * taper, radius * (Mathf.Cos(angle) - 1f));
                var emit = new ParticleSystem.EmitParams { applyShapeToPosition = false };
                if (world) {
                    // Placed in world space so they trail behind rather than riding along with the wave
                    emit.position = transform.TransformPoint(position);
                    emit.velocity = Vector3.up * Random.Range(1f, 2.5f) + Random.insideUnitSphere * 0.5f;
                } else {
                    emit.position = position;
                    // Blown back from the arc
                    var away = new Vector3(-Mathf.Sin(angle), 0f, -Mathf.Cos(angle));
                    emit.velocity = away * Random.Range(2f, 5f) + Vector3.up * Random.Range(0f, 1f);
                    // Between 0.6 and 1 of the system's maximum start size, halved again at the
                    // ends.
                    emit.startSize = system.main.startSize.constantMax * Random.Range(0.6f, 1f) * (0.5f + 0.5f * taper);
                }
                system.Emit(emit, 1);
            }
        }
    }
}
