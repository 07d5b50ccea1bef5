/*
 * Splits the floating damage number by damage type and tints each share, while hits that are all
 * physical keep the game's own text. Two prefixes record the HitData of the RPC_Damage and
 * ApplyDamage calls in _hit. Each saves the previous value in __state and its finalizer puts it
 * back, so nested calls end with the outer hit and an exception cannot leave a stale one. While
 * _hit is set, the prefix on the float overload of DamageText.ShowText asks Colored for the text
 * and sends it through the string overload instead. A postfix on AddInworldText turns on rich text
 * so the color tags render.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace RunasDeYggdrasil.Runes
{
    /// <summary>
    /// O número do dano sai em cores, cada parte com a cor do seu tipo de dano: o físico sem cor, o
    /// sangramento e os elementos das runas. Um dano todo físico volta como o jogo o mostra.
    /// </summary>
    internal static class DamageColors
    {
        /// <summary>A cor do sangramento.</summary>
        private const string BleedHex = "#E0281E";

        /// <summary>O dano desta chamada do jogo, para o texto do dano saber do que é feito.</summary>
        private static HitData _hit;

        /// <summary>
        /// The ShowText overload whose third parameter is a string; Prepare fills it, and the
        /// colored text is passed through it by reflection.
        /// </summary>
        private static System.Reflection.MethodInfo _showString;

        /// <summary>
        /// Values of 10 or more are rounded to whole numbers, and smaller ones keep one decimal
        /// with a dot: 12.6 gives "13", 3.26 gives "3.3", 2.0 gives "2".
        /// </summary>
        private static string Number(float value)
        {
            return value >= 10f
                ? Mathf.RoundToInt(value).ToString()
                : value.ToString("0.#", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// O número mostrado partido pelos tipos do dano, cada parte na proporção do seu tipo. Sem dano,
        /// ou com dano todo físico, não há texto colorido.
        /// </summary>
        private static string Colored(HitData.DamageTypes d, float shown)
        {
            // All physical types together form one uncolored share.
            float physical = d.m_blunt + d.m_slash + d.m_pierce + d.m_chop + d.m_pickaxe;
            var parts = new List<KeyValuePair<float, string>>
            {
                new KeyValuePair<float, string>(physical, null),
                new KeyValuePair<float, string>(d.m_damage, BleedHex),
                new KeyValuePair<float, string>(d.m_fire, RuneColors.HexString(RuneElement.Fire)),
                new KeyValuePair<float, string>(d.m_frost, RuneColors.HexString(RuneElement.Frost)),
                new KeyValuePair<float, string>(d.m_lightning, RuneColors.HexString(RuneElement.Lightning)),
                new KeyValuePair<float, string>(d.m_poison, RuneColors.HexString(RuneElement.Poison)),
                new KeyValuePair<float, string>(d.m_spirit, RuneColors.HexString(RuneElement.Spirit))
            };
            // Negative amounts count as zero in the total.
            float sum = 0f;
            foreach (KeyValuePair<float, string> part in parts)
                sum += Mathf.Max(0f, part.Key);
            if (sum <= 0f)
                return null;
            // A hit within 0.01 of being all physical is left to the game; physical 30 with fire
            // 10 gives sum 40 and goes on.
            if (physical >= sum - 0.01f)
                return null;
            // Each share is scaled so the parts add up to the number the game would show: with
            // shown 20 and sum 40 the scale is 0.5, so 30 physical and 10 fire become "15" and a
            // colored "5".
            float scale = shown / sum;
            var body = new StringBuilder();
            foreach (KeyValuePair<float, string> part in parts)
            {
                float value = part.Key * scale;
                // Shares under 0.05, negative ones included, would print as 0 and are dropped.
                if (value < 0.05f)
                    continue;
                if (body.Length > 0)
                    body.Append(' ');
                string digits = Number(value);
                body.Append(part.Value == null ? digits : "<color=" + part.Value + ">" + digits + "</color>");
            }
            // Null when every share was dropped, so the caller falls back to the game's text.
            return body.Length > 0 ? body.ToString() : null;
        }

        [HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
        private static class CurrentHitPatch
        {
            /// <summary>
            /// Records the hit passed as the second argument; __state keeps the outer value for the
            /// finalizer.
            /// </summary>
            internal static void Prefix(object[] __args, out HitData __state)
            {
                __state = _hit;
                _hit = __args.Length > 1 ? __args[1] as HitData : null;
            }

            /// <summary>
            /// A finalizer runs even if the method throws, so _hit is restored on every exit.
            /// </summary>
            static void Finalizer(HitData __state) => _hit = __state;
        }

        [HarmonyPatch]
        private static class ApplyDamageHitPatch
        {
            /// <summary>
            /// Patches every overload of ApplyDamage declared on Character whose first parameter is
            /// a HitData.
            /// </summary>
            static IEnumerable<MethodBase> TargetMethods()
            {
                foreach (MethodInfo method in typeof(Character).GetMethods(
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public
                    | BindingFlags.DeclaredOnly))
                {
                    ParameterInfo[] p = method.GetParameters();
                    if (method.Name == nameof(Character.ApplyDamage) && p.Length > 0
                        && p[0].ParameterType == typeof(HitData))
                        yield return method;
                }
            }

            internal static void Prefix(object[] __args, out HitData __state)
            {
                __state = _hit;
                // Unlike the RPC prefix, an argument that is not a HitData leaves the current hit
                // in place.
                if (__args.Length > 0 && __args[0] is HitData hit)
                    _hit = hit;
            }

            static void Finalizer(HitData __state) => _hit = __state;
        }

        [HarmonyPatch]
        private static class ShowTextPatch
        {
            private static MethodBase _target;

            /// <summary>
            /// Finds the float and string overloads of ShowText by their third parameter; returning
            /// false makes Harmony skip this patch, leaving the game's numbers unchanged.
            /// </summary>
            internal static bool Prepare()
            {
                foreach (MethodInfo info in typeof(DamageText).GetMethods(
                             BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if(!(info.Name != "ShowText"))
                    {
                        ParameterInfo[] p = info.GetParameters();
                        if(p.Length >= 3 && p[2].ParameterType == typeof(float))
                            _target = info;
                        if(p.Length >= 3 && p[2].ParameterType == typeof(string))
                            _showString = info;
                    }
                }
                if(_target == null || _showString == null)
                    Jotunn.Logger.LogWarning((object)"Números de dano coloridos: ShowText não encontrado; os números ficam como no jogo.");
                return _target != null && _showString != null;
            }

            internal static MethodBase TargetMethod() => _target;

            /// <summary>O número colorido sai pela versão do ShowText que recebe texto.</summary>
            internal static bool Prefix(DamageText __instance, object[] __args)
            {
                // Without a recorded hit there is nothing to split, so the original runs.
                if (_hit == null || __args.Length < 3)
                    return true;
                DamageText.TextType textType = (DamageText.TextType)__args[0];
                // Only the Normal, Weak and Resistant types are colored; other text types keep the
                // game's display.
                if (textType != DamageText.TextType.Normal && textType != DamageText.TextType.Weak
                    && textType != DamageText.TextType.Resistant)
                    return true;
                string text = Colored(_hit.m_damage, (float)__args[2]);
                if (text == null)
                    return true;
                object[] args = new object[_showString.GetParameters().Length];
                args[0] = __args[0];
                args[1] = __args[1];
                args[2] = text;
                // Parameters past the third are copied from the original call, or take their
                // default when the string overload has more.
                for(int k = 3; k < args.Length; k++)
                    args[k] = k < __args.Length
                        ? __args[k] : _showString.GetParameters()[k].DefaultValue;
                _showString.Invoke(__instance, args);
                // False skips the float overload, so the number is not shown twice.
                return false;
            }
        }

        /// <summary>O texto do dano passa a aceitar richtext, para as cores aparecerem.</summary>
        [HarmonyPatch(typeof(DamageText), nameof(DamageText.AddInworldText))]
        private static class RichTextPatch
        {
            /// <summary>
            /// Color tags only render with rich text on; this sets it on the last entry of
            /// m_worldTexts.
            /// </summary>
            static void Postfix(DamageText __instance)
            {
                List<DamageText.WorldTextInstance> texts = __instance.m_worldTexts;
                if (texts == null || texts.Count == 0)
                    return;
                TMP_Text field = texts[texts.Count - 1].m_textField;
                if (field != null && !field.richText)
                    field.richText = true;
            }
        }
    }
}
