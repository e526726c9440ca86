using UnityEngine;

namespace ElementalistMod.Modules.Characters
{
    /// <summary>
    /// The body's identity and base stats. Level growth follows the game's survivors: +30% of
    /// the base health, +20% of the base regen and damage per level.
    /// </summary>
    public class BodyInfo
    {
        public string bodyName;
        public string bodyNameToken;
        public string subtitleNameToken;

        public Texture characterPortrait;
        public Color bodyColor = Color.white;
        public int sortPosition = 100;

        public GameObject crosshair;
        public GameObject podPrefab;

        public float maxHealth = 100f;
        public float healthRegen = 1f;
        public float armor;

        public float damage = 12f;
        public float crit = 1f;

        public float moveSpeed = 7f;
        public int jumpCount = 1;

        // Not set by the survivor; the usual values for a player body.
        public float attackSpeed = 1f;
        public float jumpPower = 15f;
        public float acceleration = 80f;
        public float sprintSpeedMultiplier = 1.45f;
    }
}
