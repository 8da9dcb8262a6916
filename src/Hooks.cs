/*
 * Makes the equipment work: using it grants the buff for 15 seconds, and a patch to
 * CharacterBody.RecalculateStats adds 75% of max health to the shield while the buff is present.
 */
using RoR2;
using System;
using UnityEngine;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using R2API;

namespace ShungiteItem
{
    public class Hooks
    {
        internal static void Init()
        {
            Hook();
            // Other equipment goes to orig; this one skips orig and returns true.
            On.RoR2.EquipmentSlot.PerformEquipmentAction += (orig, self, equipmentIndex) =>
            {
                if (equipmentIndex == Assets.shungiteEquipmentIndex)
                {
                    self.characterBody.AddTimedBuff(Assets.shungiteBuffIndex, 15f);
                    if (self.characterBody.HasBuff(Assets.shungiteBuffIndex))
                    {
                        // Recalculates now so the added shield shows at once.
                        self.characterBody.RecalculateStats();
                        return true;
                    }
                    return true;
                }
                else
                {
                    return orig(self, equipmentIndex);
                }
            };
        }
        public static void Hook()
        {
            IL.RoR2.CharacterBody.RecalculateStats += shungiteBuff;
        }
        public static void shungiteBuff(ILContext il)
        {
            ILCursor c = new ILCursor(il);
            int shieldsLoc = 33;
            
            // Stops before the ldloc that feeds set_maxShield; the out argument replaces 33 with
            // the real local index.
            c.GotoNext(
                x => x.MatchLdloc(out shieldsLoc),
                x => x.MatchCallvirt<CharacterBody>("set_maxShield")
                );
            // The body for set_maxShield is already on the stack, so it becomes the delegate's
            // first argument; ldarg_0 pushes it back afterwards.
            c.Emit(OpCodes.Ldloc, shieldsLoc);
            c.EmitDelegate<Func<CharacterBody, float, float>>((self, shields) =>
            {
                if (self.HasBuff(Assets.shungiteBuffIndex))
                {
                    // Example: maxHealth 200 adds 150 shield.
                    shields += self.maxHealth * 0.75f;
                }
                return shields;
            });
            c.Emit(OpCodes.Stloc, shieldsLoc);
            c.Emit(OpCodes.Ldarg_0);
        }
    }
}
