// Replacement for R2API: hands equipment, buffs, texts, display rules and bundle resources to the
// stand-in game. Only the members the plug-in calls.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace R2API
{
    public record CustomEquipment(EquipmentDef EquipmentDef, ItemDisplayRuleDict ItemDisplayRules);

    public record CustomBuff(BuffDef BuffDef);

    /// <summary>Rules by model name; a model without its own gets the default rules.</summary>
    public class ItemDisplayRuleDict
    {
        private readonly Dictionary<string, ItemDisplayRule[]> rules = new();
        private readonly ItemDisplayRule[] defaultRules;

        public ItemDisplayRuleDict(params ItemDisplayRule[] defaultRules) => this.defaultRules = defaultRules;

        public ItemDisplayRule[] this[string modelName] => rules.TryGetValue(modelName, out ItemDisplayRule[] found) ? found : defaultRules;

        public void Add(string bodyPrefabName, params ItemDisplayRule[] itemDisplayRules) => rules[bodyPrefabName] = itemDisplayRules;
    }

    public static class ItemAPI
    {
        /// <summary>Puts the equipment into the catalog and its rules on every model; returns its index.</summary>
        public static EquipmentIndex Add(CustomEquipment item)
        {
            EquipmentIndex index = (EquipmentIndex)EquipmentCatalog.equipmentDefs.Count;
            EquipmentCatalog.equipmentDefs.Add(item.EquipmentDef);
            foreach (KeyValuePair<string, Dictionary<EquipmentIndex, ItemDisplayRule[]>> model in CharacterModel.equipmentDisplayRules)
            {
                model.Value[index] = item.ItemDisplayRules[model.Key];
            }
            return index;
        }
    }

    public static class BuffAPI
    {
        public static BuffIndex Add(CustomBuff buff)
        {
            BuffCatalog.buffDefs.Add(buff.BuffDef);
            return (BuffIndex)(BuffCatalog.buffDefs.Count - 1);
        }
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.strings[key] = value;
    }

    public static class ItemDropAPI { }

    public record AssetBundleResourcesProvider(string ModPrefix, AssetBundle AssetBundle);

    public static class ResourcesAPI
    {
        /// <summary>A path of the provider's prefix and a colon loads from its bundle; others go on as before.</summary>
        public static void AddProvider(AssetBundleResourcesProvider provider)
        {
            Func<string, UnityEngine.Object> next = Resources.Loader;
            Resources.Loader = path => path.StartsWith(provider.ModPrefix + ":")
                ? provider.AssetBundle.LoadAsset<UnityEngine.Object>(path.Substring(provider.ModPrefix.Length + 1)) : next(path);
        }
    }
}

namespace R2API.Utils
{
    public class R2APISubmoduleDependency : Attribute
    {
        public R2APISubmoduleDependency(params string[] submodules) { }
    }
}
