using System;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace CalreTix.Modules
{
    /// <summary>
    /// Builds the pieces Survivors puts together: the cloned body, the skill icons and the skill
    /// slots.
    /// </summary>
    internal static class Tools
    {
        internal static GameObject CreateBody(string name, string assetPath)
        {
            GameObject body = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>(assetPath).WaitForCompletion(), name, true);
            // The inherited skills are removed, so the slots hold only this survivor's skills. A
            // leftover GenericSkill would keep its old skill family.
            foreach (GenericSkill skill in body.GetComponentsInChildren<GenericSkill>())
            {
                UnityEngine.Object.DestroyImmediate(skill);
            }
            body.GetComponent<SkillLocator>().SetFieldValue<GenericSkill[]>("allSkills", new GenericSkill[0]);
            return body;
        }

        internal static Sprite SpriteFromString(string pixels, Color[] palette)
        {
            Texture2D texture = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            // One hex digit a pixel, indexing the palette, in rows of 16 from y = 0, which is the
            // bottom row of a texture.
            for (int i = 0; i < 256; i++)
            {
                texture.SetPixel(i % 16, i / 16, palette[Convert.ToInt32(pixels.Substring(i, 1), 16)]);
            }
            texture.Apply();
            // The rect starts at y = 16 with a height of -16, which flips the icon, so the first row
            // of the string appears at the top.
            return Sprite.Create(texture, new Rect(0, 16, 16, -16), new Vector2(8, 8), 16f);
        }

        internal static void AddSkill(GameObject body, SkillDef skillDef, string slot, int variant)
        {
            SkillLocator skillLocator = body.GetComponent<SkillLocator>();
            GenericSkill skill = skillLocator.GetFieldValue<GenericSkill>(slot);
            if (!skill)
            {
                skill = body.AddComponent<GenericSkill>();
                SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();
                newFamily.variants = new SkillFamily.Variant[0];
                ContentAddition.AddSkillFamily(newFamily);
                // The private skill family field is set through reflection, because the slot is
                // created at runtime rather than loaded from a prefab.
                skill.SetFieldValue<SkillFamily>("_skillFamily", newFamily);
                skillLocator.SetFieldValue<GenericSkill>(slot, skill);
            }
            SkillFamily family = skill.skillFamily;
            if (family.variants.Length <= variant)
            {
                Array.Resize(ref family.variants, variant + 1);
            }
            family.variants[variant] = new SkillFamily.Variant { skillDef = skillDef, viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null) };
            ContentAddition.AddSkillDef(skillDef);
        }
    }
}
