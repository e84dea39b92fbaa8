/*
 * Checks what the CalreTix and HermitCrab plugins register when a Session loads them. Each must
 * register one survivor with four single-variant skills and 16 by 16 icons, shells with a larger
 * radius and no falloff, and a default skin, while the stock Hermit Crab body keeps its own two
 * skills. Tools.SpriteFromString is tested directly, and both plugins must draw identical icons.
 * The other tests read results through the static Host, which is why test parallelization is
 * turned off for the assembly.
 */
using System;
using System.IO;
using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LoadTests
{
    [Theory]
    [InlineData("CalreTix", "CalreTix/PlayerHermitCrab")]
    [InlineData("HermitCrab", "Hermit Crab Survivor")]
    public void Registers_the_survivor_with_four_one_variant_skills_and_leaves_the_stock_crab_its_own(string plugin, string bodyName)
    {
        new Session(plugin, TextWriter.Null);

        SurvivorDef survivor = Assert.Single(Host.Survivors);
        Assert.Equal("Hermit Crab", survivor.displayNameToken);
        Assert.Equal(bodyName, survivor.bodyPrefab.name);
        SkillLocator skillLocator = survivor.bodyPrefab.GetComponent<SkillLocator>();
        GenericSkill[] slots = { skillLocator.primary, skillLocator.secondary, skillLocator.utility, skillLocator.special };
        // Comparing the slot array with every GenericSkill on the prefab checks that there are
        // exactly four, in the component order primary, secondary, utility, special.
        Assert.Equal(slots, survivor.bodyPrefab.GetComponents<GenericSkill>());
        // Assert.Single inside the projection fails if any family has zero or several variants.
        Assert.Equal(new[] { "Artillery", "Spout", "Reposition", "Burrow" }, slots.Select(slot => Assert.Single(slot.skillFamily.variants).skillDef.skillNameToken));
        Assert.All(slots, slot => Assert.Contains(slot.skillDef, Host.SkillDefs));
        Assert.All(slots, slot => Assert.Contains(slot.skillFamily, Host.SkillFamilies));
        Assert.All(slots, slot => Assert.Equal((16, 16), (slot.skillDef.icon.texture.width, slot.skillDef.icon.texture.height)));

        GameObject stock = Resources.Load<GameObject>("Prefabs/CharacterBodies/HermitCrabBody");
        // The stock body must still hold only its mortar and burrow skills, so the plugin's skills
        // must not be added to it.
        Assert.Equal(new[] { "HermitCrabBodyFireMortar", "HermitCrabBodyBurrow" }, stock.GetComponents<GenericSkill>().Select(skill => skill.skillDef.skillNameToken));
    }

    [Fact]
    public void SpriteFromString_takes_one_hex_digit_a_pixel_in_rows_from_the_bottom_and_flips_the_rect()
    {
        Color[] palette = Enumerable.Range(0, 16).Select(i => new Color(i / 16f, 1f - i / 16f, 0.5f)).ToArray();
        // Digit i is (7i + i/16) mod 16, so i = 0 gives '0', i = 1 gives '7' and i = 16 gives '1'.
        string pixels = string.Concat(Enumerable.Range(0, 256).Select(i => "0123456789abcdef"[(i * 7 + i / 16) % 16]));

        Sprite sprite = CalreTix.Modules.Tools.SpriteFromString(pixels, palette);

        for (int i = 0; i < 256; i++)
        {
            // Pixel i sits at x = i mod 16 and y = i / 16, and GetPixel counts y from the bottom,
            // so the first 16 digits fill the bottom row and i = 17 lands at (1, 1).
            Assert.Equal(palette[Convert.ToInt32(pixels.Substring(i, 1), 16)], sprite.texture.GetPixel(i % 16, i / 16));
        }
        Assert.Equal((FilterMode.Point, TextureWrapMode.Clamp), (sprite.texture.filterMode, sprite.texture.wrapMode));
        // A rect starting at y 16 with height -16 flips the sprite vertically, and 16 pixels per
        // unit make the icon one unit wide.
        Assert.Equal((new Rect(0, 16, 16, -16), new Vector2(8, 8), 16f), (sprite.rect, sprite.pivot, sprite.pixelsPerUnit));
    }

    [Fact]
    public void Both_plugins_draw_the_same_icons_from_the_same_digit_strings()
    {
        Color[][] calreTix = Icons("CalreTix");
        Color[][] hermitCrab = Icons("HermitCrab");

        Assert.Equal(calreTix, hermitCrab);
        Assert.Equal(4, calreTix.Distinct().Count());
    }

    [Fact]
    public void CalreTix_registers_shells_at_two_and_three_times_the_stock_radius_without_falloff()
    {
        new Session("CalreTix", TextWriter.Null);

        ProjectileImpactExplosion stock = SkillTests.StockBomb();
        // The stock bomb must have a falloff, so None on the plugin shells is a real change rather
        // than inherited.
        Assert.NotEqual(BlastAttack.FalloffModel.None, stock.falloffModel);
        Assert.Equal(
            new[] { ("CalreTix/HermitPrimary", 2 * stock.blastRadius, BlastAttack.FalloffModel.None), ("CalreTix/HermitSecondary", 3 * stock.blastRadius, BlastAttack.FalloffModel.None) },
            Host.Projectiles.Select(shell => (shell.name, shell.GetComponent<ProjectileImpactExplosion>().blastRadius, shell.GetComponent<ProjectileImpactExplosion>().falloffModel)));
    }

    [Fact]
    public void HermitCrab_gives_the_model_its_default_skin_as_the_only_skin()
    {
        new Session("HermitCrab", TextWriter.Null);

        GameObject model = Host.Survivors[0].bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject;
        SkinDef skin = Assert.Single(model.GetComponent<ModelSkinController>().skins);
        Assert.Equal(("skinHermitCrabDefault", "skinHermitCrabDefault", model), (skin.name, skin.nameToken, skin.rootObject));
        Assert.Equal(model.GetComponent<CharacterModel>().baseRendererInfos, skin.rendererInfos);
    }

    /// <summary>
    /// Loads the plugin and returns each skill icon's 256 pixels in slot order, read bottom row
    /// first, the order SpriteFromString writes them.
    /// </summary>
    private static Color[][] Icons(string plugin)
    {
        new Session(plugin, TextWriter.Null);
        SkillLocator skillLocator = Host.Survivors[0].bodyPrefab.GetComponent<SkillLocator>();
        return new[] { skillLocator.primary, skillLocator.secondary, skillLocator.utility, skillLocator.special }
            .Select(slot => Enumerable.Range(0, 256).Select(i => slot.skillDef.icon.texture.GetPixel(i % 16, i / 16)).ToArray())
            .ToArray();
    }
}
