/*
 * BepInEx plugin entry point: Awake keeps the logger, then runs Assets.Init before Hooks.Init,
 * because the hooks read the equipment and buff indexes that Assets.Init sets.
 */
using BepInEx;
using RoR2;
using UnityEngine;
using R2API.Utils;
using R2API;

namespace ShungiteItem
{
    [BepInDependency("com.bepis.r2api")]
    [R2APISubmoduleDependency(nameof(LanguageAPI), nameof(ItemAPI), nameof(ItemDropAPI), nameof(ResourcesAPI), nameof(BuffAPI))]
    [BepInPlugin("com.Veldeto.Shungite", "ShungiteEquipment", "1.0.3")]
    public class ShungiteItem : BaseUnityPlugin
    {
        internal static BepInEx.Logging.ManualLogSource Logger;
        public void Awake()
        {
            Logger = base.Logger;
            Assets.Init();
            Hooks.Init();
        }
    }
}
