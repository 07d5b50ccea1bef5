/*
 * Drives three looks on player characters from flags in their network data, once per VisEquipment
 * update. UpdatePatch skips armor stands, non-players and runs without a graphics device. It reads
 * RdY_Ymir, RdY_Sombra and RdY_Adagas from the ZDO and passes each to Ymir, Shadow and Daggers,
 * along with a Looks object kept per VisEquipment. Ymir and Shadow save what they change in that
 * Looks and put it back once their flag turns off. Any exception is logged as a warning instead of
 * breaking the update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using HarmonyLib;
using RunasDeYggdrasil.Sockets;
using UnityEngine;
using UnityEngine.Rendering;

namespace RunasDeYggdrasil.Runes
{
    /// <summary>
    /// O que a palavra rúnica faz ao personagem do jogador: Ymir tinge a pele de azul e cresce um
    /// décimo, a sombra escurece o corpo e deixa um rastro de fumaça, e as adagas giram ao redor dele.
    /// </summary>
    internal static class PlayerLooks
    {
        /// <summary>O azul e o décimo de Ymir.</summary>
        private static readonly Color YmirSkin = new Color(0.26f, 0.4f, 0.8f);
        /// <summary>
        /// Ymir scale factor at full effect: the saved scale times 1.1.
        /// </summary>
        private const float YmirScale = 1.1f;
        /// <summary>
        /// Seconds for the Ymir blend to go fully from 0 to 1 or back.
        /// </summary>
        private const float YmirTransition = 1.5f;
        /// <summary>
        /// Dagger self-spins per second: 360 × 4 = 1440 degrees per second around their own axis.
        /// </summary>
        private const float DaggerTurns = 4f;
        /// <summary>
        /// Distance of each dagger from the ring's center.
        /// </summary>
        private const float DaggerRadius = 0.95f;
        /// <summary>
        /// Degrees per second the ring turns, one full turn every 3 seconds.
        /// </summary>
        private const float DaggerOrbit = 120f;
        /// <summary>
        /// Scale of a fully grown dagger model.
        /// </summary>
        private const float DaggerSize = 0.7f;

        /// <summary>
        /// Per-character effect state, kept in States for as long as its VisEquipment lives.
        /// </summary>
        private sealed class Looks
        {
            /// <summary>
            /// Ymir blend progress, 0 to 1.
            /// </summary>
            internal float Ymir;
            /// <summary>
            /// True while SavedSkin and SavedScale hold the values to restore.
            /// </summary>
            internal bool YmirActive;
            internal Color SavedSkin = Color.white;
            internal Vector3 SavedScale = Vector3.one;
            internal bool Shadow;
            /// <summary>
            /// Time of the next renderer rescan while the shadow is on.
            /// </summary>
            internal float NextScan;
            /// <summary>
            /// Each darkened renderer with the materials it had before.
            /// </summary>
            internal readonly Dictionary<Renderer, Material[]> Originals = new Dictionary<Renderer, Material[]>();
            internal GameObject Trail;
            internal readonly List<Dagger> Daggers = new List<Dagger>();
            /// <summary>
            /// The right-hand item the dagger models were built from; a change rebuilds them.
            /// </summary>
            internal int DaggerItem;
            /// <summary>
            /// The tip value and edge direction returned by RuneFx.ItemModel for that item, used to
            /// place and orient the daggers.
            /// </summary>
            internal float DaggerTip;
            internal Vector3 DaggerEdge = Vector3.up;
        }

        private sealed class Dagger
        {
            internal GameObject Model;
            /// <summary>
            /// Angle in degrees of this dagger on the ring, eased toward its slot.
            /// </summary>
            internal float Offset;
            /// <summary>
            /// Grow factor from 0 to 1, multiplied into DaggerSize.
            /// </summary>
            internal float Size;
            /// <summary>
            /// Marked to shrink and be removed; no longer counted among the active daggers.
            /// </summary>
            internal bool Leaving;
        }

        /// <summary>
        /// ConditionalWeakTable lets a Looks be collected with its VisEquipment, with no cleanup
        /// code.
        /// </summary>
        private static readonly ConditionalWeakTable<VisEquipment, Looks> States =
            new ConditionalWeakTable<VisEquipment, Looks>();

        [HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.CustomUpdate))]
        private static class UpdatePatch
        {
            static void Postfix(VisEquipment __instance, float deltaTime)
            {
                // Only real players are touched, and nothing runs without a graphics device.
                if (!__instance.m_isPlayer || __instance.m_isArmorStand
                    || SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null)
                {
                    return;
                }
                ZDO zdo = __instance.m_nview != null ? __instance.m_nview.GetZDO() : null;
                if (zdo == null)
                {
                    return;
                }
                try
                {
                    Looks state = States.GetOrCreateValue(__instance);
                    Ymir(__instance, state, zdo, zdo.GetBool("RdY_Ymir"), deltaTime);
                    Shadow(__instance, state, zdo.GetBool("RdY_Sombra"));
                    Daggers(__instance, state, zdo.GetInt("RdY_Adagas"));
                }
                catch (Exception ex)
                {
                    Jotunn.Logger.LogWarning((object)("Aparência da palavra rúnica: " + ex.Message));
                }
            }
        }

        /// <summary>
        /// Runs while the flag is on or a fade-out is still in progress. On first activation it
        /// saves the skin color from the ZDO, white if unset, and the visual's local scale.
        /// </summary>
        private static void Ymir(VisEquipment vis, Looks looks, ZDO zdo, bool on, float dt)
        {
            if (!on && !looks.YmirActive)
            {
                return;
            }
            Transform visual = vis.m_visual != null ? vis.m_visual.transform : null;
            if (!looks.YmirActive)
            {
                looks.YmirActive = true;
                looks.SavedSkin = Utils.Vec3ToColor(zdo.GetVec3(ZDOVars.s_skinColor, Vector3.one));
                looks.SavedScale = visual != null ? visual.localScale : Vector3.one;
            }
            // Moves progress by dt/1.5 per frame, so a full change takes 1.5 seconds.
            looks.Ymir = Mathf.MoveTowards(looks.Ymir, on ? 1f : 0f, dt / YmirTransition);
            // Smoothstep eases both ends: progress 0.25 gives 0.15625, and 0.5 gives 0.5.
            float amount = looks.Ymir * looks.Ymir * (3f - 2f * looks.Ymir);
            if (vis.m_bodyModel != null)
            {
                // The skin blends toward the Ymir blue on the first body material.
                vis.m_bodyModel.materials[0].SetColor(VisEquipment.s_skinColorID, Color.Lerp(looks.SavedSkin, YmirSkin, amount));
            }
            if (visual != null)
            {
                visual.localScale = looks.SavedScale * Mathf.Lerp(1f, YmirScale, amount);
            }
            // Once faded out, the saved color and scale are set exactly and the saved values are
            // released.
            if (!on && looks.Ymir <= 0f)
            {
                looks.YmirActive = false;
                if (visual != null)
                {
                    visual.localScale = looks.SavedScale;
                }
                if (vis.m_bodyModel != null)
                {
                    vis.m_bodyModel.materials[0].SetColor(VisEquipment.s_skinColorID, looks.SavedSkin);
                }
            }
        }

        /// <summary>
        /// O material escuro que cobre o corpo enquanto a sombra dura; os materiais originais voltam
        /// quando ela se apaga.
        /// </summary>
        private static Material _shadow;

        private static void Shadow(VisEquipment vis, Looks looks, bool on)
        {
            if (!on)
            {
                // Turning off restores every saved renderer still alive, clears the map and lets
                // the smoke trail fade.
                if (looks.Shadow)
                {
                    looks.Shadow = false;
                    foreach (KeyValuePair<Renderer, Material[]> original in looks.Originals)
                    {
                        if (original.Key != null)
                        {
                            original.Key.sharedMaterials = original.Value;
                        }
                    }
                    looks.Originals.Clear();
                    RuneFx.FadeTrail(looks.Trail);
                    looks.Trail = null;
                }
                return;
            }
            // One trail per character, created while the flag is on.
            if (looks.Trail == null)
            {
                looks.Trail = RuneFx.SmokeTrail(vis.transform);
            }
            // Rescans at most every 0.5 seconds, picking up renderers added since the last pass.
            if (looks.Shadow && Time.time < looks.NextScan)
            {
                return;
            }
            looks.Shadow = true;
            looks.NextScan = Time.time + 0.5f;
            // One dark material is shared by every darkened renderer of every player.
            if (_shadow == null)
            {
                _shadow = new Material(Shader.Find("Sprites/Default"))
                {
                    name = "RdY_SombraJogador",
                    color = new Color(0.02f, 0.02f, 0.05f, 0.82f)
                };
            }
            Transform source = vis.m_visual != null ? vis.m_visual.transform : vis.transform;
            foreach (Renderer renderer in source.GetComponentsInChildren<Renderer>(true))
            {
                // Skips particle renderers, the mod's own RdY_ objects and renderers already
                // darkened, so saved originals are never overwritten by the dark ones.
                if (renderer is ParticleSystemRenderer || renderer.name.StartsWith("RdY_")
                    || looks.Originals.ContainsKey(renderer))
                {
                    continue;
                }
                Material[] materials = renderer.sharedMaterials;
                looks.Originals[renderer] = materials;
                // Every material slot gets the dark material, so the renderer's slot count stays
                // the same.
                var dark = new Material[materials.Length];
                for (int i = 0; i < dark.Length; i++)
                {
                    dark[i] = _shadow;
                }
                renderer.sharedMaterials = dark;
            }
        }

        /// <summary>
        /// As adagas giram ao redor do personagem: cada uma entra pequena e cresce, desliza para o seu
        /// lugar na roda, e a que sai diminui até sumir. O modelo é o da arma na mão direita.
        /// </summary>
        private static void Daggers(VisEquipment vis, Looks looks, int count)
        {
            float dt = Time.deltaTime;
            int item = vis.m_rightItem;
            // A different right-hand item destroys all current daggers so new ones are built from
            // its model.
            if (item != looks.DaggerItem)
            {
                foreach (Dagger gone in looks.Daggers)
                {
                    if (gone.Model != null)
                    {
                        UnityEngine.Object.Destroy(gone.Model);
                    }
                }
                looks.Daggers.Clear();
                looks.DaggerItem = item;
            }
            List<Dagger> active = looks.Daggers.Where(d => !d.Leaving).ToList();
            // Retires the surplus from the front of the list: with 5 active and count 3, indices 0
            // and 1 start leaving with a puff.
            for (int i = 0; i < active.Count - Mathf.Max(0, count); i++)
            {
                active[i].Leaving = true;
                if (active[i].Model != null)
                {
                    RuneFx.Puff(active[i].Model.transform.position);
                }
            }
            active = looks.Daggers.Where(d => !d.Leaving).ToList();
            // New daggers start at scale zero and offset 0; if no model can be made, spawning
            // stops and is tried again next frame.
            for (int i = active.Count; i < count; i++)
            {
                GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(item) : null;
                GameObject model = prefab != null ? RuneFx.ItemModel(prefab, out looks.DaggerTip, out looks.DaggerEdge) : null;
                if (model == null)
                {
                    break;
                }
                model.name = "RdY_Adaga";
                model.transform.SetParent(vis.transform, false);
                model.transform.localScale = Vector3.zero;
                var dagger = new Dagger { Model = model, Offset = 0f, Size = 0f };
                looks.Daggers.Add(dagger);
                active.Add(dagger);
            }
            // Cada uma desliza para o seu lugar na roda.
            float pull = 1f - Mathf.Exp(-7f * dt);
            for (int i = 0; i < active.Count; i++)
            {
                // Slots spread evenly, with the last-added dagger at 0: with three daggers the
                // targets are 240, 120 and 0 degrees.
                float target = (active.Count - 1 - i) * 360f / active.Count;
                active[i].Offset = Mathf.LerpAngle(active[i].Offset, target, pull);
                // Grows to full size in 0.3 seconds.
                active[i].Size = Mathf.MoveTowards(active[i].Size, 1f, dt / 0.3f);
            }
            // Walks backwards so RemoveAt does not skip entries; leaving daggers shrink in 0.3
            // seconds and are destroyed at zero.
            for (int i = looks.Daggers.Count - 1; i >= 0; i--)
            {
                Dagger dagger = looks.Daggers[i];
                if (dagger.Leaving)
                {
                    dagger.Size = Mathf.MoveTowards(dagger.Size, 0f, dt / 0.3f);
                    if (dagger.Size <= 0f || dagger.Model == null)
                    {
                        if (dagger.Model != null)
                        {
                            UnityEngine.Object.Destroy(dagger.Model);
                        }
                        looks.Daggers.RemoveAt(i);
                    }
                }
            }
            // The ring is centered 1.15 units above the character's position.
            Vector3 center = vis.transform.position + Vector3.up * 1.15f;
            float angle = Time.time * DaggerOrbit;
            float spin = Time.time * 360f * DaggerTurns;
            // flip rotates about the forward axis by the signed angle from DaggerEdge to up; roll
            // spins the model around its right axis.
            Quaternion flip = Quaternion.AngleAxis(Vector3.SignedAngle(looks.DaggerEdge, Vector3.up, Vector3.forward), Vector3.forward);
            Quaternion roll = Quaternion.AngleAxis(spin, Vector3.right);
            foreach (Dagger dagger in looks.Daggers)
            {
                if (dagger.Model == null)
                {
                    continue;
                }
                Vector3 outward = Quaternion.Euler(0f, angle + dagger.Offset, 0f) * Vector3.forward;
                // Each dagger faces along the ring's tangent, then spins and flips.
                Quaternion turn = Quaternion.LookRotation(Vector3.Cross(Vector3.up, outward), Vector3.up) * roll * flip;
                float size = DaggerSize * dagger.Size;
                dagger.Model.transform.localScale = Vector3.one * size;
                // Offsets the position by half the scaled tip value along the forward direction
                // after look and roll, so that point of the model, not its pivot, sits on the
                // ring.
                Vector3 tip = turn * (Quaternion.Inverse(flip) * Vector3.forward) * (looks.DaggerTip * 0.5f * size);
                dagger.Model.transform.rotation = turn;
                dagger.Model.transform.position = center + outward * DaggerRadius - tip;
            }
        }
    }
}
