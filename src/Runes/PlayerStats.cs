using System.Collections.Generic;
using UnityEngine;

namespace RunasDeYggdrasil.Runes
{
    /// <summary>
    /// Equipar o item com a runa faz o efeito direto (a magnitude já vem ajustada pelo tier).
    ///
    /// Runas do jogador, fora do combate:
    ///   Lif — bônus de vida comendo        Seid — bônus de eitr comendo e regen de eitr
    ///   And — bônus de resistência comendo  Ro — regen passivo de resistência (/s)
    ///   Sle — reduz gasto de resistência (correr/pular)
    ///   Heil — cura passiva (mais a comida, com a Cura Contínua ligada)
    ///   Bur — mais carga máxima
    ///   Far — mais velocidade de deslocamento
    ///   Mun — comida dura mais
    /// </summary>
    internal static class PlayerStats
    {
        private static int _frame = -1;
        private static readonly Dictionary<string, float> Cache = new Dictionary<string, float>();

        /// <summary>
        /// Soma do efeito da runa em todo o equipamento, em %.
        /// Cacheada por frame para evitar reler o equipamento em cada chamada dos patches.
        /// </summary>
        public static float Total(string runeId)
        {
            // A null local player returns 0 without touching the cache, so nothing stale is stored
            // for that frame.
            var p = Player.m_localPlayer;
            if (p == null) return 0f;
            // The cache is dropped on the first call of each new frame, so a gear change shows up
            // on the next frame at the latest.
            if (_frame != Time.frameCount) { _frame = Time.frameCount; Cache.Clear(); }
            if (Cache.TryGetValue(runeId, out float cached)) return cached;
            float sum = 0f;
            foreach (var item in p.GetInventory().GetEquippedItems())
                sum += RuneEffects.Value(item, runeId);
            Cache[runeId] = sum;
            return sum;
        }

        /// <summary>
        /// A percentage becomes a factor here: Lif at 25 gives 1.25.
        /// </summary>
        public static float Multiplier(string runeId) => 1f + Total(runeId) / 100f;

        /// <summary>Redução para Sle (cap a 100% = custo zero).</summary>
        public static float Reduction(string runeId) => Mathf.Max(0f, 1f - Total(runeId) / 100f);

        /// <summary>
        /// These methods are shared by every character, so each patch checks this first and only
        /// changes the local player.
        /// </summary>
        private static bool IsLocal(Character c) => c != null && c == Player.m_localPlayer;
        private static bool IsLocal(SEMan seman) => seman != null && IsLocal(seman.m_character);

        // --- Buffs de comida ---
        //
        // Lif, And e Seid ampliam os totais de vida, resistência e eitr da comida.
        // A Heil cura continuamente. Duração: Munin (Mun%).
        //
        // "Cura Contínua da Comida": a cura da comida deixa de vir em degraus e passa a ser
        // contínua na HealPulse, com a mesma pausa após dano que o jogo aplica. Ligável em
        // Configuração ("Cura").
        private const float HeilInterval = 0.25f;       // a Heil roda sempre, com ou sem buff
        private static float _heilTimer;

        private const float FoodTickSeconds = 10f;      // ritmo do regen contínuo da comida
        private const float FoodPauseAfterDamage = 6f;  // pausa da comida, como no jogo
        private static float _textTimer;
        private static float _textAmount;
        /// <summary>
        /// Starting far in the past means there is no food pause right after load.
        /// </summary>
        private static float _lastDamageTime = -999f;

        /// <summary>
        /// If damage was taken 2 s ago, this returns 4. It returns 0 once 6 s have passed.
        /// </summary>
        public static float FoodPauseRemaining =>
            Mathf.Max(0f, FoodPauseAfterDamage - (Time.time - _lastDamageTime));

        // Lif, And e Seid ampliam os totais de vida, resistência e eitr da comida.
        [HarmonyLib.HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
        private static class FoodValuePatch
        {
            private static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr)
            {
                if (!IsLocal(__instance)) return;
                hp = hp * Multiplier("Lif");
                stamina = stamina * Multiplier("And");
                eitr = eitr * Multiplier("Seid");
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(Player), nameof(Player.UpdateStats), new[] { typeof(float) })]
        private static class StaminaRegenPatch
        {
            // This stores stamina before the vanilla update so the Postfix can tell whether it
            // went up this frame.
            private static void Prefix(Player __instance, out float __state) => __state = __instance.m_stamina;

