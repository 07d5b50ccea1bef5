using HarmonyLib;
using System.Linq;
using UnityEngine;

namespace RunasDeYggdrasil.Base
{
    static class ChestPickup
    {
        const float Interval = 1f;
        const float MinAge = 3f;

        // Longe do jogador, o prefab nem existe localmente e o spawnTime volta
        // a zero quando chega perto de novo.
        const float PlayerRange = 60f;

        static float _next;

        /// <summary>
        /// Zero or less turns pickup off in TickPatch; missing settings fall back to 20.
        /// </summary>
        static float Radius => Plugin.Settings?.RaioColeta?.Value ?? 20f;

        static void Collect(Vector3 around)
        {
            // Iterates a copy, since drops are destroyed during the loop.
            foreach (var drop in ItemDrop.s_instances.ToList())
            {
                if (drop == null || drop.m_nview == null || !drop.m_nview.IsValid()) continue;
                // Only the client that owns a drop moves and destroys it.
                if (!drop.m_nview.IsOwner()) continue;
                // Fresh drops wait 3 s, so something just dropped is not pulled away at once.
                if (Time.time - drop.m_spawnTime < MinAge) continue;

                var p = drop.transform.position;
                if (Vector3.Distance(p, around) > PlayerRange) continue;

                var data = drop.m_itemData;
                if (data?.m_shared == null || data.m_dropPrefab == null) continue;

                Container best = null;
                // Starts at 0 and needs more than the best, so a chest with none of the item and
                // no reservation is never picked; ties keep the first chest found.
                var bestCount = 0f;
                foreach (var c in PlayerBase.ContainersNear(p, Radius))
                {
                    var inv = c.GetInventory();
                    float count = inv.CountItems(data.m_shared.m_name);
                    // Baú vazio com reserva para este item: sem isto ele nunca seria
                    // escolhido.
                    if (count <= 0 && ChestReservations.Wants(inv, data)) count = 0.5f;
                    if (count <= bestCount || !inv.CanAddItem(data)) continue;

                    // Baú aberto por outro jogador: fica de lado e vai no próximo, e a
                    // posse só é tomada um instante antes do AddItem.
                    if (!c.m_nview.IsOwner() && c.IsInUse()) continue;

                    best = c;
                    bestCount = count;
                }
                if (best == null) continue;

                // Ownership is claimed only for the chosen chest, just before adding.
                if (!best.m_nview.IsOwner()) best.m_nview.ClaimOwnership();
                // The drop is destroyed only when AddItem succeeds; otherwise it stays and is
                // retried next tick.
                if (best.GetInventory().AddItem(data.Clone()))
                {
                    // Plays before Destroy because the copy is instanced from the drop's object.
                    FlyingItem.Play(drop.gameObject, drop.transform.position,
                                    best.transform.position + Vector3.up * 0.6f, best);
                    drop.m_nview.Destroy();
                }
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Update))]
        static class TickPatch
        {
            static void Postfix(Player __instance)
            {
                // Only the local player, at most once per second.
                if (__instance != Player.m_localPlayer || Time.time < _next || Radius <= 0f) return;
                _next = Time.time + Interval;
                try { Collect(__instance.transform.position); }
                catch (System.Exception e) { Jotunn.Logger.LogWarning("Coleta dos baús: " + e.Message); }
            }
        }
    }

    // Cópia só visual do item, que voa em arco até o baú girando pelo caminho. O
    // original é destruído no mesmo instante, então nunca existem os dois ao mesmo tempo.
    sealed class FlyingItem : MonoBehaviour
    {
        const float Duration = 0.5f;
        const float Arc = 1.2f;

        Vector3 _from;
        Vector3 _to;
        Vector3 _scale;
        float _time;
        Container _chest;

        public static void Play(GameObject source, Vector3 from, Vector3 to, Container chest, float delay = 0f)
        {
            if (source == null) return;
            // Sem isto, o ZNetView da cópia se iniciaria como um item novo na rede.
            ZNetView.m_forceDisableInit = true;
            GameObject clone;
            // Reset in finally so a failing Instantiate does not leave the flag on for later
            // spawns.
            try { clone = UnityEngine.Object.Instantiate(source, from, source.transform.rotation); }
            finally { ZNetView.m_forceDisableInit = false; }

            // Só o visual: sem colisão, física nem scripts na cópia.
            foreach (var col in clone.GetComponentsInChildren<Collider>(true)) UnityEngine.Object.Destroy(col);
            foreach (var rb in clone.GetComponentsInChildren<Rigidbody>(true)) UnityEngine.Object.Destroy(rb);
            // Components are gathered before FlyingItem is added, so it is not among those
            // removed.
            foreach (var mb in clone.GetComponentsInChildren<MonoBehaviour>(true)) UnityEngine.Object.Destroy(mb);

            var fly = clone.AddComponent<FlyingItem>();
            fly._from = from;
            fly._to = to;
            fly._scale = clone.transform.localScale;
            fly._chest = chest;
            fly._time = -delay;
            // With a delay the copy stays invisible until Update starts moving it.
            if (delay > 0f) clone.transform.localScale = Vector3.zero;
        }

        void Update()
        {
            _time += Time.deltaTime;
            if (_time < 0f) return;
            var k = Mathf.Clamp01(_time / Duration);
            var s = k * k * (3f - 2f * k); // ease in/out
            // Smoothstep: k 0.25 gives s about 0.16. The sine lifts the path up to 1.2 above the
            // line at k 0.5.
            transform.position = Vector3.Lerp(_from, _to, s) + Vector3.up * Mathf.Sin(k * Mathf.PI) * Arc;
            // Shrinks to 15% of its size on arrival.
            transform.localScale = _scale * Mathf.Lerp(1f, 0.15f, s);
            transform.Rotate(Vector3.up, 360f * Time.deltaTime, Space.World);

            if (k < 1f) return;
            // Chegou: efeito de fechar o baú.
            if (_chest != null)
                _chest.m_closeEffects.Create(_chest.transform.position, _chest.transform.rotation);
            Destroy(gameObject);
        }
    }
}
