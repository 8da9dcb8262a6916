/*
 * Loads an asset bundle embedded in the assembly, registers a pyramid equipment with display rules
 * per character model, registers a non-stacking buff and adds the text behind its tokens. Init
 * registers the resource provider first, because the prefab and icon paths only resolve through
 * it. The equipment and buff indexes stored here are read by Hooks, so Hooks.Init must run after
 * Init.
 */
using R2API;
using R2API.Utils;
using RoR2;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace ShungiteItem
{
    class Assets
    {
        /// <summary>
        /// Filled from ItemAPI.Add; Hooks compares each activated equipment index against it.
        /// </summary>
        internal static EquipmentIndex shungiteEquipmentIndex;
        /// <summary>
        /// Filled from BuffAPI.Add; Hooks grants this buff on activation and tests for it during
        /// stat recalculation.
        /// </summary>
        internal static BuffIndex shungiteBuffIndex;
        /// <summary>
        /// Built in ShungiteAsEquipment and handed to ItemAPI together with the equipment def.
        /// </summary>
        internal static ItemDisplayRuleDict DisplayRules;
        private const string ModPrefix = "@Shungite:";
        private const string PrefabPath = "@Shungite:Assets/Import/shungite/Pyramid.prefab";
        private const string IconPath = "@Shungite:Assets/Import/shungite_icon/shungiteLogo.png";
        internal static void Init()
        {
            // nameof yields the resource name "ShungiteItem.shungite", so the bundle has to be
            // embedded under that exact name.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"{nameof(ShungiteItem)}.shungite"))
            {
                AssetBundle assetBundle = AssetBundle.LoadFromStream(stream);
                AssetBundleResourcesProvider provider = new AssetBundleResourcesProvider(ModPrefix.TrimEnd(':'), assetBundle);
                // Must happen before the three calls below, because Resources.Load and the def
                // paths find the prefab and icon only through this provider.
                ResourcesAPI.AddProvider(provider);
            }
            ShungiteAsEquipment();
            ShungiteBuff();
            AddLanguageTokens();
        }
        private static void ShungiteAsEquipment()
        {
            // Loaded once and shared as the follower prefab of every display rule below.
            GameObject shungitePrefab = Resources.Load<GameObject>(PrefabPath); 
            // The tokens here are the keys filled in AddLanguageTokens; the flags let it drop and
            // appear in single-player runs but not in multiplayer ones.
            EquipmentDef shungiteEquipDef = new EquipmentDef
            {
                name = "shungitepyramid",
                cooldown = 45f,
                pickupModelPath = PrefabPath, 
                pickupIconPath = IconPath, 
                nameToken = "SHUNGITE_NAME", 
                addressToken = "SHUNGITE_ADDRESS", 
                pickupToken = "SHUNGITE_PICKUP", 
                descriptionToken = "SHUNGITE_DESC", 
                loreToken = "SHUNGITE_LORE", 
                colorIndex = ColorCatalog.ColorIndex.Equipment, 
                canDrop = true, 
                enigmaCompatible = true, 
                appearsInSinglePlayer = true, 
                appearsInMultiPlayer = false
            };

            // The rule passed to the constructor is the fallback for any model without its own
            // entry; each position, angle and scale is local to the named child transform.
            DisplayRules = new ItemDisplayRuleDict(
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = shungitePrefab,
                    childName = "Chest",
                    localPos = new Vector3(0f, 0.174f, 0.275f),
                    localAngles = new Vector3(91f, 0f, 0f),
                    localScale = new Vector3(0.1f, 0.1f, 0.1f),
                }
                );
            // Each Add overrides the fallback for one character model, keyed by model name.
            DisplayRules.Add("mdlHuntress",
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = shungitePrefab,
                    childName = "Chest",
                    localPos = new Vector3(0f, 0.20f, 0.19f),
                    localAngles = new Vector3(50f, 0f, 1f), 
                    localScale = new Vector3(0.1f, 0.1f, 0.1f),
                });
            // Mounted on the head with scale 0.9, nine times the fallback's 0.1.
            DisplayRules.Add("mdlToolbot",
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = shungitePrefab,
                    childName = "Head",
                    localPos = new Vector3(-0.9f, 3.7f, -0.7f),
                    localAngles = new Vector3(-34f,0f,0f),
                    localScale = new Vector3(0.9f,0.9f,0.9f),
                });
            DisplayRules.Add("mdlEngi",
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = shungitePrefab,
                    childName = "Chest",
                    localPos = new Vector3(0f, 0.18f, -0.38f),
                    localAngles = new Vector3(-90f, 0f, 0f),
                    localScale = new Vector3(0.2f,0.2f,0.2f),
                });
            DisplayRules.Add("mdlMage",
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = shungitePrefab,
                    childName = "Chest",
                    localPos = new Vector3(0.12f, 0.39f, -0.17f),
                    localAngles = new Vector3(9f, 0f, 0f),
                    localScale = new Vector3(0.2f, 0.2f, 0.2f),
                });
            DisplayRules.Add("mdlMerc",
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = shungitePrefab,
                    childName = "Chest",
                    localPos = new Vector3(0f, 0.21f, -0.34f),
                    localAngles = new Vector3(-76f, 0f, 0f),
                    localScale = new Vector3(0.14f, 0.14f, 0.14f),
                });
            DisplayRules.Add("mdlTreebot",
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = shungitePrefab,
                    childName = "Chest",
                    localPos = new Vector3(-0.5f,0.85f,0f),
                    localAngles = new Vector3(0f,0f,0f),
                    localScale = new Vector3(0.3f,0.3f,0.3f),
                });
            DisplayRules.Add("mdlLoader",
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = shungitePrefab,
                    childName = "Chest",
                    localPos = new Vector3(0f, -0.01f, -0.43f),
                    localAngles = new Vector3(-85f, 0f, 0f),
                    localScale = new Vector3(0.16f, 0.16f, 0.16f),
                });
            // Also head-mounted, at scale 2, twenty times the fallback.
            DisplayRules.Add("mdlCroco",
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = shungitePrefab,
                    childName = "Head",
                    localPos = new Vector3(0f,1f,2.1f),
                    localAngles = new Vector3(90f,0f,0f),
                    localScale = new Vector3(2f,2f,2f),
                });

            // Bundles the def with the rules; the index that ItemAPI.Add returns is what Hooks
            // matches on activation.
            CustomEquipment customEquipment = new CustomEquipment(shungiteEquipDef, DisplayRules);
            shungiteEquipmentIndex = ItemAPI.Add(customEquipment);
        }
        private static void ShungiteBuff()
        {
            // Declared non-stacking and shares the equipment icon; Hooks only checks presence with
            // HasBuff, never a stack count.
            BuffDef shungiteBuffDef = new BuffDef
            {
                name = "Shungite Shield",
                iconPath = IconPath,
                canStack = false,
                eliteIndex = EliteIndex.None,
                isDebuff = false,
            };

            CustomBuff customBuff = new CustomBuff(shungiteBuffDef);
            shungiteBuffIndex = BuffAPI.Add(customBuff);
        }
        /// <summary>
        /// The keys match the tokens on the equipment def; the 75% and 15 seconds in the text
        /// mirror the 0.75f multiplier and 15f duration in Hooks, so changing one means changing
        /// the other too.
        /// </summary>
        private static void AddLanguageTokens()
        {
            LanguageAPI.Add("SHUNGITE_NAME", "Shungite");
            LanguageAPI.Add("SHUNGITE_PICKUP", "Provides <style=cIsUtility>75% shield</style> for <style=cIsUtility>15 seconds</style>.");
            LanguageAPI.Add("SHUNGITE_DESC", "Grants a protective shield. \n" +
                 "<style=cIsUtility>Shield</style> : Provides <style=cIsUtility>75% shield</style> for <style=cIsUtility>15 seconds</style>.");
			// Shown as the lore text through the def's loreToken.
			LanguageAPI.Add("SHUNGITE_LORE",
				 "Anyways, um... I bought a whole bunch of shungite rocks, do you know what shungite is? Anybody know what shungite is? No, not Suge Knight, I think he's locked up in prison. I'm talkin' shungite. Anyways, it's a two billion year-old like, rock stone that protects against frequencies and unwanted frequencies that may be traveling in the air. That's my story, I bought a whole bunch of stuff. Put 'em around the la casa. Little pyramids, stuff like that.");
        }
    }
}