            private static void Postfix(Player __instance, float dt, float __state)
            {
                if (!IsLocal(__instance)) return;
                // Cura passiva e cura contínua da comida: rodam mesmo sem runas.
                HealPulse(__instance, dt);
                // A Ro só soma enquanto a resistência estiver regenerando.
                if (__instance.m_stamina <= __state) return;
                float ro = Total("Ro");
                if (ro <= 0f) return;
                __instance.m_stamina = Mathf.Min(
                    __instance.GetMaxStamina(),
                    __instance.m_stamina + ro * dt * Game.m_staminaRegenRate);
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyEitrRegen))]
        private static class EitrRegenPatch
        {
            private static void Postfix(SEMan __instance, ref float eitrMultiplier)
            {
                if (!IsLocal(__instance)) return;
                eitrMultiplier = eitrMultiplier * Multiplier("Seid");
            }
        }

        /// <summary>Cura passiva (Heil), mais o regen da comida com Cura Contínua.</summary>
        private static void HealPulse(Player player, float dt)
        {
            if (player.IsDead())
            {
                // Resetting on death drops any partial pulse and any pending heal text.
                _textAmount = _textTimer = _heilTimer = 0f;
                return;
            }

            bool contFood = Plugin.Settings.CuraContinuaDaComida.Value;

            _heilTimer += dt;
            _textTimer += dt;
            // Healing runs every 0.25 s. The full elapsed time is used, so the rate does not
            // depend on frame rate.
            if (_heilTimer < HeilInterval) return;

            float elapsed = _heilTimer;
            _heilTimer = 0f;

            // Heil total 2 gives 2 HP per second, so a 0.25 s pulse heals 0.5.
            float heal = Total("Heil") * elapsed;

            // Comida contínua: a soma de FoodRegen, ajustada pelo modificador de regen de vida
            // dos efeitos de status, com a mesma pausa após dano que o jogo aplica.
            if (contFood && FoodPauseRemaining <= 0f)
            {
                float sumFoodRegen = 0f;
                foreach (Player.Food food in player.m_foods)
                    sumFoodRegen += food.m_item.m_shared.m_foodRegen;
                if (sumFoodRegen > 0f)
                {
                    float mult = 1f;
                    player.GetSEMan().ModifyHealthRegen(ref mult);
                    // Total food regen 10 with mult 1 gives 10 × 0.25 / 10 = 0.25 per pulse. That
                    // is the same 10 per 10 s the food would give in one step.
                    heal += (sumFoodRegen * mult) * elapsed / FoodTickSeconds;
                }
            }

            float missing = player.GetMaxHealth() - player.GetHealth();
            if (heal > 0f && missing > 0f)
            {
                // Limita ao que falta para o máximo.
                float amount = Mathf.Min(heal, missing);
                player.Heal(amount, false);
                _textAmount += amount;
            }

            // The text timer runs apart from the heal timer, so heal totals show every 10 s.
            // Totals under 0.5 are dropped rather than shown as 0.
            if (_textTimer >= FoodTickSeconds)
            {
                // Mostra a cura acumulada no período como texto de cura.
                if (_textAmount >= 0.5f && DamageText.instance != null)
                    DamageText.instance.ShowText(DamageText.TextType.Heal, player.GetTopPoint(), _textAmount, true);
                _textTimer = _textAmount = 0f;
            }
        }

