/*
 * Builds a playable survivor from the game's HermitCrabBody prefab in a single pass of Awake and
 * registers it with SurvivorAPI. The cloned prefab gets a HermitComponent and a HuntressTracker,
 * which supplies HermitPrimary's target, along with camera, stat, skin and display changes. All of
 * its old skills are removed. Four new GenericSkill slots each get a one-variant SkillFamily that
 * is registered empty and filled at the end with SkillDefs for HermitPrimary, HermitSecondary,
 * HermitUtility and HermitSpecial. Skill icons are 16x16 textures painted from digit strings that
 * index a ten-colour palette.
 */
using BepInEx;
using UnityEngine;
using UnityEngine.Networking;
using System;
using RoR2;
using EntityStates;
using R2API;
using R2API.Utils;
using EntityStates.HermitCrab;
using RoR2.Projectile;
using RoR2.Skills;
using EntityStates.ImpMonster;
using R2API.Networking;
using R2API.Networking.Interfaces;

namespace HermitCrab
{
    /// <summary>
    /// The network attribute makes every player run this mod at the same mod version. The submodule
    /// attributes load the R2API parts called below.
    /// </summary>
    [R2APISubmoduleDependency(nameof(SurvivorAPI))]
    [R2APISubmoduleDependency(nameof(LoadoutAPI))]
    [R2APISubmoduleDependency(nameof(PrefabAPI))]
    [BepInDependency("com.bepis.r2api")]
    [BepInPlugin("com.Taldatia.HermitCrab", "Hermit Crab Survivor", "0.0.7")]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    public class HermitCrab : BaseUnityPlugin
    {
        /// <summary>
        /// The cloned body prefab that Awake configures and hands to the SurvivorDef.
        /// </summary>
        GameObject myCharacter;

        /// <summary>
        /// Runs once at plugin load. Later steps depend on earlier ones: skills are stripped before
        /// new slots are added, and families exist before their variants are filled.
        /// </summary>
        public void Awake()
        {
            // Cloned with network registration on, so every edit below applies to the new prefab
            // under its own name.
            myCharacter = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("Prefabs/CharacterBodies/HermitCrabBody"), "Prefabs/Custom/PlayerHermitCrabBody", true);
            myCharacter.AddComponent<HermitComponent>();
            // Targets within 15 degrees of the aim and 1000 units become the primary's target.
            // With no target, HermitPrimary exits without firing.
            HuntressTracker ht = myCharacter.AddComponent<HuntressTracker>();
            ht.maxTrackingAngle = 15f;
            ht.maxTrackingDistance = 1000;

            GameObject modelBase = myCharacter.GetComponent<ModelLocator>().modelBaseTransform.gameObject;
            modelBase.transform.localScale = Vector3.one;
            myCharacter.GetComponent<RoR2.CharacterBody>().aimOriginTransform.Translate(Vector3.zero);
            // This assignment replaces every flag the cloned body had, leaving ImmuneToExecutes
            // alone.
            myCharacter.GetComponent<CharacterBody>().bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes;
            // The camera position is borrowed from CrocoBody, and the pivot is then raised by 2.
            myCharacter.GetComponent<CameraTargetParams>().cameraParams.standardLocalCameraPos = Resources.Load<GameObject>("Prefabs/CharacterBodies/CrocoBody").GetComponent<CameraTargetParams>().cameraParams.standardLocalCameraPos;
            myCharacter.GetComponent<CameraTargetParams>().cameraParams.pivotVerticalOffset = 2f;
            // Hit stun is turned off for this body.
            myCharacter.GetComponent<SetStateOnHurt>().canBeHitStunned = false;
            // The character-select display is a clone of the model base at 0.8 scale with a
            // NetworkIdentity added.
            GameObject myDisplay = PrefabAPI.InstantiateClone(myCharacter.GetComponent<ModelLocator>().modelBaseTransform.gameObject, "Prefabs/Custom/PlayerHermitCrabDisplay", true);
            myDisplay.transform.localScale = Vector3.one * 0.8f;
            myDisplay.AddComponent<NetworkIdentity>();
            GameObject model = myCharacter.GetComponentInChildren<ModelLocator>().modelTransform.gameObject;
            CharacterModel cm = model.GetComponent<CharacterModel>();
            // Any existing skin controller is removed, so the one added next holds only the single
            // skin built here.
            if (model.GetComponent<ModelSkinController>())
                GameObject.Destroy(model.GetComponent<ModelSkinController>());
            ModelSkinController sk = model.AddComponent<ModelSkinController>();
            ChildLocator cl = model.GetComponent<ChildLocator>();
            SkinnedMeshRenderer smr = cm.GetFieldValue<SkinnedMeshRenderer>("mainSkinnedMeshRenderer");
            // The skin has no base skins and no mesh, ghost or minion replacements. It reuses the
            // model's current baseRendererInfos, and its icon is generated from magenta and green.
            SkinDef myskin = LoadoutAPI.CreateNewSkinDef(new LoadoutAPI.SkinDefInfo { BaseSkins = Array.Empty<SkinDef>(), GameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>(), Icon = LoadoutAPI.CreateSkinIcon(Color.magenta, Color.green, Color.magenta, Color.green), MeshReplacements = new SkinDef.MeshReplacement[0], ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[0], MinionSkinReplacements = new SkinDef.MinionSkinReplacement[0], Name = "skinHermitCrabDefault", NameToken = "skinHermitCrabDefault", RendererInfos = cm.baseRendererInfos, RootObject = model });
            sk.skins = new SkinDef[1] { myskin };
            // DestroyImmediate removes the old GenericSkill components at once, rather than at
            // frame end, so they are gone before new ones are added to the same object.
            foreach (GenericSkill gs in myCharacter.GetComponentsInChildren<GenericSkill>())
            {
                DestroyImmediate(gs);
            }
            SkillLocator skl = myCharacter.GetComponent<SkillLocator>();
            // The private allSkills array is emptied through reflection so the locator keeps no
            // references to the destroyed skills.
            skl.SetFieldValue<GenericSkill[]>("allSkills", new GenericSkill[0]);
            // Every slot is set up with the same steps: add a GenericSkill, create a SkillFamily
            // with one empty variant, register it, and write it into the private _skillFamily
            // field by reflection. The variant is filled only at the end of Awake, once the
            // SkillDefs exist.
            skl.primary = myCharacter.AddComponent<GenericSkill>();
            var newFamily = ScriptableObject.CreateInstance<SkillFamily>();
            newFamily.variants = new SkillFamily.Variant[1];
            LoadoutAPI.AddSkillFamily(newFamily);

            skl.primary.SetFieldValue<SkillFamily>("_skillFamily", newFamily);
            skl.secondary = myCharacter.AddComponent<GenericSkill>();
            var newFamily2 = ScriptableObject.CreateInstance<SkillFamily>();
            newFamily2.variants = new SkillFamily.Variant[1];
            LoadoutAPI.AddSkillFamily(newFamily2);

            skl.secondary.SetFieldValue<SkillFamily>("_skillFamily", newFamily2);
            skl.utility = myCharacter.AddComponent<GenericSkill>();
            var newFamily3 = ScriptableObject.CreateInstance<SkillFamily>();
            newFamily3.variants = new SkillFamily.Variant[1];
            LoadoutAPI.AddSkillFamily(newFamily3);

            skl.utility.SetFieldValue<SkillFamily>("_skillFamily", newFamily3);
            skl.special = myCharacter.AddComponent<GenericSkill>();
            var newFamily4 = ScriptableObject.CreateInstance<SkillFamily>();
            newFamily4.variants = new SkillFamily.Variant[1];
            LoadoutAPI.AddSkillFamily(newFamily4);

            skl.special.SetFieldValue<SkillFamily>("_skillFamily", newFamily4);
            CharacterBody cb = myCharacter.GetComponent<CharacterBody>();
            // Each per-level gain is a fraction of its base: damage 12 plus 2.4 per level, health
            // 120 plus 36, regen 1 plus 0.2. Crit, armor and move speed get no level gain.
            cb.baseDamage = 12;
            cb.levelDamage = cb.baseDamage * 0.2f;
            cb.baseCrit = 1f;
            cb.levelCrit = 0f;
            cb.baseMaxHealth = 120;
            cb.levelMaxHealth = cb.baseMaxHealth * 0.3f;
            cb.baseArmor = 16f;
            cb.levelArmor = 0f;
            cb.baseRegen = 1;
            cb.levelRegen = cb.baseRegen * 0.2f;
            cb.baseMoveSpeed = 7;
            cb.levelMoveSpeed = 0f;
            cb.baseAttackSpeed = 1;
            cb.baseJumpPower = 15;
            cb.name = "Hermit Crab Survivor";
            // The crosshair comes from HuntressBody and the drop pod from ToolbotBody.
            cb.crosshairPrefab = Resources.Load<GameObject>("Prefabs/CharacterBodies/HuntressBody").GetComponent<CharacterBody>().crosshairPrefab;
            cb.preferredPodPrefab = Resources.Load<GameObject>("Prefabs/CharacterBodies/ToolbotBody").GetComponent<CharacterBody>().preferredPodPrefab;

            // Pairs the cloned body with the display prefab. desiredSortPosition places it among
            // the survivors in the selection list.
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.bodyPrefab = myCharacter;
            survivorDef.descriptionToken = "Hermit Crab is... an actual crab!! <style=cSub>\r\n\r\n < ! > Tips go here." + Environment.NewLine;
            survivorDef.displayPrefab = myDisplay;
            survivorDef.primaryColor = new Color(0.5f, 0.5f, 0.5f);
            survivorDef.displayNameToken = "Hermit Crab";
            survivorDef.desiredSortPosition = 44.44f;

            SurvivorAPI.AddSurvivor(survivorDef);

            // Adds the "Weapon" machine that the primary and secondary SkillDefs name. Its main
            // state is Idle, so SetNextStateToMain in those attack states lands here.
            EntityStateMachine esm1 = myCharacter.AddComponent<EntityStateMachine>();
            esm1.customName = "Weapon";
            esm1.mainStateType = new SerializableEntityStateType(typeof(EntityStates.Idle));
            esm1.commonComponents = new EntityStateMachine.CommonComponentCache(this.gameObject);
            esm1.initialStateType = new SerializableEntityStateType(typeof(EntityStates.Idle));

            // Palette for the icon strings: each character is a digit 0-9 that picks one of these
            // ten colours.
            Color[] colours = new Color[10]
            { //0
                new Color(0.4f, 0.2f, 0f),

                //1
                new Color(0.55f, 0.4f, 0.3f),

                //2
                new Color(0.85f, 0.6f, 0.4f),

                //3
                new Color(0.3f, 0.05f, 0f),

                //4
                new Color(0.6f, 0.3f, 0.25f),

                //5
                new Color(0.7f, 0.4f, 0.35f),

                //6
                new Color(0f, 0.05f, 0.25f),

                //7
                new Color(0.25f, 0.35f, 0.55f),

                //8
                new Color(0.5f, 0.6f, 0.9f),

                //9
                new Color(0.8f, 0.85f, 1f),

            };

            // Pixel maps, one digit per pixel. Each must hold at least 256 characters, all digits.
            // A short string makes Substring throw ArgumentOutOfRangeException, and a non-digit
            // makes int.Parse throw FormatException.
            string pri = "0000000000000001000006666660001000006667876661100000677666676600000668666666786000068666666668661106766666666766001666666666667600067666666666860006866666666676066067666667676606861667887676600060116666666000000116611000100001116676100601001116666111000100";
            string sec = "1702463756471623275163047461273062756476402736127506472564017362736403726537014637610273627156746317532073461076237261057236475610374632743715634027346716037526347361035762012374657642301437260573264372105762437254376127364035035374632073652710374623570243";
            string uti = "0000676000000000000006600000068600000066000067690000000600006676660000060006676698660000006666607776600060666600666766000666600000666760066600000000066067600000000000606660700067660066760600000067860676606666000678668666776000666786976786666677899697987777";
            string spe = "6666666660006661666666602106601066666601006600666666600006600666066600210000106100060100002106101220006406106106112200446600006611122034460222110111223344221000601122112220000066022222211206666622221222112066602100111000020660100600100666660106666000006666";
            string sta = "1702463756471623275163047461273062756476402736127506472564017362736403726537014637610273627156746317532073461076237261057236475610374632743715634027346716037526347361035762012374657642301437260573264372105762437254376127364035035374632073652710374623570243";
            string brm = "6633300000033366633300044000333633000053350003363300005554000336330060555400033363000645440003336330064544000333633003444430003333000344443000003300033344400000300033444443000030003444444606030003444446466000003344334466345043344344346635443434444444463440";

            // All six textures are 16x16 with no mipmaps. Point filtering and clamping below keep
            // each painted pixel a hard square with no bleed at the edges.
            Texture2D texP = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            Texture2D texS = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            Texture2D texU = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            Texture2D texSp = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            Texture2D texSt = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            Texture2D texB = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            texP.filterMode = FilterMode.Point;
            texS.filterMode = FilterMode.Point;
            texU.filterMode = FilterMode.Point;
            texSp.filterMode = FilterMode.Point;
            texSt.filterMode = FilterMode.Point;
            texB.filterMode = FilterMode.Point;
            texP.wrapMode = TextureWrapMode.Clamp;
            texS.wrapMode = TextureWrapMode.Clamp;
            texU.wrapMode = TextureWrapMode.Clamp;
            texSp.wrapMode = TextureWrapMode.Clamp;
            texSt.wrapMode = TextureWrapMode.Clamp;
            texB.wrapMode = TextureWrapMode.Clamp;
            // string_it grows once per pixel and is never reset, so it equals y*16 + x. Character
            // 0 paints (0,0), character 17 paints (1,1) and character 255 paints (15,15), filling
            // rows from y = 0 upward. All six textures are painted in the same pass.
            int x = 0; int y = 0;
            int string_it = 0;

            while (y < 16)
            {
                x = 0;
                while (x < 16)
                {
                    texP.SetPixel(x, y, colours[int.Parse(pri.Substring(string_it, 1))]);
                    texS.SetPixel(x, y, colours[int.Parse(sec.Substring(string_it, 1))]);
                    texU.SetPixel(x, y, colours[int.Parse(uti.Substring(string_it, 1))]);
                    texSp.SetPixel(x, y, colours[int.Parse(spe.Substring(string_it, 1))]);
                    texSt.SetPixel(x, y, colours[int.Parse(sta.Substring(string_it, 1))]);
                    texB.SetPixel(x, y, colours[int.Parse(brm.Substring(string_it, 1))]);

                    x += 1;
                    string_it += 1;
                }
                y += 1;
            }

            // Apply uploads the SetPixel changes. Without it the sprites would show the textures'
            // initial contents.
            texP.Apply();
            texS.Apply();
            texU.Apply();
            texSp.Apply();
            texSt.Apply();
            texB.Apply();


            Sprite primary, secondary, utility, special, stance, bomb;
            // One sprite per texture at 16 pixels per unit.
            primary = Sprite.Create(texP, new Rect(0, 16, 16, -16), new Vector2(8, 8), 16f);
            secondary = Sprite.Create(texS, new Rect(0, 16, 16, -16), new Vector2(8, 8), 16f);
            utility = Sprite.Create(texU, new Rect(0, 16, 16, -16), new Vector2(8, 8), 16f);
            special = Sprite.Create(texSp, new Rect(0, 16, 16, -16), new Vector2(8, 8), 16f);
            stance = Sprite.Create(texSt, new Rect(0, 16, 16, -16), new Vector2(8, 8), 16f);
            bomb = Sprite.Create(texB, new Rect(0, 16, 16, -16), new Vector2(8, 8), 16f);

            // The state type is registered with LoadoutAPI before a SkillDef points at it. The
            // same pattern repeats for each skill.
            LoadoutAPI.AddSkill(typeof(HermitPrimary));
            // Runs on the Weapon machine. It needs one stock but consumes none, since
            // stockToConsume is 0, and its 1 s recharge starts only when the state ends.
            SkillDef hermitPrimary = ScriptableObject.CreateInstance<SkillDef>();
            hermitPrimary.activationState = new SerializableEntityStateType(typeof(HermitPrimary));
            hermitPrimary.activationStateMachineName = "Weapon";
            hermitPrimary.baseMaxStock = 1;
            hermitPrimary.baseRechargeInterval = 1;
            hermitPrimary.beginSkillCooldownOnSkillEnd = true;
            hermitPrimary.canceledFromSprinting = false;
            hermitPrimary.cancelSprintingOnActivation = false;
            hermitPrimary.fullRestockOnAssign = true;
            hermitPrimary.interruptPriority = InterruptPriority.Skill;
            hermitPrimary.isCombatSkill = true;
            hermitPrimary.mustKeyPress = false;
            hermitPrimary.rechargeStock = hermitPrimary.baseMaxStock;
            hermitPrimary.requiredStock = 1;
            hermitPrimary.stockToConsume = 0;
            hermitPrimary.skillDescriptionToken = "Fire a projectile at the target that deals <style=cIsDamage>350% damage</style> and causes <style=cIsDamage>splash damage</style>, <style=cIsUtility>slowing</style> targets that are caught in the splash.";
            hermitPrimary.skillName = "HERMIT_PRIMARY";
            hermitPrimary.skillNameToken = "Artillery";
            hermitPrimary.icon = primary;

            // Also on Weapon. It spends its single stock, and the 5 s recharge starts when the
            // state ends. Its icon is the sprite painted from uti.
            LoadoutAPI.AddSkill(typeof(HermitSecondary));
            SkillDef hermitSecondary = ScriptableObject.CreateInstance<SkillDef>();
            hermitSecondary.activationState = new SerializableEntityStateType(typeof(HermitSecondary));
            hermitSecondary.activationStateMachineName = "Weapon";
            hermitSecondary.baseMaxStock = 1;
            hermitSecondary.baseRechargeInterval = 5;
            hermitSecondary.beginSkillCooldownOnSkillEnd = true;
            hermitSecondary.canceledFromSprinting = false;
            hermitSecondary.cancelSprintingOnActivation = false;
            hermitSecondary.fullRestockOnAssign = true;
            hermitSecondary.interruptPriority = InterruptPriority.PrioritySkill;
            hermitSecondary.isCombatSkill = true;
            hermitSecondary.mustKeyPress = false;
            hermitSecondary.rechargeStock = 1;
            hermitSecondary.requiredStock = 1;
            hermitSecondary.stockToConsume = 1;
            hermitSecondary.skillDescriptionToken = "Expell a burst that <style=cIsUtility>roots</style> enemies on hit, and deals <style=cIsDamage>???% damage</style>.";
            hermitSecondary.skillName = "HERMIT_SECONDARY";
            hermitSecondary.skillNameToken = "Spout";
            hermitSecondary.icon = utility;

            // Runs on the Body machine instead of the Weapon machine used by both attacks. It has
            // a 6 s recharge and consumes no stock.
            LoadoutAPI.AddSkill(typeof(HermitUtility));
            SkillDef hermitUtility = ScriptableObject.CreateInstance<SkillDef>();
            hermitUtility.activationState = new SerializableEntityStateType(typeof(HermitUtility));
            hermitUtility.activationStateMachineName = "Body";
            hermitUtility.baseMaxStock = 1;
            hermitUtility.baseRechargeInterval = 6;
            hermitUtility.beginSkillCooldownOnSkillEnd = true;
            hermitUtility.cancelSprintingOnActivation = false;
            hermitUtility.canceledFromSprinting = false;
            hermitUtility.fullRestockOnAssign = true;
            hermitUtility.interruptPriority = InterruptPriority.PrioritySkill;
            hermitUtility.isCombatSkill = false;
            hermitUtility.mustKeyPress = false;
            hermitUtility.rechargeStock = 1;
            hermitUtility.requiredStock = 1;
            hermitUtility.stockToConsume = 0;
            hermitUtility.skillDescriptionToken = "Burrow into the ground and move to a nearby location. <style=cIsUtility>Breaks enemy line-of-sight</style>.";
            hermitUtility.skillName = "HERMIT_UTILITY";
            hermitUtility.skillNameToken = "Reposition";
            hermitUtility.icon = special;

            // Also on Body. With beginSkillCooldownOnSkillEnd false, the 0.5 s recharge starts on
            // activation rather than at the end of the state. Using it cancels sprinting.
            LoadoutAPI.AddSkill(typeof(HermitSpecial));
            SkillDef hermitSpecial = ScriptableObject.CreateInstance<SkillDef>();
            hermitSpecial.activationState = new SerializableEntityStateType(typeof(HermitSpecial));
            hermitSpecial.activationStateMachineName = "Body";
            hermitSpecial.baseMaxStock = 1;
            hermitSpecial.baseRechargeInterval = 0.5f;
            hermitSpecial.beginSkillCooldownOnSkillEnd = false;
            hermitSpecial.canceledFromSprinting = false;
            hermitSpecial.cancelSprintingOnActivation = true;
            hermitSpecial.fullRestockOnAssign = true;
            hermitSpecial.interruptPriority = InterruptPriority.PrioritySkill;
            hermitSpecial.isCombatSkill = false;
            hermitSpecial.mustKeyPress = false;
            hermitSpecial.rechargeStock = 1;
            hermitSpecial.requiredStock = 1;
            hermitSpecial.stockToConsume = 0;
            hermitSpecial.skillDescriptionToken = "Anchor yourself to the ground, <style=cIsUtility>increasing your defense</style> and <style=cIsUtility>doubling your attack speed</style>. <style=cIsHealth>(You can not move while anchored)</style>";
            hermitSpecial.skillName = "HERMIT_SPECIAL";
            hermitSpecial.skillNameToken = "Burrow";
            hermitSpecial.icon = bomb;

            // Each SkillDef is registered with LoadoutAPI before it is placed in a family.
            LoadoutAPI.AddSkillDef(hermitPrimary);
            LoadoutAPI.AddSkillDef(hermitSecondary);
            LoadoutAPI.AddSkillDef(hermitUtility);
            LoadoutAPI.AddSkillDef(hermitSpecial);

            // These are the same family objects assigned by reflection earlier, read back through
            // the skillFamily property.
            SkillFamily primFam = skl.primary.skillFamily;
            SkillFamily secoFam = skl.secondary.skillFamily;
            SkillFamily utilFam = skl.utility.skillFamily;
            SkillFamily specFam = skl.special.skillFamily;

            // Filling variant 0 of each one-slot family finishes the loadout. Each viewable node
            // is keyed by the skill's skillNameToken.
            primFam.variants[0] = new SkillFamily.Variant { skillDef = hermitPrimary, viewableNode = new ViewablesCatalog.Node(hermitPrimary.skillNameToken, false, null) };
            secoFam.variants[0] = new SkillFamily.Variant { skillDef = hermitSecondary, viewableNode = new ViewablesCatalog.Node(hermitSecondary.skillNameToken, false, null) };
            utilFam.variants[0] = new SkillFamily.Variant { skillDef = hermitUtility, viewableNode = new ViewablesCatalog.Node(hermitUtility.skillNameToken, false, null) };
            specFam.variants[0] = new SkillFamily.Variant { skillDef = hermitSpecial, viewableNode = new ViewablesCatalog.Node(hermitSpecial.skillNameToken, false, null) };

        }
    }
}
