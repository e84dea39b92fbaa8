/*
 * Turns the game's hermit crab enemy prefab, via Tools.CreateBody, into a player body and tunes
 * its stats, targeting, camera, hit-stun and a new "Weapon" state machine. It then builds a
 * SurvivorDef and four skills. Each skill registers an entity state type with ContentAddition and
 * pairs it with a SkillDef, whose activationStateMachineName picks the machine the state runs on,
 * before Tools.AddSkill attaches it to a named slot. All four icons are made by
 * Tools.SpriteFromString from a string and one shared sixteen-entry palette. The body is added to
 * content before the skills are built, and the SurvivorDef is added last.
 */
using EntityStates;
using EntityStates.BrotherMonster;
using HG.BlendableTypes;
using R2API;
using RoR2;
using RoR2.Skills;
using System;
using UnityEngine;
using UnityEngine.Networking;
using Skills = CalreTix.Modules.Skills;

namespace CalreTix.Modules
{
    internal class Survivors
    {
        internal static void Init()
        {
            GameObject characterPrefab = Tools.CreateBody("CalreTix/PlayerHermitCrab", "RoR2/Base/HermitCrab/HermitCrabBody.prefab");

            CharacterBody characterBody = characterPrefab.GetComponent<CharacterBody>();

            #region body
            // Plain assignment replaces every flag the source body had, leaving only
            // ImmuneToExecutes.
            characterBody.bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes;

            // Per-level gains are derived from the base values: 120 × 0.3 gives 36 extra max
            // health per level.
            characterBody.baseMaxHealth = 120; characterBody.levelMaxHealth = characterBody.baseMaxHealth * 0.3f;
            // 1 × 0.2 gives 0.2 extra regen per level.
            characterBody.baseRegen = 1; characterBody.levelRegen = characterBody.baseRegen * 0.2f;
            characterBody.baseMaxShield = 0; characterBody.levelMaxShield = 0;
            // Speed stays at 7 at every level because its level gain is zero.
            characterBody.baseMoveSpeed = 7; characterBody.levelMoveSpeed = 0;
            characterBody.baseAcceleration = 80;
            // 12 × 0.2 gives 2.4 extra base damage per level.
            characterBody.baseDamage = 12; characterBody.levelDamage = characterBody.baseDamage * 0.2f;
            characterBody.baseAttackSpeed = 1;
            characterBody.baseCrit = 1; characterBody.levelCrit = 0;
            characterBody.baseArmor = 0; characterBody.levelArmor = 0;
            characterBody.baseNameToken = "Hermit Crab Survivor";
            characterBody.baseJumpCount = 1;
            characterBody.baseJumpPower = 15;
            #endregion

            #region others
            characterPrefab.AddComponent<Skills.HermitComponent>();
            // The tracker picks targets within 15 degrees of the aim direction and up to 1000
            // units away.
            HuntressTracker huntressTrackerComponent = characterPrefab.AddComponent<HuntressTracker>();
            huntressTrackerComponent.maxTrackingAngle = 15f;
            huntressTrackerComponent.maxTrackingDistance = 1000;

            // The display is cloned before the model's scale is reset below. It keeps the source
            // model's scale until the SurvivorDef setup sets it to 0.3.
            GameObject display = PrefabAPI.InstantiateClone(characterPrefab.GetComponent<ModelLocator>().modelBaseTransform.gameObject, "CalreTix/PlayerHermitCrabDisplay");
            display.AddComponent<NetworkIdentity>();

            // This is the object the display was cloned from, so resetting its scale affects only
            // the in-game body.
            GameObject model = characterPrefab.GetComponent<ModelLocator>().modelBaseTransform.gameObject;
            model.transform.localScale = Vector3.one;

            characterPrefab.GetComponent<CharacterBody>().aimOriginTransform.Translate(Vector3.zero);
            characterPrefab.GetComponent<Interactor>().maxInteractionDistance = 5;

            // Primary and secondary name "Weapon" as their activation machine, so they run here
            // rather than on the "Body" machine used by utility and special. The machine starts in
            // Idle and falls back to Idle.
            EntityStateMachine entityStateMachine = characterPrefab.AddComponent<EntityStateMachine>();
            entityStateMachine.customName = "Weapon";
            entityStateMachine.mainStateType = new SerializableEntityStateType(typeof(Idle));
            entityStateMachine.commonComponents = new EntityStateMachine.CommonComponentCache(characterPrefab.gameObject);
            entityStateMachine.initialStateType = new SerializableEntityStateType(typeof(Idle));

            // The chained assignment puts one new CharacterCameraParams on CameraTargetParams and
            // keeps a reference to edit it. The camera sits 12 units behind and half a unit above
            // a pivot raised 2 units.
            CharacterCameraParams characterCamera = characterBody.GetComponent<CameraTargetParams>().cameraParams = new CharacterCameraParams();
            characterCamera.data.idealLocalCameraPos = new Vector3(0, 0.5f, -12f);
            characterCamera.data.pivotVerticalOffset = 2f;

            // Hits never push this body into hit-stun; the other SetStateOnHurt settings come from
            // the source prefab.
            characterPrefab.GetComponent<SetStateOnHurt>().canBeHitStunned = false;
            #endregion
            #region colors
            // Entries 10 to 14 are never assigned, so they hold the default Color, fully
            // transparent black, the same as entry 15.
            Color[] palette = new Color[16];
            palette[0] = new Color(0.4F, 0.2F, 0F); // darkest orange

            palette[1] = new Color(0.55F, 0.4F, 0.3F); // middle orange

            palette[2] = new Color(0.85F, 0.6F, 0.4F); // lightest orange

            palette[3] = new Color(0.3F, 0.05F, 0F); // darkest red

            palette[4] = new Color(0.6F, 0.3F, 0.25F); // middle red

            palette[5] = new Color(0.7F, 0.4F, 0.35F); // lightest red


            palette[6] = new Color(0F, 0.05F, 0.25F); // darkest blue

            palette[7] = new Color(0.25F, 0.35F, 0.55F); // middle blue

            palette[8] = new Color(0.5F, 0.6F, 0.9F); // lightest blue


            palette[9] = new Color(0.8f, 0.85f, 1f);

            palette[15] = new Color(0, 0, 0, 0); // missing
            #endregion

            // The body is added to content before the SurvivorDef that points at it is built.
            ContentAddition.AddBody(characterPrefab);

            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();

            survivorDef.bodyPrefab = characterPrefab;
            survivorDef.descriptionToken = "Hermit Crab is... an actual crab!! <style=cSub>\r\n\r\n < ! > Tips go here." + Environment.NewLine;
            survivorDef.displayPrefab = display;
            // displayPrefab is the same object as display, so this shrinks that clone to 0.3 of
            // unit scale.
            survivorDef.displayPrefab.transform.localScale = Vector3.one * 0.3f;
            survivorDef.primaryColor = new Color(0.9f, 0.8f, 0.2f);
            // The game orders survivors by this value in character selection.
            survivorDef.desiredSortPosition = 44.44f;
            survivorDef.displayNameToken = "Hermit Crab";

            #region skills
            #region primary
            // The out value from each AddEntityState call overwrites the previous one.
            bool buffered = false;
            // The state type is registered before the SkillDef refers to it through
            // SerializableEntityStateType.
            ContentAddition.AddEntityState<Skills.HermitPrimary>(out buffered);
            SkillDef skillDef1 = ScriptableObject.CreateInstance<SkillDef>();
            skillDef1.activationState = new SerializableEntityStateType(typeof(Skills.HermitPrimary));
            skillDef1.activationStateMachineName = "Weapon";
            skillDef1.baseMaxStock = 1;
            // Holds one charge, and the 1 second recharge starts only after the state ends,
            // because of beginSkillCooldownOnSkillEnd.
            skillDef1.baseRechargeInterval = 1f;
            skillDef1.beginSkillCooldownOnSkillEnd = true;
            skillDef1.canceledFromSprinting = false;
            skillDef1.cancelSprintingOnActivation = true;
            skillDef1.dontAllowPastMaxStocks = false;
            skillDef1.forceSprintDuringState = false;
            skillDef1.fullRestockOnAssign = true;
            skillDef1.interruptPriority = InterruptPriority.Skill;
            skillDef1.isCombatSkill = true;
            skillDef1.mustKeyPress = false;
            // Each recharge restores the full single stock.
            skillDef1.rechargeStock = skillDef1.baseMaxStock;
            skillDef1.requiredStock = 1;
            skillDef1.stockToConsume = 0;
            skillDef1.skillDescriptionToken = "Fire a projectile at the target that deals <style=cIsDamage>350% damage</style> and causes <style=cIsDamage>splash damage</style>, <style=cIsUtility>slowing</style> targets that are caught in the splash.";
            skillDef1.skillName = "HERMIT_PRIMARY";
            skillDef1.skillNameToken = "Artillery";
            skillDef1.icon = Tools.SpriteFromString("0000000000000001000006666660001000006667876661100000677666676600000668666666786000068666666668661106766666666766001666666666667600067666666666860006866666666676066067666667676606861667887676600060116666666000000116611000100001116676100601001116666111000100", palette);
            Tools.AddSkill(characterPrefab, skillDef1, "primary", 0);
            #endregion

            #region secondary
            // Same pattern as the primary: the state is registered first, then referenced by its
            // SkillDef.
            ContentAddition.AddEntityState<Skills.HermitSecondary>(out buffered);
            SkillDef skillDef2 = ScriptableObject.CreateInstance<SkillDef>();
            skillDef2.activationState = new SerializableEntityStateType(typeof(Skills.HermitSecondary));
            skillDef2.activationStateMachineName = "Weapon";
            skillDef2.baseMaxStock = 1;
            // The 5 second cooldown starts once the state ends.
            skillDef2.baseRechargeInterval = 5f;
            skillDef2.beginSkillCooldownOnSkillEnd = true;
            skillDef2.canceledFromSprinting = false;
            skillDef2.cancelSprintingOnActivation = false;
            skillDef2.dontAllowPastMaxStocks = false;
            // Sprinting is forced while the state runs, and it does not cancel sprint on
            // activation.
            skillDef2.forceSprintDuringState = true;
            skillDef2.fullRestockOnAssign = true;
            // PrioritySkill ranks above the Skill priority given to the primary.
            skillDef2.interruptPriority = InterruptPriority.PrioritySkill;
            skillDef2.isCombatSkill = true;
            skillDef2.mustKeyPress = false;
            skillDef2.rechargeStock = skillDef2.baseMaxStock;
            skillDef2.requiredStock = 1;
            // Unlike the primary, this skill takes its one stock on activation.
            skillDef2.stockToConsume = 1;
            skillDef2.skillDescriptionToken = "Expell a burst that <style=cIsUtility>roots</style> enemies on hit, and deals <style=cIsDamage>???% damage</style>.";
            skillDef2.skillName = "HERMIT_SECONDARY";
            skillDef2.skillNameToken = "Spout";
            skillDef2.icon = Tools.SpriteFromString("0000676000000000000006600000068600000066000067690000000600006676660000060006676698660000006666607776600060666600666766000666600000666760066600000000066067600000000000606660700067660066760600000067860676606666000678668666776000666786976786666677899697987777", palette);
            Tools.AddSkill(characterPrefab, skillDef2, "secondary", 0);
            #endregion

            #region utility
            ContentAddition.AddEntityState<Skills.HermitUtility>(out buffered);
            SkillDef skillDef3 = ScriptableObject.CreateInstance<SkillDef>();
            skillDef3.activationState = new SerializableEntityStateType(typeof(Skills.HermitUtility));
            // Running on "Body" keeps this state off the "Weapon" machine used by the primary and
            // secondary.
            skillDef3.activationStateMachineName = "Body";
            skillDef3.baseMaxStock = 1;
            // The 6 second cooldown starts after the state ends.
            skillDef3.baseRechargeInterval = 6f;
            skillDef3.beginSkillCooldownOnSkillEnd = true;
            skillDef3.canceledFromSprinting = false;
            skillDef3.cancelSprintingOnActivation = false;
            skillDef3.dontAllowPastMaxStocks = false;
            skillDef3.forceSprintDuringState = true;
            skillDef3.fullRestockOnAssign = true;
            skillDef3.interruptPriority = InterruptPriority.PrioritySkill;
            // Not a combat skill, so using it does not count as combat in the game's out-of-combat
            // timing.
            skillDef3.isCombatSkill = false;
            skillDef3.mustKeyPress = false;
            skillDef3.rechargeStock = skillDef3.baseMaxStock;
            skillDef3.requiredStock = 1;
            skillDef3.stockToConsume = 0;
            skillDef3.skillDescriptionToken = "Burrow into the ground and move to a nearby location. <style=cIsUtility>Breaks enemy line-of-sight</style>.";
            skillDef3.skillName = "HERMIT_UTILITY";
            skillDef3.skillNameToken = "Reposition";
            skillDef3.icon = Tools.SpriteFromString("6666666660006661666666602106601066666601006600666666600006600666066600210000106100060100002106101220006406106106112200446600006611122034460222110111223344221000601122112220000066022222211206666622221222112066602100111000020660100600100666660106666000006666", palette);
            Tools.AddSkill(characterPrefab, skillDef3, "utility", 0);
            #endregion

            #region special
            ContentAddition.AddEntityState<Skills.HermitSpecial>(out buffered);
            SkillDef skillDef4 = ScriptableObject.CreateInstance<SkillDef>();
            skillDef4.activationState = new SerializableEntityStateType(typeof(Skills.HermitSpecial));
            // Also runs on "Body", so it replaces any utility state there when the priorities
            // allow.
            skillDef4.activationStateMachineName = "Body";
            skillDef4.baseMaxStock = 1;
            // With beginSkillCooldownOnSkillEnd false, the 0.5 second recharge starts at
            // activation rather than when the state ends.
            skillDef4.baseRechargeInterval = 0.5f;
            skillDef4.beginSkillCooldownOnSkillEnd = false;
            skillDef4.canceledFromSprinting = false;
            skillDef4.cancelSprintingOnActivation = true;
            // Stock is capped at the single maximum, even by effects that would add charges beyond
            // it.
            skillDef4.dontAllowPastMaxStocks = true;
            skillDef4.forceSprintDuringState = false;
            skillDef4.fullRestockOnAssign = true;
            skillDef4.interruptPriority = InterruptPriority.PrioritySkill;
            skillDef4.isCombatSkill = false;
            skillDef4.mustKeyPress = false;
            skillDef4.rechargeStock = skillDef4.baseMaxStock;
            skillDef4.requiredStock = 1;
            skillDef4.stockToConsume = 0;
            skillDef4.skillDescriptionToken = "Anchor yourself to the ground, <style=cIsUtility>increasing your defense</style> and <style=cIsUtility>doubling your attack speed</style>. <style=cIsHealth>(You can not move while anchored)</style>";
            skillDef4.skillName = "HERMIT_SPECIAL";
            skillDef4.skillNameToken = "Burrow";
            skillDef4.icon = Tools.SpriteFromString("6633300000033366633300044000333633000053350003363300005554000336330060555400033363000645440003336330064544000333633003444430003333000344443000003300033344400000300033444443000030003444444606030003444446466000003344334466345043344344346635443434444444463440", palette);
            Tools.AddSkill(characterPrefab, skillDef4, "special", 0);
            #endregion
            #endregion

            // Added last, so the registered survivor points at a body with all four skill slots
            // already filled.
            ContentAddition.AddSurvivorDef(survivorDef);
        }
    }
}