        // --- Movimento, carga e gasto de resistência ---
        [HarmonyLib.HarmonyPatch(typeof(Player), nameof(Player.GetEquipmentMovementModifier))]
        private static class MovementPatch
        {
            private static void Postfix(Player __instance, ref float __result)
            {
                if (!IsLocal(__instance)) return;
                // This is additive, not a factor: Far 10 adds 0.1 to the movement modifier.
                __result += Total("Far") / 100f;
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(Player), nameof(Player.GetMaxCarryWeight))]
        private static class CarryWeightPatch
        {
            private static void Postfix(Player __instance, ref float __result)
            {
                if (!IsLocal(__instance)) return;
                // Bur at 50 gives 1.5 times the carry weight.
                __result = __result * Multiplier("Bur");
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyRunStaminaDrain))]
        private static class RunStaminaPatch
        {
            private static void Postfix(SEMan __instance, ref float drain)
            {
                if (!IsLocal(__instance)) return;
                drain = drain * Reduction("Sle");
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyJumpStaminaUsage))]
        private static class JumpStaminaPatch
        {
            private static void Postfix(SEMan __instance, ref float staminaUse)
            {
                if (!IsLocal(__instance)) return;
                staminaUse = staminaUse * Reduction("Sle");
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(Character), nameof(Character.ApplyDamage))]
        private static class DamageTakenPatch
        {
            private static void Postfix(Character __instance, HitData hit)
            {
                // Hits of 0.01 or less do not count, so empty hits never restart the food pause.
                if (!IsLocal(__instance) || hit == null || hit.GetTotalDamage() <= 0.01f) return;
                _lastDamageTime = Time.time;
            }
        }

        // Cura Contínua da Comida: zera o relógio de regen nativo da comida, cuja cura passa
        // para a HealPulse. Desligado, vanilla puro.
        [HarmonyLib.HarmonyPatch(typeof(Player), nameof(Player.UpdateFood))]
        private static class VanillaFoodRegenPatch
        {
            private static void Prefix(Player __instance)
            {
                // The timer is reset before every vanilla food update, so its stepped heal never
                // builds up. HealPulse does that healing instead. With the setting off, vanilla
                // food regen is left as it is.
                if (IsLocal(__instance) && Plugin.Settings.CuraContinuaDaComida.Value)
                    __instance.m_foodRegenTimer = 0f;
            }
        }

        // Munin: mostra o tempo restante de cada buff de comida multiplicado pelo fator,
        // em verde claro.
        [HarmonyLib.HarmonyPatch(typeof(Hud), nameof(Hud.UpdateFood))]
        private static class FoodTimeDisplayPatch
        {
            private static readonly Color LightGreen = new Color(0.62f, 1f, 0.62f, 1f);

            private static void Postfix(Hud __instance, Player player)
            {
                if (!IsLocal(player) || Total("Mun") <= 0f) return;
                float mult = Multiplier("Mun");
                List<Player.Food> foods = player.GetFoods();
                for (int i = 0; i < foods.Count && i < __instance.m_foodTime.Length; i++)
                {
                    TMPro.TMP_Text t = __instance.m_foodTime[i];
                    if (t == null || !t.gameObject.activeSelf) continue;
                    // This shows the real-time length: 90 s left with Mun at 50 shows as 135 s,
                    // rounded up to "3m". Under 60 s the seconds are rounded down.
                    float shown = foods[i].m_time * mult;
                    t.text = shown >= 60f ? Mathf.CeilToInt(shown / 60f) + "m" : Mathf.FloorToInt(shown) + "s";
                    Color c = LightGreen;
                    // The HUD's own alpha is kept so the text still fades with it.
                    c.a = t.color.a;
                    t.color = c;
                }
            }
        }

        // Divide pelo fator da Munin o tempo gasto de cada buff em cada tique,
        // de modo que a comida dura mais.
        [HarmonyLib.HarmonyPatch(typeof(Player), nameof(Player.UpdateFood))]
        private static class FoodDurationPatch
        {
            private static void Prefix(Player __instance, out float[] __state)
            {
                __state = null;
                // A null state tells the Postfix to do nothing.
                if (!IsLocal(__instance)) return;
                if (Total("Mun") <= 0f) return;
                List<Player.Food> foods = __instance.m_foods;
                var times = new float[foods.Count];
                for (int i = 0; i < foods.Count; i++) times[i] = foods[i].m_time;
                __state = times;
            }

            private static void Postfix(Player __instance, float[] __state)
            {
                if (__state == null) return;
                List<Player.Food> foods = __instance.m_foods;
                // If a food was added or ran out during the update, the indexes no longer match
                // the snapshot, so this tick is left as it is.
                if (foods.Count != __state.Length) return;
                float mult = Multiplier("Mun");
                for (int i = 0; i < foods.Count; i++)
                {
                    // Only the time actually drained is scaled. With Mun at 50 (mult 1.5), a 1 s
                    // drain removes only 0.667 s.
                    float drained = __state[i] - foods[i].m_time; // gasto real deste tique
                    if (drained > 0f)
                        foods[i].m_time = __state[i] - drained / mult;
                }
            }
        }
    }
}
