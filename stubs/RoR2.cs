// Stand-in for the game: catalogs, language, bodies, equipment slots, models and the generated
// On./IL. hook events it calls through. It holds no shield rule of its own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using UnityEngine;
using Body = RoR2.CharacterBody;
using Slot = RoR2.EquipmentSlot;

namespace RoR2
{
    public enum EquipmentIndex { None = -1, Missile }

    public enum BuffIndex { None = -1 }

    public enum EliteIndex { None = -1 }

    public static class ColorCatalog
    {
        public enum ColorIndex { None, Equipment }
    }

    public enum ItemDisplayRuleType { ParentedPrefab }

    public struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public string childName;
        public Vector3 localPos, localAngles, localScale;
    }

    public class EquipmentDef
    {
        public string name, pickupModelPath, pickupIconPath, nameToken, addressToken, pickupToken, descriptionToken, loreToken;
        public float cooldown;
        public ColorCatalog.ColorIndex colorIndex;
        public bool canDrop, enigmaCompatible, appearsInSinglePlayer, appearsInMultiPlayer;
    }

    public class BuffDef
    {
        public string name, iconPath;
        public bool canStack, isDebuff;
        public EliteIndex eliteIndex;
    }

    /// <summary>The game's own Missile first.</summary>
    public static class EquipmentCatalog
    {
        public static readonly List<EquipmentDef> equipmentDefs = new() { new EquipmentDef { name = "Missile", cooldown = 60f } };

        public static EquipmentDef GetEquipmentDef(EquipmentIndex index) => equipmentDefs[(int)index];
    }

    public static class BuffCatalog
    {
        public static readonly List<BuffDef> buffDefs = new();

        public static BuffDef GetBuffDef(BuffIndex index) => buffDefs[(int)index];
    }

    public static class Language
    {
        public static readonly Dictionary<string, string> strings = new();

        public static string GetString(string token) => strings.TryGetValue(token, out string text) ? text : token;
    }

    public class CharacterModel : MonoBehaviour
    {
        public static readonly Dictionary<string, Dictionary<EquipmentIndex, ItemDisplayRule[]>> equipmentDisplayRules =
            new[] { "mdlCommandoDualies", "mdlHuntress", "mdlToolbot", "mdlEngi", "mdlMage", "mdlMerc", "mdlTreebot", "mdlLoader", "mdlCroco" }
                .ToDictionary(model => model, model => new Dictionary<EquipmentIndex, ItemDisplayRule[]>());

        public ItemDisplayRule[] currentEquipmentDisplayRules;

        public void SetEquipment(EquipmentIndex index) => equipmentDisplayRules[name].TryGetValue(index, out currentEquipmentDisplayRules);
    }

    public class CharacterBody : MonoBehaviour
    {
        /// <summary>ComputeStats, or the copy an IL. hook rewrote.</summary>
        internal static Action<CharacterBody> recalculateStats = ComputeStats;
        private readonly Dictionary<BuffIndex, float> timedBuffs = new();
        public float baseMaxHealth;

        public float maxHealth { get; private set; }
        public float maxShield { get; private set; }

        public void AddTimedBuff(BuffIndex buffIndex, float duration) => timedBuffs[buffIndex] = duration;

        public bool HasBuff(BuffIndex buffIndex) => timedBuffs.ContainsKey(buffIndex);

        public void RecalculateStats() => recalculateStats(this);

        /// <summary>
        /// The game's RecalculateStats derives many stats from items and buffs; this stub only
        /// copies base health into max health and sets max shield to zero.
        /// </summary>
        internal static void ComputeStats(CharacterBody self)
        {
            float shield = 0f;
            self.maxHealth = self.baseMaxHealth;
            self.maxShield = shield;
        }

        public void FixedUpdate(float deltaTime)
        {
            foreach (BuffIndex buffIndex in timedBuffs.Keys.ToList())
            {
                if ((timedBuffs[buffIndex] -= deltaTime) <= 0f && timedBuffs.Remove(buffIndex))
                {
                    RecalculateStats();
                }
            }
        }
    }

    public class EquipmentSlot : MonoBehaviour
    {
        public CharacterBody characterBody;
        public EquipmentIndex equipmentIndex;
        public float cooldownTimer;

        public bool ExecuteIfReady()
        {
            if (cooldownTimer > 0f || !On.RoR2.EquipmentSlot.chain(this, equipmentIndex))
            {
                return false;
            }
            cooldownTimer = EquipmentCatalog.GetEquipmentDef(equipmentIndex).cooldown;
            return true;
        }

        /// <summary>The game's own action.</summary>
        internal bool PerformEquipmentAction(EquipmentIndex equipmentIndex) => equipmentIndex == EquipmentIndex.Missile;

        public void FixedUpdate(float deltaTime)
        {
            cooldownTimer = Math.Max(0f, cooldownTimer - deltaTime);
            characterBody.FixedUpdate(deltaTime);
        }
    }
}

namespace On.RoR2
{
    public static class EquipmentSlot
    {
        public delegate bool orig_PerformEquipmentAction(Slot self, global::RoR2.EquipmentIndex equipmentIndex);
        public delegate bool hook_PerformEquipmentAction(orig_PerformEquipmentAction orig, Slot self, global::RoR2.EquipmentIndex equipmentIndex);

        /// <summary>The last hook added runs first; the first one's orig is the game's own action.</summary>
        internal static orig_PerformEquipmentAction chain = (slot, index) => slot.PerformEquipmentAction(index);

        public static event hook_PerformEquipmentAction PerformEquipmentAction
        {
            add { orig_PerformEquipmentAction orig = chain; chain = (slot, index) => value(orig, slot, index); }
            // Removing a hook throws in this stub, unlike the generated On. events, which let a
            // hook be removed.
            remove => throw new NotSupportedException();
        }
    }
}

namespace IL.RoR2
{
    public static class CharacterBody
    {
        private static ILContext.Manipulator manipulators;

        public static event ILContext.Manipulator RecalculateStats
        {
            add { manipulators += value; Apply(); }
            remove { manipulators -= value; Apply(); }
        }

        /// <summary>
        /// Unlike the generated IL. events, which patch the method in place, this stub swaps the
        /// delegate that RecalculateStats calls, and ComputeStats itself keeps its original body.
        /// </summary>
        private static void Apply() => Body.recalculateStats = manipulators == null ? Body.ComputeStats
            : new ILHook(typeof(Body).GetMethod(nameof(Body.ComputeStats), BindingFlags.NonPublic | BindingFlags.Static), manipulators).Generate<Action<Body>>();
    }
}
