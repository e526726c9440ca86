// Stand-in for the game (RoR2.HurtBox, HurtBoxGroup, HitBox, HitBoxGroup): where a body can be hit and where an
// attack reaches, for the mod's calls; not the game. A hurtbox is the capsule (or sphere) of its collider; a hit
// box is its transform's oriented unit box. Every live hurtbox is listed, so attacks can search them.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class HurtBox : MonoBehaviour
    {
        internal static readonly List<HurtBox> instances = new List<HurtBox>();

        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isSniperTarget;

        public Collider collider => GetComponent<Collider>();

        internal TeamIndex teamIndex => healthComponent ? TeamComponent.GetObjectTeam(healthComponent.gameObject) : TeamIndex.None;

        // Whether any attack can hit it now: an enabled collider (or none) on a living body.
        internal bool hittable
        {
            get
            {
                Collider c = collider;
                return healthComponent && healthComponent.alive && (!c || c.enabled);
            }
        }

        // The hurtboxes an attack of this team can hit now: the hittable ones of its enemies, not the attacker's.
        internal static List<HurtBox> Targets(TeamIndex attackerTeam, GameObject attacker)
        {
            return instances.FindAll(box => box.hittable && box.teamIndex != attackerTeam && box.healthComponent.gameObject != attacker);
        }

        // The capsule's axis ends and radius in world space.
        internal void Capsule(out Vector3 a, out Vector3 b, out float r)
        {
            Transform t = transform;
            Vector3 scale = t.lossyScale;
            float size = Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
            Collider c = collider;
            Vector3 center = Vector3.zero;
            float half = 0f;
            r = 0.5f;
            Vector3 axis = Vector3.up;
            if (c is CapsuleCollider capsule)
            {
                center = capsule.center;
                r = capsule.radius;
                half = Mathf.Max(0f, capsule.height * 0.5f - capsule.radius);
                axis = capsule.direction == 0 ? Vector3.right : capsule.direction == 2 ? Vector3.forward : Vector3.up;
            }
            else if (c is SphereCollider sphere)
            {
                center = sphere.center;
                r = sphere.radius;
            }
            else if (c is BoxCollider box)
            {
                center = box.center;
                r = Mathf.Min(Mathf.Min(box.size.x, box.size.y), box.size.z) * 0.5f;
            }
            a = t.TransformPoint(center - axis * half);
            b = t.TransformPoint(center + axis * half);
            r *= size;
        }

        internal Vector3 ClosestAxisPoint(Vector3 point)
        {
            Capsule(out Vector3 a, out Vector3 b, out _);
            return ClosestOnSegment(a, b, point);
        }

        // How far the point is from the hurtbox's surface (0 inside).
        internal float DistanceTo(Vector3 point)
        {
            Capsule(out Vector3 a, out Vector3 b, out float r);
            return Mathf.Max(0f, Vector3.Distance(point, ClosestOnSegment(a, b, point)) - r);
        }

        private static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 point)
        {
            Vector3 ab = b - a;
            float f = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(point - a, ab) / ab.sqrMagnitude) : 0f;
            return a + ab * f;
        }

        // Whether the hurtbox reaches into the hit box's oriented unit box (tested along the capsule's axis).
        internal bool Overlaps(HitBox hitBox)
        {
            Transform box = hitBox.transform;
            Capsule(out Vector3 a, out Vector3 b, out float r);
            for (int i = 0; i <= 4; i++)
            {
                Vector3 p = Vector3.Lerp(a, b, i / 4f);
                Vector3 local = box.InverseTransformPoint(p);
                Vector3 inside = new Vector3(Mathf.Clamp(local.x, -0.5f, 0.5f), Mathf.Clamp(local.y, -0.5f, 0.5f), Mathf.Clamp(local.z, -0.5f, 0.5f));
                if (Vector3.Distance(box.TransformPoint(inside), p) <= r)
                {
                    return true;
                }
            }
            return false;
        }

        private void OnEnable()
        {
            instances.Add(this);
        }

        private void OnDisable()
        {
            instances.Remove(this);
        }
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        private int deactivators;

        // Above zero, the hurtboxes are switched off: the body can't be hit.
        public int hurtBoxesDeactivatorCounter
        {
            get => deactivators;
            set
            {
                deactivators = value;
                foreach (HurtBox box in hurtBoxes)
                {
                    if (box)
                    {
                        box.gameObject.SetActive(deactivators <= 0);
                    }
                }
            }
        }
    }

    public class HitBox : MonoBehaviour
    {
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }
}
