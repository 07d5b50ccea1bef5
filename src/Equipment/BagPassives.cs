/*
 * Grants biome passives from the local player's equipped bag by patching game methods with
 * Harmony. Every patch asks Has, which is true only for the local player and only when
 * Bags.HasPassive reports that biome for the bag returned by BagStorage.Bag. A transpiler reroutes
 * the cold, freezing and wet checks in the environment update through helpers that take the
 * player. Other prefixes and postfixes adjust fall damage, fall speed, food totals, map reveal
 * radius, comfort and armor. The patches share nothing but the constant biome indices and the
 * comfort list.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using RunasDeYggdrasil.Items;
using UnityEngine;
using Logger = Jotunn.Logger;

namespace RunasDeYggdrasil.Equipment
{
    internal static class BagPassives
    {
        /// <summary>
        /// Biome indices passed to Has and GivesComfort, running from 0 to 6.
        /// </summary>
        public const int Meadows = 0;
        public const int BlackForest = 1;
        public const int Swamp = 2;
        public const int Mountain = 3;
        public const int Plains = 4;
        public const int Mistlands = 5;
        public const int Ashlands = 6;

        /// <summary>
        /// Cap on downward vertical velocity used by SlowFallPatch, so any fall faster than -5 is
        /// clamped to -5.
        /// </summary>
        private const float SlowFallSpeed = 5f;
        /// <summary>
        /// Biomes whose passive is worth one comfort point each, so the bonus is at most four.
        /// </summary>
        private static readonly int[] ComfortBiomes = { Meadows, Swamp, Plains, Ashlands };

        /// <summary>
        /// Any character other than the local player, including null, fails the pattern match and
        /// yields false, so passives never touch other players or creatures.
        /// </summary>
        public static bool Has(Character character, int biome)
        {
            return character is Player player && player == Player.m_localPlayer
                && Bags.HasPassive(BagStorage.Bag(player), biome);
        }

        /// <summary>
        /// Linear lookup in ComfortBiomes: Swamp (2) gives true, BlackForest (1) gives false.
        /// </summary>
        public static bool GivesComfort(int biome)
        {
            return System.Array.IndexOf(ComfortBiomes, biome) >= 0;
        }

        // Cada passiva de um bioma de conforto soma um ponto de conforto.
        private static int ComfortBonus(Player player)
        {
            // A bag with the Meadows and Plains passives returns 2.
            var bonus = 0;
            foreach (int biome in ComfortBiomes)
            {
                if (Has(player, biome)) bonus++;
            }
            return bonus;
        }

        /// <summary>
        /// Takes the player because the transpiler pushes the patched method's this before the
        /// call; the Black Forest passive cancels cold.
        /// </summary>
        private static bool ColdFor(Player player)
        {
            return EnvMan.IsCold() && !Has(player, BlackForest);
        }

        private static bool FreezingFor(Player player)
        {
            return EnvMan.IsFreezing() && !Has(player, Mountain);
        }

        private static bool WetFor(Player player)
        {
            return EnvMan.IsWet() && !Has(player, Swamp);
        }

        // As checagens de frio, congelamento e umidade do jogo passam a levar em
        // conta as passivas da bolsa do próprio personagem.
        [HarmonyPatch(typeof(Player), nameof(Player.UpdateEnvStatusEffects))]
        private static class EnvPatch
        {
            /// <summary>
            /// Each call to one of the three EnvMan checks becomes a load of the Player instance
            /// plus a call to the matching helper, which consumes it and returns the same bool, so
            /// the stack stays balanced.
            /// </summary>
            static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                var swaps = new Dictionary<MethodInfo, MethodInfo>
                {
                    { AccessTools.Method(typeof(EnvMan), nameof(EnvMan.IsCold)), AccessTools.Method(typeof(BagPassives), nameof(ColdFor)) },
                    { AccessTools.Method(typeof(EnvMan), nameof(EnvMan.IsFreezing)), AccessTools.Method(typeof(BagPassives), nameof(FreezingFor)) },
                    { AccessTools.Method(typeof(EnvMan), nameof(EnvMan.IsWet)), AccessTools.Method(typeof(BagPassives), nameof(WetFor)) },
                };
                var replaced = 0;
                foreach (var instruction in instructions)
                {
                    if (instruction.opcode == OpCodes.Call
                        && instruction.operand is MethodInfo method && swaps.TryGetValue(method, out var replacement))
                    {
                        // The new load takes over the original call's labels and exception blocks,
                        // so branches that jumped to the call now land on the load.
                        yield return new CodeInstruction(OpCodes.Ldarg_0) { labels = instruction.labels, blocks = instruction.blocks };
                        yield return new CodeInstruction(OpCodes.Call, replacement);
                        replaced++;
                        continue;
                    }
                    yield return instruction;
                }
                // Exactly three call sites are expected; any other count only logs a warning, and
                // the rewritten code is still returned.
                if (replaced != 3)
                {
                    Logger.LogWarning($"Passivas das bolsas: {replaced} de 3 checagens de clima trocadas.");
                }
            }
        }

        // Pântano: a umidade passa duas vezes mais rápido.
        [HarmonyPatch(typeof(SE_Wet), nameof(SE_Wet.UpdateStatusEffect))]
        private static class DryPatch
        {
            static void Prefix(SE_Wet __instance, float dt)
            {
                // Adding dt before the original update runs makes m_time advance twice per frame
                // for a Swamp bag holder.
                if (Has(__instance.m_character, Swamp)) __instance.m_time += dt;
            }
        }

        [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyFallDamage))]
        private static class FallDamagePatch
        {
            // Névoa: dano de queda zero. Montanha: -10% de dano.
            static void Postfix(SEMan __instance, ref float damage)
            {
                var character = __instance.m_character;
                // Mistlands is checked first, so a bag with both passives takes no damage instead
                // of 90%.
                if (Has(character, Mistlands))
                {
                    damage = 0f;
                }
                else if (Has(character, Mountain))
                {
                    // For example, 50 damage becomes 45.
                    damage *= 0.9f;
                }
            }
        }

        [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyWalkVelocity))]
        private static class SlowFallPatch
        {
            // Névoa: a velocidade de queda fica limitada.
            static void Postfix(SEMan __instance, ref Vector3 vel)
            {
                // Only a downward speed past the cap is changed: -12 becomes -5, while -3 or any
                // upward speed is left alone.
                if (vel.y < -SlowFallSpeed && Has(__instance.m_character, Mistlands))
                {
                    vel.y = -SlowFallSpeed;
                }
            }
        }

        // Planícies: os bônus de comida do personagem aumentam 10%.
        [HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
        private static class FoodPatch
        {
            static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr)
            {
                if (!Has(__instance, Plains)) return;
                // Only the part above base is scaled: base 25 and total 85 gives 25 + 60 × 1.1 =
                // 91. Eitr has no base subtracted, so all of it is scaled.
                hp = __instance.m_baseHP + (hp - __instance.m_baseHP) * 1.1f;
                stamina = __instance.m_baseStamina + (stamina - __instance.m_baseStamina) * 1.1f;
                eitr *= 1.1f;
            }
        }

        // Névoa: o raio revelado no mapa aumenta 10%.
        [HarmonyPatch(typeof(Minimap), nameof(Minimap.Explore), typeof(Vector3), typeof(float))]
        private static class ExplorePatch
        {
            static void Prefix(ref float radius)
            {
                // Has returns false when there is no local player, so the radius is then left
                // unchanged.
                if (Has(Player.m_localPlayer, Mistlands)) radius *= 1.1f;
            }
        }

        // O conforto calculado junto ao jogador local recebe o bônus das passivas.
        [HarmonyPatch(typeof(SE_Rested), nameof(SE_Rested.CalculateComfortLevel), typeof(bool), typeof(Vector3))]
        private static class ComfortPatch
        {
            static void Postfix(Vector3 position, ref int __result)
            {
                var player = Player.m_localPlayer;
                // Only calculations within 2 units of the local player get the bonus, so comfort
                // computed for other positions stays unchanged.
                if (player == null || Vector3.Distance(player.transform.position, position) > 2f) return;
                __result += ComfortBonus(player);
            }
        }

        // Cinzas: +20 de armadura.
        [HarmonyPatch(typeof(Player), nameof(Player.GetBodyArmor))]
        private static class ArmorPatch
        {
            static void Postfix(Player __instance, ref float __result)
            {
                // A flat addition on top of the armor total the game already computed.
                if (Has(__instance, Ashlands)) __result += 20f;
            }
        }
    }
}
