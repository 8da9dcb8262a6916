// The plug-in's jobs, through its Awake as BepInEx calls it: once, as catalogs and hooks are static.
using System.Collections.Generic;
using MonoMod.RuntimeDetour;
using RoR2;
using ShungiteItem;
using UnityEngine;
using Xunit;

public class JobTests
{
    /// <summary>
    /// A static constructor runs before the first test uses the class, so every test sees the same
    /// single registration.
    /// </summary>
    static JobTests() => new ShungiteItem.ShungiteItem().Awake();

    /// <summary>
    /// Each survivor is a fresh body with 400 base health, so three quarters of it is 300.
    /// </summary>
    private static EquipmentSlot Survivor(EquipmentIndex equipment) =>
        new EquipmentSlot { characterBody = new CharacterBody { baseMaxHealth = 400f }, equipmentIndex = equipment };

    [Fact]
    public void RegistersEquipmentAndBuffWithThePrefabFromTheBundle()
    {
        EquipmentDef equipment = EquipmentCatalog.GetEquipmentDef(Assets.shungiteEquipmentIndex);
        Assert.Equal(("shungitepyramid", 45f), (equipment.name, equipment.cooldown));
        Assert.Equal("Shungite Shield", BuffCatalog.GetBuffDef(Assets.shungiteBuffIndex).name);
        // The "@Shungite" prefix and colon route the path to the mod's bundle, and the rest of the
        // path is the bundle key; the asset's name is that key's file name without its extension.
        GameObject pyramid = Resources.Load<GameObject>("@Shungite:Assets/Import/shungite/Pyramid.prefab");
        Assert.Equal("Pyramid", pyramid.name);
        // The bundle keeps one object per path, so every model's rule must hold that same
        // instance.
        Assert.All(CharacterModel.equipmentDisplayRules.Values, rules => Assert.Same(pyramid, rules[Assets.shungiteEquipmentIndex][0].followerPrefab));
        // A prefix with no provider falls through to the game's loader, which returns null.
        Assert.Null(Resources.Load<GameObject>("@Other:Assets/Import/shungite/Pyramid.prefab"));
    }

    [Fact]
    public void ShungiteBuffsOnceAndOtherEquipmentGoesToTheGame()
    {
        EquipmentSlot slot = Survivor(Assets.shungiteEquipmentIndex), other = Survivor(EquipmentIndex.Missile);
        Assert.True(slot.ExecuteIfReady() && slot.characterBody.HasBuff(Assets.shungiteBuffIndex));
        slot.FixedUpdate(15f);
        // After 15 s the 45 s cooldown still has 30 s left, so a second use fails; the buff has
        // already expired.
        Assert.False(slot.ExecuteIfReady() || slot.characterBody.HasBuff(Assets.shungiteBuffIndex));
        Assert.Equal(30f, slot.cooldownTimer);
        // The hook chain passes other equipment on to the game's own action, which succeeds for
        // Missile and takes its 60 s cooldown.
        Assert.True(other.ExecuteIfReady() && !other.characterBody.HasBuff(Assets.shungiteBuffIndex));
        Assert.Equal(60f, other.cooldownTimer);
    }

    [Fact]
    public void BuffGivesShieldOfThreeQuartersOfMaxHealthWhileItHolds()
    {
        EquipmentSlot slot = Survivor(Assets.shungiteEquipmentIndex);
        slot.characterBody.RecalculateStats();
        Assert.Equal(0f, slot.characterBody.maxShield);
        slot.ExecuteIfReady();
        slot.FixedUpdate(14f);
        // 0.75 × 400 = 300 while the buff lasts; after one more second, FixedUpdate removes it and
        // recalculates, so the buff lasts more than 14 s and at most 15 s.
        Assert.Equal(300f, slot.characterBody.maxShield);
        slot.FixedUpdate(1f);
        Assert.Equal(0f, slot.characterBody.maxShield);
    }

    [Fact]
    public void ShieldHookThrowsWhereThePatternIsMissing() =>
        Assert.Throws<KeyNotFoundException>(() => new ILHook(typeof(Hooks).GetMethod(nameof(Hooks.Hook)), Hooks.shungiteBuff));

    [Fact]
    public void TokensResolveToTheModsTexts()
    {
        Assert.Equal("Shungite", Language.GetString("SHUNGITE_NAME"));
        Assert.All(new[] { "SHUNGITE_PICKUP", "SHUNGITE_DESC" }, token => Assert.Contains("75% shield", Language.GetString(token)));
        Assert.StartsWith("Anyways", Language.GetString("SHUNGITE_LORE"));
    }

    [Theory]
    [InlineData("mdlHuntress", 0.2f, 0.19f)]
    [InlineData("mdlCommandoDualies", 0.174f, 0.275f)]
    public void ModelShowsItsOwnRuleOrTheDefault(string model, float y, float z)
    {
        CharacterModel characterModel = new CharacterModel { name = model };
        characterModel.SetEquipment(Assets.shungiteEquipmentIndex);
        // Assert.Single also requires exactly one rule for the model.
        Assert.Equal(new Vector3(0f, y, z), Assert.Single(characterModel.currentEquipmentDisplayRules).localPos);
    }
}
