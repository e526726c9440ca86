// Stand-in for the game's AI (RoR2.CharacterAI.BaseAI, AISkillDriver): each fixed step the AI takes the nearest
// visible enemy, picks the first skill driver whose conditions hold, and presses, aims and moves its master's
// body's inputs as the driver says; plainly, on a flat open world (every target in sight); not the game.
using UnityEngine;

namespace RoR2.CharacterAI
{
    public class AISkillDriver : MonoBehaviour
    {
        public enum TargetType
        {
            CurrentEnemy,
            NearestFriendlyInSkillRange,
            CurrentLeader,
            Custom
        }

        public enum MovementType
        {
            Stop,
            ChaseMoveTarget
        }

        public enum AimType
        {
            None,
            AtMoveTarget,
            AtCurrentEnemy,
            AtCurrentLeader
        }

        public enum ButtonPressType
        {
            Hold,
            Abstain
        }

        public string customName;
        public SkillSlot skillSlot = SkillSlot.None;
        public bool requireSkillReady;
        public float minDistance;
        public float maxDistance = float.PositiveInfinity;
        /// <summary>
        /// Never read in this stub; in the game a driver with this set is passed over while its
        /// target is out of line of sight.
        /// </summary>
        public bool selectionRequiresTargetLoS;
        /// <summary>
        /// Never read in this stub; in the game the skill is pressed only once the aim is confirmed
        /// on the target.
        /// </summary>
        public bool activationRequiresAimConfirmation;
        /// <summary>
        /// Never read in this stub, which always moves and aims at the current enemy; the game
        /// picks the target this names, such as the leader or a friendly in skill range.
        /// </summary>
        public TargetType moveTargetType;
        public MovementType movementType;
        public AimType aimType = AimType.AtMoveTarget;
        public ButtonPressType buttonPressType;
    }

    [DefaultExecutionOrder(-200)]
    public class BaseAI : MonoBehaviour
    {
        public class Target
        {
            public GameObject gameObject;

            public CharacterBody characterBody => gameObject ? gameObject.GetComponent<CharacterBody>() : null;

            public void Reset()
            {
                gameObject = null;
            }
        }

        public Target currentEnemy = new Target();
        public AISkillDriver[] skillDrivers = new AISkillDriver[0];

        private CharacterMaster master;

        private void Awake()
        {
            master = GetComponent<CharacterMaster>();
            currentEnemy = new Target();
            skillDrivers = GetComponents<AISkillDriver>();
        }

        private void FixedUpdate()
        {
            CharacterBody body = master ? master.GetBody() : null;
            InputBankTest bank = body ? body.inputBank : null;
            if (!bank)
            {
                return;
            }
            if (!IsValidEnemy(body, currentEnemy.characterBody))
            {
                currentEnemy.gameObject = FindNearestEnemy(body);
            }
            CharacterBody enemy = currentEnemy.characterBody;
            AISkillDriver driver = enemy ? SelectDriver(body, enemy) : null;
            for (int i = 0; i < bank.held.Length; i++)
            {
                bank.held[i] = false;
            }
            bank.moveVector = Vector3.zero;
            if (!driver)
            {
                return;
            }
            if (driver.movementType == AISkillDriver.MovementType.ChaseMoveTarget)
            {
                Vector3 toEnemy = enemy.corePosition - body.corePosition;
                bank.moveVector = new Vector3(toEnemy.x, 0f, toEnemy.z).normalized;
            }
            if (driver.aimType != AISkillDriver.AimType.None)
            {
                // Every aim type but None aims at the enemy here, unlike the game, where
                // AtMoveTarget and AtCurrentLeader aim at those targets.
                bank.aimPoint = enemy.corePosition;
            }
            if (driver.skillSlot != SkillSlot.None)
            {
                bank.held[(int)driver.skillSlot] = driver.buttonPressType == AISkillDriver.ButtonPressType.Hold;
            }
        }

        // The first driver, in component order, whose conditions hold.
        private AISkillDriver SelectDriver(CharacterBody body, CharacterBody enemy)
        {
            SkillLocator locator = body.GetComponent<SkillLocator>();
            float distance = Vector3.Distance(body.corePosition, enemy.corePosition);
            foreach (AISkillDriver driver in skillDrivers)
            {
                if (!driver || !driver.enabled)
                {
                    continue;
                }
                GenericSkill skill = locator ? locator.GetSkill(driver.skillSlot) : null;
                if (driver.skillSlot != SkillSlot.None && (!skill || (driver.requireSkillReady && !skill.IsReady())))
                {
                    continue;
                }
                if (distance < driver.minDistance || distance > driver.maxDistance)
                {
                    continue;
                }
                return driver;
            }
            return null;
        }

        // A living body of another team that is not cloaked.
        private static bool IsValidEnemy(CharacterBody self, CharacterBody other)
        {
            if (!other || other == self || !other.healthComponent || !other.healthComponent.alive)
            {
                return false;
            }
            TeamComponent mine = self.teamComponent;
            TeamComponent theirs = other.teamComponent;
            if (!mine || !theirs || mine.teamIndex == theirs.teamIndex || theirs.teamIndex == TeamIndex.None)
            {
                return false;
            }
            return !RoR2Content.Buffs.Cloak || !other.HasBuff(RoR2Content.Buffs.Cloak);
        }

        private static GameObject FindNearestEnemy(CharacterBody self)
        {
            CharacterBody best = null;
            float bestDistance = float.PositiveInfinity;
            foreach (CharacterBody other in CharacterBody.readOnlyInstancesList)
            {
                float distance = (other.corePosition - self.corePosition).sqrMagnitude;
                if (distance < bestDistance && IsValidEnemy(self, other))
                {
                    best = other;
                    bestDistance = distance;
                }
            }
            return best ? best.gameObject : null;
        }
    }
}
