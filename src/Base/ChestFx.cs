/*
 * Plays a short open-and-close animation on a chest, with a burst of gold stars. Send shows the
 * lid open, plays the open effect and starts a coroutine that waits for the chest's deadline in
 * OpenUntil, then restores the game's visual and plays the close effect. Calls made while the
 * chest is still open only push that deadline back. The postfix on UpdateUseVisual keeps the lid
 * open until the deadline, so the game's own refresh cannot close it early.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace RunasDeYggdrasil.Base
{
    static class ChestFx
    {
        const float OpenTime = 0.55f;
        static readonly Dictionary<Container, float> OpenUntil = new Dictionary<Container, float>();

        public static void Send(Container chest)
        {
            if (chest == null) return;
            // A chest already open is not reopened and gets no second coroutine. Only its deadline
            // moves, so two sends 0.3 s apart keep it open until 0.85 s after the first.
            var opening = OpenUntil.TryGetValue(chest, out var until)
                          && Time.time < until;
            OpenUntil[chest] = Time.time + OpenTime;

            if (!opening)
            {
                ShowOpen(chest, true);
                chest.m_openEffects.Create(chest.transform.position, chest.transform.rotation);
                chest.StartCoroutine(CloseLater(chest));
            }
            Sparkles.Emit(chest.transform.position + Vector3.up * 0.7f, chest.transform.rotation);
        }

        static IEnumerator CloseLater(Container chest)
        {
            // Polls every frame instead of waiting a fixed OpenTime, because Send may have moved
            // the deadline. A destroyed chest compares equal to null in Unity, which ends the
            // loop.
            while (chest != null
                   && OpenUntil.TryGetValue(chest, out var until) && Time.time < until)
                yield return null;

            if (chest == null) yield break;
            // The entry is removed before UpdateUseVisual so the postfix no longer forces the lid
            // open and the chest's real state shows.
            OpenUntil.Remove(chest);
            chest.UpdateUseVisual();
            chest.m_closeEffects.Create(chest.transform.position, chest.transform.rotation);
        }

        static void ShowOpen(Container chest, bool open)
        {
            if (chest.m_open != null) chest.m_open.SetActive(open);
            if (chest.m_closed != null) chest.m_closed.SetActive(!open);
        }

        [HarmonyPatch(typeof(Container), nameof(Container.UpdateUseVisual))]
        static class VisualPatch
        {
            static void Postfix(Container __instance)
            {
                if (OpenUntil.TryGetValue(__instance, out var until) && Time.time < until)
                    ShowOpen(__instance, true);
            }
        }
    }

    sealed class Sparkles : MonoBehaviour
    {
        const int Count = 9;
        const float Life = 0.9f;
        static readonly Color Gold = new Color(1f, 0.82f, 0.42f, 1f);

        SpriteRenderer _renderer;
        Vector3 _velocity;
        float _age;
        float _size;
        float _spin;

        public static void Emit(Vector3 center, Quaternion rotation)
        {
            var star = UI.IconPainter.Star();
            for (var i = 0; i < Count; i++)
            {
                var go = new GameObject("RdY_Estrela");
                var spread = rotation * new Vector3(
                    UnityEngine.Random.Range(-0.6f, 0.6f), 0f,
                    UnityEngine.Random.Range(-0.25f, 0.25f));
                go.transform.position = center + spread;

                var p = go.AddComponent<Sparkles>();
                p._renderer = go.AddComponent<SpriteRenderer>();
                p._renderer.sprite = star;
                p._renderer.color = Gold;
                p._size = UnityEngine.Random.Range(0.07f, 0.14f);
                p._velocity = new Vector3(UnityEngine.Random.Range(-0.15f, 0.15f),
                                          UnityEngine.Random.Range(0.6f, 1.1f),
                                          UnityEngine.Random.Range(-0.15f, 0.15f));
                p._spin = UnityEngine.Random.Range(-180f, 180f);
                // A negative age delays each star by up to 0.25 s. Its scale stays zero until
                // LateUpdate brings the age up to zero.
                p._age = -UnityEngine.Random.Range(0f, 0.25f); // parte da abertura
                go.transform.localScale = Vector3.zero;
            }
        }

        void LateUpdate()
        {
            _age += Time.deltaTime;
            if (_age < 0f) return; // ainda na fila da abertura
            // k runs from 0 to 1 over Life. At an age of 0.45 s it is 0.5.
            var k = _age / Life;
            if (k >= 1f) { Destroy(gameObject); return; }

            transform.position += _velocity * Time.deltaTime;
            var cam = Utils.GetMainCamera();
            if (cam != null)
                transform.rotation = cam.transform.rotation
                    * Quaternion.Euler(0f, 0f, _spin * _age);
            // Size is full at k = 0.2 (0.18 s). Alpha fades as 1 − k², so it is 0.75 at k = 0.5.
            var grow = Mathf.Clamp01(k * 5f);
            transform.localScale = Vector3.one * _size * grow;
            var c = _renderer.color;
            c.a = 1f - k * k;
            _renderer.color = c;
        }
    }
}
