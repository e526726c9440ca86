// Stand-in for the game's AI (RoR2.CharacterAI.BaseAI, AISkillDriver): each fixed step the AI takes the nearest
// visible enemy, picks the first skill driver whose conditions hold, and presses, aims and moves its master's
// body's inputs as the driver says; plainly, on a flat open world (every target in sight); not the game.
using System.Collections.Generic;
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
            ChaseMoveTarget,
            StrafeMovetarget,
            FleeMoveTarget
        }

        public enum AimType
        {
            None,
            AtMoveTarget,
            AtCurrentEnemy,
            AtCurrentLeader,
            MoveDirection
        }

        public enum ButtonPressType
        {
            Hold,
            Abstain,
            TapContinuous
        }

        public string customName;
        public SkillSlot skillSlot = SkillSlot.None;
        public bool requireSkillReady;
        public float minDistance;
        public float maxDistance = float.PositiveInfinity;
        public float minUserHealthFraction = float.NegativeInfinity;
        public float maxUserHealthFraction = float.PositiveInfinity;
        public float minTargetHealthFraction = float.NegativeInfinity;
        public float maxTargetHealthFraction = float.PositiveInfinity;
        public bool selectionRequiresTargetLoS;
        public bool selectionRequiresOnGround;
        public bool activationRequiresTargetLoS;
        public bool activationRequiresAimConfirmation;
        public TargetType moveTargetType;
        public MovementType movementType;
        public AimType aimType = AimType.AtMoveTarget;
        public ButtonPressType buttonPressType;
        public float moveInputScale = 1f;
        public bool shouldSprint;
        public bool ignoreNodeGraph;
        public bool noRepeat;
        public float driverUpdateTimerOverride = -1f;
        public int maxTimesSelected = -1;
        public bool resetCurrentEnemyOnNextDriverSelection;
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
        private AISkillDriver lastDriver;
        private bool tapDown;
        private Dictionary<AISkillDriver, int> timesSelected = new Dictionary<AISkillDriver, int>();

        private void Awake()
        {
            master = GetComponent<CharacterMaster>();
            currentEnemy = new Target();
            timesSelected = new Dictionary<AISkillDriver, int>();
        }

        private void FixedUpdate()
        {
            CharacterBody body = master ? master.GetBody() : null;
            InputBankTest bank = body ? body.inputBank : null;
            if (!bank)
            {
                return;
            }
            skillDrivers = GetComponents<AISkillDriver>();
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
                lastDriver = null;
                return;
            }
            if (driver != lastDriver)
            {
                timesSelected[driver] = timesSelected.TryGetValue(driver, out int times) ? times + 1 : 1;
            }
            lastDriver = driver;
            Vector3 toEnemy = enemy.corePosition - body.corePosition;
            Vector3 flat = new Vector3(toEnemy.x, 0f, toEnemy.z).normalized;
            switch (driver.movementType)
            {
                case AISkillDriver.MovementType.ChaseMoveTarget:
                    bank.moveVector = flat * driver.moveInputScale;
                    break;
                case AISkillDriver.MovementType.FleeMoveTarget:
                    bank.moveVector = -flat * driver.moveInputScale;
                    break;
                case AISkillDriver.MovementType.StrafeMovetarget:
                    bank.moveVector = Vector3.Cross(Vector3.up, flat) * driver.moveInputScale;
                    break;
            }
            if (driver.aimType == AISkillDriver.AimType.MoveDirection && bank.moveVector != Vector3.zero)
            {
                bank.aimPoint = bank.aimOrigin + bank.moveVector;
            }
            else if (driver.aimType != AISkillDriver.AimType.None)
            {
                bank.aimPoint = enemy.corePosition;
            }
            bank.held[(int)InputBankTest.Button.Sprint] = driver.shouldSprint;
            if (driver.skillSlot != SkillSlot.None)
            {
                bool press = driver.buttonPressType == AISkillDriver.ButtonPressType.Hold
                    || (driver.buttonPressType == AISkillDriver.ButtonPressType.TapContinuous && (tapDown = !tapDown));
                bank.held[(int)driver.skillSlot] = press;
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
                if (!InRange(HealthFraction(body), driver.minUserHealthFraction, driver.maxUserHealthFraction)
                    || !InRange(HealthFraction(enemy), driver.minTargetHealthFraction, driver.maxTargetHealthFraction))
                {
                    continue;
                }
                if (driver.selectionRequiresOnGround && (!body.characterMotor || !body.characterMotor.isGrounded))
                {
                    continue;
                }
                if (driver != lastDriver && driver.maxTimesSelected >= 0 && timesSelected.TryGetValue(driver, out int times) && times >= driver.maxTimesSelected)
                {
                    continue;
                }
                return driver;
            }
            return null;
        }

        private static bool InRange(float value, float min, float max)
        {
            return value >= min && value <= max;
        }

        private static float HealthFraction(CharacterBody body)
        {
            return body.healthComponent ? body.healthComponent.combinedHealthFraction : 1f;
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
