using System;
using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    /// <summary>
    /// Draws the inscription wheel of the effect. The wheel's mesh is built by BuildMesh and handed
    /// to the effect; this script edits a private copy of it. The wheel is drawn in over drawTime
    /// (a growing prefix of its quads), burns for burnTime and then fades over fadeTime.
    ///
    /// On a landing (the effect data's genericFloat above 0.5) there is no draw: the whole wheel
    /// shows at once with a flare that settles to the normal glow in 0.35 seconds.
    ///
    /// Before the first draw every vertex is projected onto the ground right below it.
    /// </summary>
    public class ElementalistInscription : MonoBehaviour
    {
        // Shader property block data.
        private static readonly int emPower = Shader.PropertyToID("_EmPower");
        // the material's emission colour
        private static readonly int emColor = Shader.PropertyToID("_EmColor");
        // the material's base colour
        private static readonly int baseColor = Shader.PropertyToID("_Color");

        /// <summary>
        /// Phase lengths in seconds. A normal cast shows the wheel for drawTime + burnTime +
        /// fadeTime, which is 2.8 with the defaults. A landing has no draw phase, so it hides after
        /// burnTime + fadeTime, which is 2.6.
        /// </summary>
        public float drawTime = 0.2f;
        public float burnTime = 2f;
        public float fadeTime = 0.6f;

        // _EmPower values: the steady glow and the landing flare
        public float glow = 3f;
        /// <summary>
        /// On a landing, _EmPower starts at flare and eases linearly to glow over 0.35 s. With the
        /// defaults, 9 at age 0 and 6 at age 0.175.
        /// </summary>
        public float flare = 9f;

        // the element's colour: used for the emission and as the base colour that burns to black
        public Color color = new Color(1f, 0.45f, 0.08f);

        // metres the lines stand off the floor along its normal (landingLift on a landing)
        public float lift = 0.04f;
        public float landingLift = 0.06f;

        // the keep-on-floor rays start this far above each vertex and reach as far below it
        public float reach = 6f;

        private MeshFilter filter;
        private MeshRenderer render;
        // this instance's own mesh, which the engine does not free with the object
        private Mesh copy;
        private int[] allTriangles;
        private int shownTriangles;
        private float age;
        private bool landing;
        private MaterialPropertyBlock block;
        private Vector3[] flatVertices;
        private bool ready;
        /// <summary>
        /// The full span including drawTime, even on a landing.
        /// </summary>
        public float Lifetime => drawTime + burnTime + fadeTime;

        private void Awake()
        {
            // the mesh is copied so that its triangles and vertices can be edited; the flat
            // vertices are kept for the ground projection
            filter = GetComponentInChildren<MeshFilter>();
            render = GetComponentInChildren<MeshRenderer>();
            if (filter && filter.sharedMesh)
            {
                // The copy is this instance's own. Editing the shared mesh would change every
                // wheel that uses it.
                filter.mesh = copy = UnityEngine.Object.Instantiate(filter.sharedMesh);
                allTriangles = filter.mesh.triangles;
                // Read from the shared mesh, not the copy, so the ground projection always starts
                // from the flat layout.
                flatVertices = filter.sharedMesh.vertices;
            }
            block = new MaterialPropertyBlock();
        }

        private void OnEnable()
        {
            age = 0;
            // Refresh never computes a count of -1, so its first call always sets the triangles.
            shownTriangles = -1;
            ready = false;
            if (render)
            {
                // Kept hidden until the first Refresh after setup, so the flat, unprojected wheel
                // is never drawn.
                render.enabled = false;
            }
        }

        private void OnDestroy()
        {
            Destroy(copy);
        }

        // nothing advances until LateUpdate has set the effect up
        private void Update()
        {
            // Update can run before the first LateUpdate. Skipping here keeps age at 0 until the
            // landing flag and ground snap are in place.
            if (!ready)
            {
                return;
            }
            age += Time.deltaTime;
            Refresh();
        }

        // LateUpdate runs after the effect was placed; the landing flag is read and the lines are
        // snapped onto the ground here, once, before the first draw
        private void LateUpdate()
        {
            if (ready)
            {
                return;
            }
            ready = true;
            var effect = GetComponent<EffectComponent>();
            // With no effect data the comparison is false, so the wheel is treated as a normal
            // cast.
            landing = effect && effect.effectData?.genericFloat > 0.5f;
            FollowGround();
            Refresh();
        }

        // Every vertex of the lines is projected straight down at its world position and placed
        // lift above whatever is under it, along that surface's normal; a vertex with nothing under
        // it is lifted along the effect's up instead.
        private void FollowGround()
        {
            if (flatVertices is null || !filter)
            {
                return;
            }
            var tr = filter.transform;
            var liftNow = landing ? landingLift : lift;
            var placed = new Vector3[flatVertices.Length];
            for (var i = 0; i < flatVertices.Length; i++)
            {
                var world = tr.TransformPoint(flatVertices[i]);
                // The ray starts reach above the vertex and runs 2 * reach, covering
                // -reach..+reach. With reach 6, a floor 5 m below is hit and one 7 m below is not.
                // Triggers are ignored.
                placed[i] = Physics.Raycast(world + Vector3.up * reach, Vector3.down, out var hit,
                        2 * reach, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                        ? tr.InverseTransformPoint(hit.point + hit.normal * liftNow)
                        : flatVertices[i] + tr.InverseTransformVector(transform.up * liftNow);
            }
            // Bounds are recalculated for the projected shape, so culling uses the lifted
            // vertices.
            filter.mesh.vertices = placed;
            filter.mesh.RecalculateBounds();
        }

        private void Refresh()
        {
            if (allTriangles is null || !render)
            {
                return;
            }
            // normal casts progress by age; a landing skips the draw and shows the whole wheel
            // right away
            var progress = landing ? 1f : Mathf.Clamp01(age / Mathf.Max(drawTime, 1e-4f));
            // only whole quads (six indices, two triangles) are shown
            var count = Mathf.Min(allTriangles.Length, Mathf.CeilToInt(progress * allTriangles.Length / 6f) * 6);

            // The index array is only rebuilt when the count changes, so there is no allocation
            // each frame once the wheel is drawn.
            if (count != shownTriangles)
            {
                shownTriangles = count;
                var shownIndices = new int[count];
                Array.Copy(allTriangles, shownIndices, count);
                filter.mesh.triangles = shownIndices;
            }

            // the steady glow (or the landing flare settling into it), then the burn out
            var drawn = landing ? 0f : drawTime;
            var glowNow = glow;
            if (landing)
            {
                glowNow = Mathf.Lerp(flare, glow, Mathf.Clamp01(age / 0.35f));
            }
            var end = drawn + burnTime;
            // The burn value is 0 until end, then rises to 1 over fadeTime. With the defaults on a
            // normal cast, end is 2.2, and at age 2.5 burn is 0.5 and the glow is 1.5.
            var burn = Mathf.Clamp01((age - end) / Mathf.Max(fadeTime, 1e-4f));
            glowNow *= 1 - burn;

            // The block is read first so values other than these three are kept.
            render.GetPropertyBlock(block);
            block.SetFloat(emPower, glowNow);
            block.SetColor(emColor, color);
            // the base colour burns to black while the glow dims
            block.SetColor(baseColor, Color.Lerp(color, Color.black, burn));
            render.SetPropertyBlock(block);

            // The renderer is only disabled here. The object stays alive.
            if (age > end + fadeTime)
            {
                render.enabled = false;
            }
            else if (!render.enabled)
            {
                render.enabled = true;
            }
        }

        /// <summary>
        /// Builds the flat wheel: two outer circles, sixteen runes between them, a triangle with
        /// spokes, a flame and an inner circle. Every line is cut into pieces of at most
        /// pieceLength, and each piece becomes a quad lineWidth wide in the mesh's xz plane.
        /// </summary>
        public static Mesh BuildMesh(float lineWidth, float pieceLength = 0.05f)
        {
            // (along, up) of the flame's outline at f in 0..1
            Vector2 Flame(float f)
            {
                // A closed outline: f 0 and f 1 both give (0, 0.24), the tip. At f 0.5 the outline
                // reaches (0, -0.36), the base. Width is zero at both points.
                var a = (float)(2 * Math.PI * f);
                var w = 0.17f * Mathf.Sin(a) * (1 - Mathf.Cos(a)) / 2;
                var h = 0.3f * Mathf.Cos(a) - 0.06f;
                return new Vector2(w * 1.6f, h);
            }

            // Segments are added in drawing order, because Refresh reveals them as a growing
            // prefix: outer circle, inner circle, runes, triangle, spokes, flame, inner circle.
            var segments = new List<(Vector2, Vector2)>();
            void Circle(float r, int steps)
            {
                for (var i = 0; i < steps; i++)
                {
                    // Angles run from the +y axis through (sin, cos). A Vector2 (x, y) later
                    // becomes the mesh point (x, 0, y).
                    var a0 = (float)(2 * Math.PI * i / steps);
                    var a1 = (float)(2 * Math.PI * (i + 1) / steps);
                    segments.Add((new Vector2(Mathf.Sin(a0), Mathf.Cos(a0)) * r, new Vector2(Mathf.Sin(a1), Mathf.Cos(a1)) * r));
                }
            }

            // the outer ring: an outside circle and an inside circle
            const float ringInnerRadius = 0.8f;
            Circle(1, 72);
            Circle(ringInnerRadius, 60);

            // the runes, 16 around the ring between its two circles, each upright across the strip
            const float runeRadius = 0.9f;
            const float halfHeight = 0.065f;
            const float halfWidth = 0.05f;
            for (var i = 0; i < 16; i++)
            {
                // The + 0.5 puts the runes half a step off the circles' start. The centre radius
                // 0.9 is midway between 1 and 0.8.
                var a = (float)(2 * Math.PI * (i + 0.5f) / 16);
                var outward = new Vector2(Mathf.Sin(a), Mathf.Cos(a));
                var along = new Vector2(outward.y, -outward.x);
                var centre = outward * runeRadius;
                // the rune's points, mapped onto the strip (halfWidth along the strip, halfHeight radial)
                Vector2 Place(Vector2 p) => centre + along * (p.x * halfWidth) + outward * (p.y * halfHeight);
                // With the eight runes, 5 is coprime to 8, so each rune is used exactly twice over
                // the sixteen slots. Slot 0 gets rune 3 and slot 1 gets rune 0.
                var rune = runes[(i * 5 + 3) % runes.Length];
                // Points are taken in pairs. An unpaired last point would be skipped.
                for (var j = 0; j + 1 < rune.Length; j += 2)
                {
                    segments.Add((Place(rune[j]), Place(rune[j + 1])));
                }
            }

            // the triangle inside the ring
            const float triangleRadius = 0.72f;
            var triangleCorners = new Vector2[3];
            for (var i = 0; i < 3; i++)
            {
                var a = (float)(2 * Math.PI * i / 3);
                triangleCorners[i] = new Vector2(Mathf.Sin(a), Mathf.Cos(a)) * triangleRadius;
            }

            // its sides and the spokes from its corners out to the ring
            for (var i = 0; i < 3; i++)
            {
                segments.Add((triangleCorners[i], triangleCorners[(i + 1) % 3]));
            }
            for (var i = 0; i < 3; i++)
            {
                // Spokes run from the corners at radius 0.72 to the ring's inside circle at 0.8.
                segments.Add((triangleCorners[i], triangleCorners[i].normalized * ringInnerRadius));
            }

            // the element's sigil: a flame at the wheel's centre
            for (var i = 0; i < 20; i++)
            {
                segments.Add((Flame((float)i / 20), Flame((float)(i + 1) / 20)));
            }

            // the inner circle around the flame
            Circle(0.36f, 36);

            // break every segment into pieces no longer than pieceLength
            var pieces = new List<(Vector2, Vector2)>();
            foreach (var (a, b) in segments)
            {
                // At least one piece per segment. A 0.3 line with pieceLength 0.05 gives 6 pieces.
                // A chord of the 72-step unit circle (about 0.087) gives 2.
                var cs = Mathf.Max(1, Mathf.CeilToInt((b - a).magnitude / pieceLength));
                for (var c = 0; c < cs; c++)
                {
                    pieces.Add((Vector2.Lerp(a, b, (float)c / cs),
                        Vector2.Lerp(a, b, (float)(c + 1) / cs)));
                }
            }

            // each piece as a rectangle of the line's width ...
            var vertices = new List<Vector3>();
            var tris = new List<int>();
            var half = 0.5f * lineWidth;
            foreach (var (a, b) in pieces)
            {
                var d = b - a;
                // Normalizing a zero vector would give no side direction, so such pieces are
                // skipped.
                if (d.sqrMagnitude < 1e-8f)
                {
                    continue; // zero-length pieces get no rectangle
                }
                var side = new Vector2(-d.y, d.x).normalized * half;
                // Each end is pushed out by half the width, so neighbouring pieces overlap and
                // joins show no gaps.
                var endExtension = d.normalized * half;
                var a0 = a - endExtension;
                var b0 = b + endExtension;
                var i = vertices.Count;
                vertices.Add(new Vector3(a0.x - side.x, 0, a0.y - side.y));
                vertices.Add(new Vector3(a0.x + side.x, 0, a0.y + side.y));
                vertices.Add(new Vector3(b0.x + side.x, 0, b0.y + side.y));
                vertices.Add(new Vector3(b0.x - side.x, 0, b0.y - side.y));
                // Two triangles and six indices per quad, with four vertices of its own. Refresh
                // relies on this when it counts in sixes.
                tris.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
            }
            // ... in drawing order, unscaled and flat
            var mesh = new Mesh { name = nameof(ElementalistInscription) };

            mesh.SetVertices(vertices);
            mesh.SetTriangles(tris, 0);
            var normals = new Vector3[vertices.Count];
            for (var i = 0; i < normals.Length; i++)
            {
                // All normals point up. FollowGround later moves vertices but leaves these normals
                // unchanged.
                normals[i] = Vector3.up;
            }
            mesh.normals = normals;
            mesh.RecalculateBounds();
            return mesh;
        }

        // Stylized runes for the ring's strip, each a series of line segments (pairs of points)
        // in the runes' own design frame, wide -0.5..0.5, tall -1..1.
        private static readonly Vector2[][] runes = new[]
        {
            new[]
            {
                new Vector2(-0.5f, -1), new Vector2(0, 1), new Vector2(0, 1), new Vector2(.5f, -1),
                new Vector2(-0.25f, 0), new Vector2(0.25f, 0),
            },

            new[]
            {
                new Vector2(-0.4f, -1), new Vector2(-0.4f, 1), new Vector2(-0.4f, 1), new Vector2(.4f, 0.6f),
                new Vector2(-0.4f, 0.1f), new Vector2(.3f, -0.2f),
            },
            new[]
            {
                new Vector2(0, -1), new Vector2(0, 1), new Vector2(-0.45f, 0.45f), new Vector2(0, 1), new Vector2(0, 1), new Vector2(0.45f, 0.45f),
            },
            new[]
            {
                new Vector2(-0.3f, -1), new Vector2(-0.3f, 1), new Vector2(-0.3f, 0.6f), new Vector2(.35f, 0f),
                new Vector2(0.35f, 0), new Vector2(-0.3f, -0.6f),
            },

            new[]
            {
                new Vector2(-.45f, 1), new Vector2(0.45f, -1), new Vector2(0.45f, 1), new Vector2(-0.45f, -1),
            },

            new[] { new Vector2(0, -1), new Vector2(0, 1), new Vector2(-.45f, -0.3f), new Vector2(.45f, .3f) },

            new[]
            {
                new Vector2(-.4f, 1), new Vector2(0.4f, 1), new Vector2(.4f, 1), new Vector2(-.4f, -1),
                new Vector2(-.4f, -1), new Vector2(.4f, -1),
            },

            new[]
            {
                new Vector2(-.35f, -1), new Vector2(-.35f, 1), new Vector2(.35f, -1), new Vector2(.35f, 1),
                new Vector2(-0.35f, 0.3f), new Vector2(.35f, -0.3f),
            },
        };
    }
}
