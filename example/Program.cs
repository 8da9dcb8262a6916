// The host's part: loads the plug-in as BepInEx does, then plays the jobs on a survivor.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using RoR2;

// Picks the one type that derives from BaseUnityPlugin and carries BepInPlugin; Single throws if
// the assembly has none or more than one.
Type plugin = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "ShungiteItem.dll")).GetTypes()
    .Single(type => type.IsSubclassOf(typeof(BaseUnityPlugin)) && type.GetCustomAttribute<BepInPlugin>() != null);
// Awake fills the static catalogs, texts, display rules and hooks, so every lookup below depends
// on this call running first.
plugin.GetMethod("Awake").Invoke(Activator.CreateInstance(plugin), null);

// Looks the entries up by name; if one is missing, FindIndex gives -1 (None), and the catalog
// lookup then throws on list index -1.
EquipmentIndex shungite = (EquipmentIndex)EquipmentCatalog.equipmentDefs.FindIndex(def => def.name == "shungitepyramid");
EquipmentDef equipment = EquipmentCatalog.GetEquipmentDef(shungite);
BuffIndex buff = (BuffIndex)BuffCatalog.buffDefs.FindIndex(def => def.name == "Shungite Shield");
Console.WriteLine($"Equipment {equipment.name}: index {(int)shungite}, cooldown {equipment.cooldown}; buff {BuffCatalog.GetBuffDef(buff).name}: index {(int)buff}");
foreach (string token in new[] { equipment.nameToken, equipment.pickupToken, equipment.descriptionToken, equipment.loreToken })
{
    // Language.GetString returns the token itself when no text was added for it.
    Console.WriteLine($"{token}: {Language.GetString(token)}");
}
foreach (string model in new[] { "mdlHuntress", "mdlCroco", "mdlCommandoDualies" })
{
    CharacterModel characterModel = new() { name = model };
    characterModel.SetEquipment(shungite);
    // SetEquipment leaves the array null for a model that has no rules, so index 0 is only safe
    // for models that have them.
    ItemDisplayRule rule = characterModel.currentEquipmentDisplayRules[0];
    Console.WriteLine($"{model}: {rule.childName} at {rule.localPos}, scale {rule.localScale}, {rule.followerPrefab.name}");
}

EquipmentSlot slot = new() { characterBody = new CharacterBody { baseMaxHealth = 400f }, equipmentIndex = shungite };
CharacterBody body = slot.characterBody;
body.RecalculateStats();
Console.WriteLine($"Max health {body.maxHealth}, shield {body.maxShield}");
// A successful use sets cooldownTimer to the definition's cooldown.
Console.WriteLine($"Use: {slot.ExecuteIfReady()}, shield {body.maxShield}, cooldown {slot.cooldownTimer}");
// Fails because cooldownTimer is still above zero.
Console.WriteLine($"Use again: {slot.ExecuteIfReady()}");
// Runs down the cooldown and every timed buff by 15 s; a buff that reaches zero is removed and the
// stats are recalculated.
slot.FixedUpdate(15f);
Console.WriteLine($"After 15 s: buff {body.HasBuff(buff)}, shield {body.maxShield}, cooldown {slot.cooldownTimer}");
// Missile goes through the same hook chain; the game's own action succeeds only for Missile, and
// its cooldown of 60 comes from the catalog.
slot = new EquipmentSlot { characterBody = body, equipmentIndex = EquipmentIndex.Missile };
Console.WriteLine($"Use Missile: {slot.ExecuteIfReady()}, shield {body.maxShield}, cooldown {slot.cooldownTimer}");
