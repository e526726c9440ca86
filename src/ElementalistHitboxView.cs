/*
 * Debug overlay that draws wireframes of hitboxes in red and hurtboxes in green, with sniper weak
 * points in yellow, over all other geometry. Toggle creates or destroys a single persistent host
 * object. Awake builds a line material, Update gathers what to draw, and OnRenderObject emits GL
 * lines through Box, Circle and Collider. Hitboxes are rescanned only every tenth of a second,
 * while hurtboxes are rebuilt each frame from every character body's model.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    // draws every hitbox (red) and hurtbox (green) in the world as a wireframe, so a hitbox can be compared with where you can actually be hit
    public class ElementalistHitboxView : MonoBehaviour
    {
        /// <summary>
        /// The single live overlay, null when it is off; Active reads it through Unity's bool
        /// conversion.
        /// </summary>
        static ElementalistHitboxView instance;

        public static bool Active => instance;

        /// <summary>
        /// Returns the new state: true after creating the overlay, false after destroying it.
        /// </summary>
        public static bool Toggle()
        {
            if (instance)
            {
                Destroy(instance.gameObject);
                instance = null;
                return false;
            }
            var host = new GameObject("ElementalistHitboxView");
            // Survives scene loads, so the overlay stays on across stages until it is toggled off.
            DontDestroyOnLoad(host);
            instance = host.AddComponent<ElementalistHitboxView>();
            return true;
        }

        static readonly Color hitColor = new Color(1f, 0.15f, 0.1f);
        static readonly Color hurtColor = new Color(0.2f, 1f, 0.3f);
        static readonly Color weakColor = new Color(1f, 0.9f, 0.1f);
        const float refreshSeconds = 0.1f;

        Material lineMaterial;
        HitBox[] hitBoxes = new HitBox[0];
        readonly List<HurtBox> hurtBoxes = new List<HurtBox>();
        float refreshTimer;

        void Awake()
        {
            Shader shader = null;
            // Shaders are tried in this order of preference, each checked against all loaded
            // shaders, and the first name found wins.
            foreach (string name in new[] { "Hidden/Internal-Colored", "Sprites/Default", "UI/Default" })
            {
                foreach (Shader candidate in Resources.FindObjectsOfTypeAll<Shader>())
                {
                    if (candidate && candidate.name == name)
                    {
                        shader = candidate;
                        break;
                    }
                }
                if (shader) break;
            }
            if (!shader)
            {
                // anything transparent will do: OnRenderObject is the only thing that draws
                Material probe = Canvas.GetDefaultCanvasMaterial();
                shader = probe ? probe.shader : null;
            }
            if (!shader)
            {
                Log.Error("Hitbox view: no line shader found, nothing will draw");
                return;
            }
            Log.Info("Hitbox view: drawing with the shader " + shader.name);
            // HideAndDontSave keeps this runtime material out of the hierarchy and out of saved
            // scenes; OnDestroy destroys it.
            lineMaterial = new Material(shader) { hideFlags = HideFlags.HideAndDontSave };
            lineMaterial.SetTexture("_MainTex", Texture2D.whiteTexture);
            lineMaterial.SetColor("_Color", Color.white);
            // the boxes sit exactly on the character's surface, where depth testing shaves edges into zigzag steps
            lineMaterial.SetInt("unity_GUIZTestMode", (int)UnityEngine.Rendering.CompareFunction.Always);
            // Alpha blending, no culling and no depth write or test, so lines show through
            // geometry and from either side.
            lineMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            lineMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            lineMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
            lineMaterial.SetInt("_ZWrite", 0);
            lineMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        }

        void OnDestroy()
        {
            if (lineMaterial) Destroy(lineMaterial);
        }

        void Update()
        {
            // Unscaled time keeps the rescans going while game time is paused or slowed.
            refreshTimer -= Time.unscaledDeltaTime;
            if (refreshTimer <= 0f)
            {
                refreshTimer = refreshSeconds;
                hitBoxes = FindObjectsOfType<HitBox>();
            }
            // Rebuilt each frame, so hurtboxes of bodies that spawn or vanish show up or drop out
            // at once.
            hurtBoxes.Clear();
            // every body's model carries its hurtbox group
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
                HurtBoxGroup group = model ? model.GetComponent<HurtBoxGroup>() : null;
                if (group && group.hurtBoxes != null) hurtBoxes.AddRange(group.hurtBoxes);
            }
        }

        void OnRenderObject()
        {
            // Nothing draws if Awake found no shader.
            if (!lineMaterial) return;
            lineMaterial.SetPass(0);
            GL.PushMatrix();
            GL.Begin(GL.LINES);

            foreach (HitBox box in hitBoxes)
            {
                // Destroyed or inactive boxes from the last scan are skipped. A hitbox is drawn as
                // a box the size of its transform's world scale.
                if (!box || !box.gameObject.activeInHierarchy) continue;
                Transform t = box.transform;
                Box(t.position, t.rotation, t.lossyScale, hitColor);
            }
            foreach (HurtBox box in hurtBoxes)
            {
                // Hurtboxes also need an enabled collider, because their wireframe is traced from
                // the collider's shape.
                if (!box || !box.gameObject.activeInHierarchy || !box.collider || !box.collider.enabled) continue;
                Collider(box.collider, box.isSniperTarget ? weakColor : hurtColor);
            }

            GL.End();
            GL.PopMatrix();
        }

        static void Line(Vector3 a, Vector3 b)
        {
            GL.Vertex(a);
            GL.Vertex(b);
        }

        /// <summary>
        /// Corner i takes +x, +y and +z from bits 1, 2 and 4 of i. Each corner is joined to every
        /// corner that adds one of its clear bits, so each of the 12 edges is drawn once: corner 0
        /// joins 1, 2 and 4, and corner 7 joins none.
        /// </summary>
        static void Box(Vector3 center, Quaternion rotation, Vector3 size, Color color)
        {
            GL.Color(color);
            Vector3 half = 0.5f * size;
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                var local = new Vector3(
                    (i & 1) != 0 ? half.x : -half.x,
                    (i & 2) != 0 ? half.y : -half.y,
                    (i & 4) != 0 ? half.z : -half.z);
                corners[i] = center + rotation * local;
            }
            for (int i = 0; i < 8; i++)
                for (int bit = 1; bit < 8; bit <<= 1)
                    if ((i & bit) == 0) Line(corners[i], corners[i | bit]);
        }

        /// <summary>
        /// Draws the arc from fromDeg to toDeg in the plane of axisA and axisB as 24 straight
        /// segments, so a half circle gets 7.5 degree steps and a full circle 15 degree steps.
        /// </summary>
        static void Circle(Vector3 center, Vector3 axisA, Vector3 axisB, float radius, float fromDeg = 0f, float toDeg = 360f)
        {
            const int segments = 24;
            Vector3 Point(float deg) {
                float rad = deg * Mathf.Deg2Rad;
                return center + radius * (Mathf.Cos(rad) * axisA + Mathf.Sin(rad) * axisB);
            }
            for (int i = 0; i < segments; i++)
                Line(Point(Mathf.Lerp(fromDeg, toDeg, i / (float)segments)),
                     Point(Mathf.Lerp(fromDeg, toDeg, (i + 1) / (float)segments)));
        }

        static void Collider(Collider collider, Color color)
        {
            GL.Color(color);
            Transform t = collider.transform;
            Vector3 scale = t.lossyScale;

            if (collider is BoxCollider box)
            {
                Box(t.TransformPoint(box.center), t.rotation, Vector3.Scale(box.size, scale), color);
            }
            else if (collider is SphereCollider sphere)
            {
                Vector3 center = t.TransformPoint(sphere.center);
                // The radius is scaled by the largest absolute axis scale. The sphere is shown as
                // three great circles, one in each local plane.
                float radius = sphere.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
                Circle(center, t.right, t.up, radius, 0f, 360f);
                Circle(center, t.up, t.forward, radius, 0f, 360f);
                Circle(center, t.forward, t.right, radius, 0f, 360f);
            }
            else if (collider is CapsuleCollider capsule)
            {
                // a ring at each end, four lines between them and half circles over the caps, direction being the long axis
                var axes = new[] { t.right, t.up, t.forward };
                var lengths = new[] { Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z) };
                // capsule.direction 0, 1 or 2 picks x, y or z as the long axis.
                int dir = capsule.direction;
                Vector3 axisD = axes[dir];
                Vector3 axisA = axes[(dir + 1) % 3];
                Vector3 axisB = axes[(dir + 2) % 3];
                float side = lengths[(dir + 1) % 3], other = lengths[(dir + 2) % 3];
                float radius = capsule.radius * Mathf.Max(side, other);
                // no straight run when the radius takes the whole ends off, as Unity's capsule does
                float run = Mathf.Max(0f, 0.5f * capsule.height * lengths[dir] - radius);

                Vector3 center = t.TransformPoint(capsule.center);
                Vector3 upper = center + axisD * run;
                Vector3 lower = center - axisD * run;
                Circle(upper, axisA, axisB, radius, 0f, 360f);
                Circle(lower, axisA, axisB, radius, 0f, 360f);
                Line(upper + axisA * radius, lower + axisA * radius);
                Line(upper - axisA * radius, lower - axisA * radius);
                Line(upper + axisB * radius, lower + axisB * radius);
                Line(upper - axisB * radius, lower - axisB * radius);
                // The cap half circles arc from axisA or axisB through the long axis: toward axisD
                // on the upper end and toward -axisD on the lower.
                Circle(upper, axisA, axisD, radius, 0f, 180f);
                Circle(upper, axisB, axisD, radius, 0f, 180f);
                Circle(lower, axisA, -axisD, radius, 0f, 180f);
                Circle(lower, axisB, -axisD, radius, 0f, 180f);
            }
            else
            {
                // Any other collider type falls back to its world-axis bounding box, so that
                // outline does not rotate with the collider.
                var bounds = collider.bounds;
                Box(bounds.center, Quaternion.identity, bounds.size, color);
            }
        }
    }
}
