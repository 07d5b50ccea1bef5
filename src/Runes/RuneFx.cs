/*
 * Plays the rune attacks' visual and sound effects on every client and builds a few purely local
 * effects. Public entry points such as Play, Flight, OnTarget, ShadowCopy, GoldenSpear and Flip
 * pack their arguments into a ZPackage and send it over routed RPCs. Those RPCs are registered in
 * a postfix on Game.Start, and each Receive method reads the fields back in the same order before
 * calling a Render method. Render methods build throwaway GameObjects with particles, lights, line
 * renderers and sound clips synthesized in code. Each timed effect is driven by FxLife, which
 * calls Tick every frame and Done at the end. Shared static caches hold materials, clips,
 * textures, the mixer group, the shard mesh and the per-target aura, bleeding and crystal
 * registries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.Audio;

namespace RunasDeYggdrasil.Runes
{
    /// <summary>
    /// Feedback visual dos ataques das runas: a animação é feita à parte em cada cliente,
    /// na hora em que o projétil, o círculo ou o montículo de cristal aparece -- isso vale
    /// o mesmo se ele foi lançado pelo seu próprio cliente ou pelo de outro jogador.
    /// </summary>
    internal static class RuneFx
    {
        /// <summary>
        /// RPC names shared by registration and invocation; every peer must use the same strings.
        /// Rpc also names the template material built in Mat.
        /// </summary>
        private const string Rpc = "RdY_Fx";
        private const string RpcOn = "RdY_FxAlvo";
        private const string RpcFlight = "RdY_FxVoo";
        private const string RpcShadow = "RdY_FxSombra";
        private const string RpcSpear = "RdY_FxLanca";
        private const string RpcFlip = "RdY_FxGiro";

        /// <summary>
        /// Harmony postfix on Game.Start, so the handlers exist once a game session starts. If
        /// ZRoutedRpc.instance is still null at that moment, the null-conditional calls register
        /// nothing and the Receive methods will never run.
        /// </summary>
        [HarmonyPatch(typeof(Game), "Start")]
        private static class RegisterPatch
        {
            private static void Postfix()
            {
                // Each name is paired with the Receive method that reads the package its sender
                // writes; the read order in each pair must match the write order exactly.
                ZRoutedRpc.instance?.Register<ZPackage>(Rpc, Receive);
                ZRoutedRpc.instance?.Register<ZPackage>(RpcOn, ReceiveOn);
                ZRoutedRpc.instance?.Register<ZPackage>(RpcFlight, ReceiveFlight);
                ZRoutedRpc.instance?.Register<ZPackage>(RpcShadow, ReceiveShadow);
                ZRoutedRpc.instance?.Register<ZPackage>(RpcSpear, ReceiveSpear);
                ZRoutedRpc.instance?.Register<ZPackage>(RpcFlip, ReceiveFlip);
            }
        }

        /// <summary>
        /// Kind travels as an int in the package and is cast back on arrival, so member numbers
        /// must stay identical on all peers. The inline notes say which of a, b and value each kind
        /// reads; any field not listed is ignored by Render.
        /// </summary>
        public enum Kind
        {
            Lightning = 1, // a = onde cai (o raio ja vem do céu)
            Chain = 2, // a = de, b = para
            Fireball = 3, // a = onde cai
            Crystal = 4, // a = base, b.x = altura, b.y = largura, value = duração
            Shatter = 5, // a = centro do cristal
            Flames = 6, // a = origem, b = direção
            Blood = 7, // a = onde espirra
            Sparks = 8, // a = ponto, b = direção
            Tremor = 9, // a = centro, value = diâmetro do anel
            Klang = 10, // a = ponto, b = direção
            Howl = 11, // a = ponto
            Mist = 12, // a = centro, value = duração
            SilverSmoke = 13, // a = ponto
            Screech = 14, // a = ponto
            ShadowSmoke = 15, // a = ponto
            Leap = 16, // a = onde salta
        }

        /// <summary>
        /// Written as an int by Flight and cast back in ReceiveFlight, so its member order is part
        /// of the wire format.
        /// </summary>
        public enum FlightStyle { HeadFirst, Tumble, Upright }

        /// <summary>
        /// Template material created lazily by Mat; callers always get a fresh clone of it, never
        /// this instance.
        /// </summary>
        private static Material _material;
        /// <summary>
        /// Synthesized clips, each built on first use through the "_x ?? (_x = Build())" pattern
        /// and then reused by every later effect.
        /// </summary>
        private static AudioClip _thunder, _boom, _crack, _klang, _whoosh, _howl, _hiss, _screech;
        /// <summary>
        /// Three whisper variants, built together on the first Eyes call.
        /// </summary>
        private static AudioClip[] _whispers;
        private static Texture2D _softDot;
        private static AudioMixerGroup _sfx;
        /// <summary>
        /// Separate flag so that a null mixer group is looked up only once and not retried on every
        /// sound.
        /// </summary>
        private static bool _sfxSearched;
        /// <summary>
        /// The single reach ring reused by every Ring call; _ringLine is its LineRenderer.
        /// </summary>
        private static GameObject _ring;
        private static LineRenderer _ringLine;

        /// <summary>
        /// Broadcasts a one-shot effect; when no routed RPC exists, such as outside a networked
        /// session, it renders directly on this client instead.
        /// </summary>
        public static void Play(Kind kind, Vector3 a, Vector3 b, float value = 0f)
        {
            if (ZRoutedRpc.instance == null)
            {
                Render(kind, a, b, value);
                return;
            }
            // Field order is int kind, vector a, vector b, float value, which Receive reads back
            // in the same order.
            var pkg = new ZPackage();
            pkg.Write((int)kind);
            pkg.Write(a);
            pkg.Write(b);
            pkg.Write(value);
            // Nothing is drawn locally on this path, so the caster's own view relies on the routed
            // call also reaching its own Receive.
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, Rpc, pkg);
        }

        /// <summary>
        /// Fields are read outside the try block, so a malformed package throws here. Only
        /// rendering errors are caught and logged, which keeps one broken effect from escaping the
        /// RPC handler.
        /// </summary>
        private static void Receive(long sender, ZPackage pkg)
        {
            var kind = (Kind)pkg.ReadInt();
            var a = pkg.ReadVector3();
            var b = pkg.ReadVector3();
            var value = pkg.ReadSingle();
            try { Render(kind, a, b, value); }
            catch (Exception e) { Jotunn.Logger.LogWarning($"Efeito visual {kind}: {e.Message}"); }
        }

        /// <summary>Um item do jogo voando do lançador até o alvo: de ponta, girando ou em pé,
        /// com um arco opcional.</summary>
        public static void Flight(string prefab, Vector3 from, Vector3 to, float seconds, FlightStyle style,
            float arc = 0f, bool whoosh = false)
        {
            // An empty prefab name is dropped before sending, so receivers never look up an empty
            // item.
            if (string.IsNullOrEmpty(prefab))
                return;
            if (ZRoutedRpc.instance == null)
            {
                RenderFlight(prefab, from, to, seconds, style, arc, whoosh);
                return;
            }
            // Wire order is string, from, to, seconds, style as an int, arc, whoosh; ReceiveFlight
            // mirrors it.
            var pkg = new ZPackage();
            pkg.Write(prefab);
            pkg.Write(from);
            pkg.Write(to);
            pkg.Write(seconds);
            pkg.Write((int)style);
            pkg.Write(arc);
            pkg.Write(whoosh);
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, RpcFlight, pkg);
        }

        private static void ReceiveFlight(long sender, ZPackage pkg)
        {
            var prefab = pkg.ReadString();
            var from = pkg.ReadVector3();
            var to = pkg.ReadVector3();
            var seconds = pkg.ReadSingle();
            var style = (FlightStyle)pkg.ReadInt();
            var arc = pkg.ReadSingle();
            var whoosh = pkg.ReadBool();
            try { RenderFlight(prefab, from, to, seconds, style, arc, whoosh); }
            catch (Exception e) { Jotunn.Logger.LogWarning($"Arma voando: {e.Message}"); }
        }

        /// <summary>
        /// Spawns a copy of the item's attach model at from and moves it to to over the given
        /// seconds. The copy carries a cold point light and an optional whoosh sound.
        /// </summary>
        private static void RenderFlight(string prefab, Vector3 from, Vector3 to, float seconds,
            FlightStyle style, float arc, bool whoosh)
        {
            // A Null graphics device means a headless process such as a dedicated server, where
            // nothing is drawn. ObjectDB is needed to resolve the prefab name.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null || ObjectDB.instance == null)
                return;
            var tool = ObjectDB.instance.GetItemPrefab(prefab);
            // Only items with an "attach" child can fly; any other name shows nothing and raises
            // no error.
            var attach = tool != null ? tool.transform.Find("attach") : null;
            if (attach == null)
                return;

            GameObject model;
            ZNetView.m_forceDisableInit = true; // senão ele se registra na rede e o jogo passa a dirigí-lo
            // The finally block resets the static flag even if Instantiate throws. Otherwise later
            // spawns elsewhere would also skip network init.
            try { model = UnityEngine.Object.Instantiate(attach.gameObject, from, Quaternion.identity); }
            finally { ZNetView.m_forceDisableInit = false; }
            model.name = "RdY_ArmaVoando";
            // Colliders and rigidbodies are removed so the flying copy neither pushes anything nor
            // falls under physics. Destroy is deferred to the end of the frame, before physics
            // would act on the next step.
            foreach (var col in model.GetComponentsInChildren<Collider>(true))
                UnityEngine.Object.Destroy(col);
            foreach (var rb in model.GetComponentsInChildren<Rigidbody>(true))
                UnityEngine.Object.Destroy(rb);

            // Falls back to +Z when from and to coincide. side is the horizontal perpendicular
            // used for tumbling and for the sideways arc; a vertical flight gives a zero cross
            // product, so +X is used instead.
            var dir = (to - from).sqrMagnitude > 0.001f ? (to - from).normalized : Vector3.forward;
            var side = Vector3.Cross(dir, Vector3.up).normalized;
            if (side.sqrMagnitude < 0.01f)
                side = Vector3.right;
            // headFirst turns the item's striking end onto the flight direction, and upright turns
            // it to point up.
            var head = HeadDirection(model);
            var headFirst = Quaternion.FromToRotation(head, dir);
            var upright = Quaternion.FromToRotation(head, Vector3.up);

            // The sound is attached to the model itself, so it travels with the item and is
            // destroyed with it.
            if (whoosh)
                SoundOn(model, _whoosh ?? (_whoosh = Whoosh()), 0.9f);
            var light = model.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(0.75f, 0.85f, 1f);
            light.range = 3f;
            light.intensity = 1.2f;
            light.shadows = LightShadows.None;

            // The 0.05 s floor makes zero or negative durations still finish quickly. When
            // progress reaches 1, FxLife destroys the model along with its light and audio.
            var fx = model.AddComponent<FxLife>();
            fx.Life = Mathf.Max(0.05f, seconds);
            fx.Tick = t =>
            {
                // arcNow = sin(t·π)·arc is 0 at both ends and peaks at t = 0.5. With arc 2 at
                // mid-flight, Upright rises 2 m straight up, while the other styles shift 2 m
                // sideways and rise 0.8 m. A negative arc swings to the other side, but the height
                // stays positive through Abs.
                var arcNow = Mathf.Sin(t * Mathf.PI) * arc;
                model.transform.position = style == FlightStyle.Upright
                    ? Vector3.Lerp(from, to, t) + Vector3.up * Mathf.Abs(arcNow) // o globo segue subindo e descendo
                    : Vector3.Lerp(from, to, t) + side * arcNow + Vector3.up * Mathf.Abs(arcNow) * 0.4f;
                // For Tumble the angle is t·Life·1440, that is elapsed seconds times 1440°. A 0.5
                // s flight therefore spins 720°, about side, applied on top of the head-first
                // pose.
                model.transform.rotation = style == FlightStyle.Tumble
                    ? Quaternion.AngleAxis(t * fx.Life * 1440f, side) * headFirst // quatro voltas por segundo
                    : style == FlightStyle.Upright ? upright : headFirst;
            };
        }

        /// <summary>O lado do item que corta/bate: o canto das caixas dos renderers mais distante
        /// do ponto de apoio (para a frente, se não houver nenhum).</summary>
        private static Vector3 HeadDirection(GameObject model)
        {
            // Scans the 8 corners of each renderer's world-space bounds and keeps the one farthest
            // from the model's pivot. Bits 0, 1 and 2 of i choose min or max on x, y and z.
            // Because the bounds are in world space, the result only matches the model's local
            // frame when the model has identity rotation, which is how both callers spawn it.
            var origin = model.transform.position;
            var best = Vector3.forward;
            float bestDist = 0f;
            foreach (var renderer in model.GetComponentsInChildren<Renderer>())
            {
                var b = renderer.bounds;
                for (var i = 0; i < 8; i++)
                {
                    var corner = new Vector3(
                        (i & 1) == 0 ? b.min.x : b.max.x,
                        (i & 2) == 0 ? b.min.y : b.max.y,
                        (i & 4) == 0 ? b.min.z : b.max.z);
                    var d = (corner - origin).sqrMagnitude;
                    // Strictly greater, so among equally distant corners the first one found wins.
                    if (d > bestDist)
                    {
                        bestDist = d;
                        best = corner - origin;
                    }
                }
            }
            // With no renderers, or with every corner at the pivot, the result is +Z.
            return best.sqrMagnitude > 0.000001f ? best.normalized : Vector3.forward;
        }

        // --- OS EFEITOS PRESOS NO ALVO ---------------------------------------------------------
        /// <summary>Os efeitos que seguem um alvo: o sangramento (pedido de novo, o tempo é
        /// estendido) e a aura de cura (um anel de brasas que acompanha o alvo).</summary>
        public enum TargetFx { Bleeding, HealAura }

        /// <summary>
        /// The target travels as its ZDOID rather than as an object reference, so each peer
        /// resolves its own local instance. A null target sends nothing.
        /// </summary>
        public static void OnTarget(TargetFx kind, Character target, float seconds)
        {
            if (target == null)
                return;
            if (ZRoutedRpc.instance == null)
            {
                RenderOn(kind, target.gameObject, seconds);
                return;
            }
            var pkg = new ZPackage();
            pkg.Write((int)kind);
            pkg.Write(target.GetZDOID());
            pkg.Write(seconds);
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, RpcOn, pkg);
        }

        public static void Bleeding(Character target, float seconds) => OnTarget(TargetFx.Bleeding, target, seconds);

        /// <summary>
        /// All fields are read first so the package is fully consumed even when the effect is
        /// skipped. If this client has no instance for the id, nothing is shown.
        /// </summary>
        private static void ReceiveOn(long sender, ZPackage pkg)
        {
            var kind = (TargetFx)pkg.ReadInt();
            var id = pkg.ReadZDOID();
            var seconds = pkg.ReadSingle();
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null || ZNetScene.instance == null)
                return;
            var target = ZNetScene.instance.FindInstance(id);
            if (target == null)
                return;
            try { RenderOn(kind, target, seconds); }
            catch (Exception e) { Jotunn.Logger.LogWarning($"Efeito {kind}: {e.Message}"); }
        }

        /// <summary>
        /// One heal aura per target GameObject. Done removes the entry; the "existing != null" test
        /// in RenderOn also treats an FxLife that Unity has already destroyed as absent, and the
        /// new aura overwrites that stale entry.
        /// </summary>
        private static readonly Dictionary<GameObject, FxLife> Auras = new Dictionary<GameObject, FxLife>();

        /// <summary>
        /// Bleeding is handled separately. A repeated heal aura extends the running one instead of
        /// stacking a second ring. Extend sets Life = max(Life, elapsed + seconds), so a 10 s aura
        /// asked again at 7 s for 5 s ends at 12 s.
        /// </summary>
        private static void RenderOn(TargetFx kind, GameObject target, float seconds)
        {
            if (kind == TargetFx.Bleeding)
            {
                RenderBleeding(target, seconds);
                return;
            }
            if (Auras.TryGetValue(target, out var existing) && existing != null)
            {
                existing.Extend(seconds);
                return;
            }
            // The aura is a child of the target, so it is destroyed with the target even if Done
            // never runs.
            var aura = HealRing(target);
            var life = aura.AddComponent<FxLife>();
            life.Life = seconds;
            life.Done = () => Auras.Remove(target);
            Auras[target] = life;
        }

        /// <summary>Nas pernas, um anel de brasas que sobe ao redor seguindo o corpo (o helper é
        /// relativo ao alvo, então se move junto).</summary>
        private static GameObject HealRing(GameObject target)
        {
            // Built while inactive so the particle system cannot start before it is configured. It
            // is activated and played at the end.
            var root = new GameObject("RdY_AuraKvasir");
            root.SetActive(false);
            root.transform.SetParent(target.transform, false);
            root.transform.localPosition = Vector3.up * 0.15f;
            var ps = root.AddComponent<ParticleSystem>();
            // Clears anything AddComponent may have started, so the system begins empty when Play
            // is called.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.playOnAwake = false;
            main.loop = true;
            // Local simulation keeps live particles moving with the target instead of trailing
            // behind it.
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.8f, 1.4f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.2f, 0.6f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.08f, 0.16f);
            main.startColor = new Color(3f, 1.4f, 0.8f);
            main.gravityModifier = -0.15f;
            main.maxParticles = 400;
            var emission = ps.emission;
            emission.rateOverTime = 140f;
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            // radiusThickness 0.03 emits only from the outer 3% of the 10 m radius, between 9.7
            // and 10 m. The 90° X rotation lays the circle flat on the ground.
            shape.radius = 10f;
            shape.radiusThickness = 0.03f;
            shape.rotation = new Vector3(90f, 0f, 0f);
            var colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            var gradient = new Gradient();
            // Alpha fades in over the first 20% of each particle's life and out to zero at its
            // end.
            gradient.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.2f), new GradientAlphaKey(0f, 1f) });
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(gradient);
            var renderer = ps.GetComponent<ParticleSystemRenderer>();
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.sharedMaterial = Mat(Color.white);
            var light = root.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(1f, 0.55f, 0.35f);
            light.range = 6f;
            light.intensity = 1.2f;
            light.shadows = LightShadows.None;
            root.SetActive(true);
            ps.Play();
            return root;
        }

        /// <summary>
        /// A ground fog at at, with radius set by the caller, that emits for duration seconds. The
        /// object lives 4 s longer so the last particles, which live up to 4 s, can fade before it
        /// is destroyed.
        /// </summary>
        private static void Mist(Vector3 at, float radius, float duration)
        {
            var root = new GameObject("RdY_Neblina");
            root.SetActive(false);
            root.transform.position = at + Vector3.up * 0.3f;
            var ps = root.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.playOnAwake = false;
            main.loop = true;
            main.duration = duration;
            // World simulation keeps the fog where it was spawned.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(2.5f, 4f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0f, 0.25f);
            main.startSize = new ParticleSystem.MinMaxCurve(1.6f, 3.2f);
            main.startColor = new Color(0.02f, 0.02f, 0.03f, 0.55f);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, 2f * Mathf.PI);
            main.maxParticles = 300;
            var emission = ps.emission;
            emission.rateOverTime = 45f;
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = radius;
            shape.rotation = new Vector3(90f, 0f, 0f);
            var colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            var gradient = new Gradient();
            gradient.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.3f), new GradientAlphaKey(0f, 1f) });
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(gradient);
            var renderer = ps.GetComponent<ParticleSystemRenderer>();
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.sharedMaterial = Mat(Color.white);
            // Mat returned a fresh clone, so setting the texture here affects only this fog.
            renderer.sharedMaterial.mainTexture = SoftDot(); // os círculos quadrados da textura são removidos
            var light = root.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(0.35f, 0.25f, 0.55f);
            // The light reaches past the fog: radius 5 gives range 8.
            light.range = radius * 1.6f;
            light.intensity = 0.8f;
            light.shadows = LightShadows.None;
            root.SetActive(true);
            ps.Play();
            Sound(at, _hiss ?? (_hiss = Hiss()), 0.6f);

            // With duration 6, Life is 10. Tick first sees t·Life > 6 at t ≈ 0.6 and switches
            // emission off, then the remaining particles fade during the last 4 s.
            var life = root.AddComponent<FxLife>();
            life.Life = duration + 4f;
            life.Tick = t =>
            {
                if (t * life.Life > duration)
                {
                    var emitter = ps.emission;
                    emitter.enabled = false;
                }
            };
        }

        /// <summary>
        /// Builds a 64×64 white texture whose alpha falls off as (1 − d)³, where d is the distance
        /// from the centre divided by 32. A pixel 16 px from the centre gets d = 0.5 and alpha
        /// 0.125; pixels at or past 32 px get 0. The texture is cached after the first call.
        /// </summary>
        private static Texture2D SoftDot()
        {
            if (_softDot != null)
                return _softDot;
            var dot = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            // Clamp stops the sampler from wrapping to the opposite edge, so the dot's rim stays
            // clear.
            dot.wrapMode = TextureWrapMode.Clamp;
            _softDot = dot;
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(32f, 32f)) / 32f;
                    float a = Mathf.Clamp01(1f - d);
                    _softDot.SetPixel(x, y, new Color(1f, 1f, 1f, a * a * a));
                }
            _softDot.Apply();
            return _softDot;
        }

        // --- A CÓPIA SOMBRIA ---------------------------------------------------------------
        public static void ShadowCopy(Player player, Vector3 behind, Vector3 target)
        {
            // Sends the player's ZDOID plus the spawn point and the point the copy faces. A null
            // player sends nothing.
            if (player == null)
                return;
            if (ZRoutedRpc.instance == null)
            {
                RenderShadow(player.gameObject, behind, target);
                return;
            }
            var pkg = new ZPackage();
            pkg.Write(player.GetZDOID());
            pkg.Write(behind);
            pkg.Write(target);
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, RpcShadow, pkg);
        }

        /// <summary>
        /// Reads every field before the headless check and before resolving the player on this
        /// client.
        /// </summary>
        private static void ReceiveShadow(long sender, ZPackage pkg)
        {
            var id = pkg.ReadZDOID();
            var behind = pkg.ReadVector3();
            var target = pkg.ReadVector3();
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null || ZNetScene.instance == null)
                return;
            var player = ZNetScene.instance.FindInstance(id);
            if (player == null)
                return;
            try { RenderShadow(player, behind, target); }
            catch (Exception e) { Jotunn.Logger.LogWarning($"Cópia sombria: {e.Message}"); }
        }

        /// <summary>
        /// Clones the player's "Visual" hierarchy into a translucent green double. It lunges toward
        /// the target, turns to face the player, plays a bow and then a kneel emote, and vanishes
        /// in smoke once the kneel ends.
        /// </summary>
        private static void RenderShadow(GameObject player, Vector3 behind, Vector3 target)
        {
            var visual = player.transform.Find("Visual");
            if (visual == null)
                return;
            // The root stays inactive while the clone is stripped, so the cloned scripts never run
            // on this copy.
            var root = new GameObject("RdY_Sombra");
            root.SetActive(false);
            var born = UnityEngine.Object.Instantiate(visual.gameObject, root.transform, false);
            born.transform.localPosition = Vector3.zero;
            born.transform.localRotation = Quaternion.identity;
            // DestroyImmediate rather than Destroy, so the scripts, colliders and rigidbodies are
            // gone before the root is activated in this same frame. Animator is not a
            // MonoBehaviour, so it survives this loop.
            foreach (var comp in born.GetComponentsInChildren<MonoBehaviour>(true))
                UnityEngine.Object.DestroyImmediate(comp);
            foreach (var col in born.GetComponentsInChildren<Collider>(true))
                UnityEngine.Object.DestroyImmediate(col);
            foreach (var rb in born.GetComponentsInChildren<Rigidbody>(true))
                UnityEngine.Object.DestroyImmediate(rb);
            foreach (var renderer in born.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer is ParticleSystemRenderer)
                {
                    renderer.enabled = false; // sem as tochas e as labaredas do original
                    continue;
                }
                // sharedMaterials returns an array, so each slot is replaced with its own green
                // clone and the array is assigned back. The original main texture is kept, which
                // leaves the outfit's pattern visible.
                var mats = renderer.sharedMaterials;
                for (var i = 0; i < mats.Length; i++)
                {
                    var mat = Mat(new Color(0.12f, 0.45f, 0.16f, 0.55f));
                    if (mats[i] != null && mats[i].mainTexture != null)
                        mat.mainTexture = mats[i].mainTexture;
                    mats[i] = mat;
                }
                renderer.sharedMaterials = mats;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            var animator = born.GetComponentInChildren<Animator>(true); // a cópia se apressa na direção do alvo
            // Only the horizontal part of the direction is used, so the copy never tilts. If the
            // target sits directly above or below, the copy faces +Z.
            var toward = Vector3.ProjectOnPlane(target - behind, Vector3.up);
            var facing = Quaternion.LookRotation(toward.sqrMagnitude > 0.01f ? toward.normalized : Vector3.forward);
            root.transform.SetPositionAndRotation(behind, facing);
            // The lunge end point is 0.9 m ahead along the chosen facing.
            var lunge = behind + facing * Vector3.forward * 0.9f;
            root.SetActive(true);

            Smoke(behind + Vector3.up, new Color(0.02f, 0.02f, 0.02f, 0.85f));
            Flash(behind + Vector3.up, new Color(0.6f, 1f, 0.2f), 4f, 6f, 0.3f);

            // State kept by the Tick closure. The timeline uses its own elapsed time, and the -1
            // values mean "not known yet".
            float elapsed = 0f;
            const float BowAt = 0.5f;
            float kneelAt = -1f;
            float bowLength = -1f;
            float kneelLength = -1f;
            int idleState = 0;
            var bowed = false;
            var knelt = false;
            var fx = root.AddComponent<FxLife>();
            fx.Life = 12f;
            fx.Tick = t =>
            {
                elapsed += Time.deltaTime;
                var u = elapsed;
                // p01 goes from 0 at 0.1 s to 1 at 0.35 s. The ease 1 − (1 − p)² makes it fast
                // first: at u = 0.2, p = 0.4 and the copy has covered 64% of the lunge.
                var p01 = Mathf.Clamp01((u - 0.1f) / 0.25f);
                root.transform.position = Vector3.Lerp(behind, lunge, 1f - (1f - p01) * (1f - p01)); // ease-out
                // For the first 0.4 s only the lunge runs; turning and emotes start afterwards.
                if (u < 0.4f)
                    return;
                // player can be destroyed meanwhile, and Unity's null check then skips turning.
                // The Slerp factor deltaTime·8 gives a smooth turn instead of a snap.
                if (player != null) // não para de olhar para o saltador
                {
                    var look = Vector3.ProjectOnPlane(player.transform.position - root.transform.position, Vector3.up);
                    if (look.sqrMagnitude > 0.01f)
                        root.transform.rotation = Quaternion.Slerp(root.transform.rotation,
                            Quaternion.LookRotation(look.normalized), Time.deltaTime * 8f);
                }
                // The current state hash is stored before firing the trigger, so AnimationLength
                // can tell when the animator has left that state.
                if (!bowed && u >= BowAt)
                {
                    bowed = true;
                    idleState = animator != null ? animator.GetCurrentAnimatorStateInfo(0).fullPathHash : 0;
                    animator?.SetTrigger("emote_bow");
                }
                // Polled every frame until a length is known. The kneel starts 0.3 s after the bow
                // ends: a 2 s bow gives kneelAt = 2.8 s.
                if (bowed && bowLength < 0f)
                {
                    bowLength = AnimationLength(animator, idleState, u - BowAt);
                    if (bowLength > 0f)
                        kneelAt = BowAt + bowLength + 0.3f;
                }
                if (!knelt && kneelAt > 0f && u >= kneelAt)
                {
                    knelt = true;
                    idleState = animator != null ? animator.GetCurrentAnimatorStateInfo(0).fullPathHash : 0;
                    animator?.SetTrigger("emote_kneel");
                }
                // Once the kneel length is known, Life is shortened to end 0.3 s after the kneel.
                // For example 2.8 + 3 + 0.3 = 6.1 s. The initial 12 s only acts as a cap when a
                // length never arrives.
                if (knelt && kneelLength < 0f)
                {
                    kneelLength = AnimationLength(animator, idleState, u - kneelAt);
                    if (kneelLength > 0f)
                        fx.Life = kneelAt + kneelLength + 0.3f;
                }
            };
            // The exit puff is placed at the copy's final, lunged position, 1 m up.
            fx.Done = () =>
            {
                var at = root.transform.position + Vector3.up;
                Smoke(at, new Color(0.02f, 0.02f, 0.02f, 0.85f));
                Flash(at, new Color(0.6f, 1f, 0.2f), 5f, 7f, 0.5f);
            };
        }

        /// <summary>A duração da animação que o emote acabou de tocar; -1 enquanto o animador
        /// ainda está no estado anterior (espera); 1,5s sem animador ou se nada mudar depois
        /// de 0,6s.</summary>
        private static float AnimationLength(Animator animator, int previousState, float sinceTrigger)
        {
            // Without an animator it returns a fixed 1.5 s. During a transition it reads the
            // incoming state, because the current one is still the old pose.
            if (animator == null)
                return 1.5f;
            var info = animator.IsInTransition(0) ? animator.GetNextAnimatorStateInfo(0) : animator.GetCurrentAnimatorStateInfo(0);
            // Accepted only once the state differs from the recorded one and lasts 0.2 to 8 s. The
            // length is divided by the animator speed, floored at 0.1, so a 3 s clip at speed 2
            // counts as 1.5 s.
            if (info.fullPathHash != previousState && info.length > 0.2f && info.length < 8f)
                return info.length / Mathf.Max(0.1f, animator.speed);
            // Keeps reporting -1, meaning wait, for 0.6 s after the trigger, then gives up with
            // 1.5 s.
            return sinceTrigger > 0.6f ? 1.5f : -1f;
        }

        /// <summary>Um mesh estático do prefab original, posicionado pela transformação dele.</summary>
        private static void AddPart(Transform root, Mesh mesh, Matrix4x4 local, Material material)
        {
            // Splits the matrix into its translation column 3, its rotation and its lossy scale,
            // and applies them as local values under root.
            var part = new GameObject("Parte", typeof(MeshFilter), typeof(MeshRenderer));
            part.transform.SetParent(root, false);
            part.transform.localPosition = local.GetColumn(3);
            part.transform.localRotation = local.rotation;
            part.transform.localScale = local.lossyScale;
            part.GetComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = part.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        /// <summary>Nuvem de fumaça que se expande e se dissipa.</summary>
        private static void Smoke(Vector3 at, Color color)
        {
            // A one-shot burst of 28 particles at time zero, with no continuous emission. The
            // object is destroyed after 2 s, which outlasts the 1.2 s maximum lifetime.
            var root = new GameObject("RdY_Fumaca");
            root.SetActive(false);
            root.transform.position = at;
            var ps = root.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.playOnAwake = false;
            main.loop = false;
            main.duration = 0.2f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.6f, 1.2f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.5f, 2f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.6f, 1.3f);
            main.startColor = color;
            // The negative gravity makes the cloud drift upward as it fades.
            main.gravityModifier = -0.1f;
            var emission = ps.emission;
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)28) });
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.5f;
            var colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            var gradient = new Gradient();
            gradient.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(gradient);
            var renderer = ps.GetComponent<ParticleSystemRenderer>();
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.sharedMaterial = Mat(Color.white);
            renderer.sharedMaterial.mainTexture = SoftDot(); // os círculos quadrados da textura são removidos
            root.SetActive(true);
            ps.Play();
            UnityEngine.Object.Destroy(root, 2f);
        }

        // --- O SANGRAMENTO -------------------------------------------------------------------
        private static readonly Dictionary<GameObject, FxLife> Drips = new Dictionary<GameObject, FxLife>();

        private static void RenderBleeding(GameObject target, float seconds)
        {
            // A repeated bleed on the same target extends the current one instead of adding more
            // drips.
            if (Drips.TryGetValue(target, out var existing) && existing != null)
            {
                existing.Extend(seconds);
                return;
            }
            // O efeito de molhado do próprio jogo, recolorido de vermelho, preso ao alvo.
            GameObject drip = null;
            var wet = WetEffect();
            if (wet != null)
            {
                // The recoloured effect is spawned as a child of the target with network init
                // disabled. The finally block restores the flag even if Instantiate throws.
                ZNetView.m_forceDisableInit = true;
                try { drip = UnityEngine.Object.Instantiate(wet, target.transform.position, target.transform.rotation, target.transform); }
                finally { ZNetView.m_forceDisableInit = false; }
                drip.name = "RdY_Sangue";
                foreach (var ps in drip.GetComponentsInChildren<ParticleSystem>(true))
                {
                    var main = ps.main;
                    // Both the particle start colour and a cloned material are tinted red. Cloning
                    // keeps the game's shared wet material from turning red everywhere else.
                    main.startColor = new Color(0.55f, 0.02f, 0.02f, 1f);
                    var r = ps.GetComponent<ParticleSystemRenderer>();
                    if (r != null && r.sharedMaterial != null)
                    {
                        var mat = new Material(r.sharedMaterial);
                        // Tries each common colour property name that the shader has, keeping that
                        // property's existing alpha.
                        foreach (var key in new[] { "_Color", "_TintColor", "_BaseColor" })
                            if (mat.HasProperty(key))
                                mat.SetColor(key, new Color(0.6f, 0.03f, 0.03f, mat.GetColor(key).a));
                        r.sharedMaterial = mat;
                    }
                }
                // The net view and transform sync are removed, so the copy is only a local child
                // of the target and not a networked object.
                foreach (var comp in drip.GetComponentsInChildren<Component>(true)) // o efeito é feito para ficar esperando no mundo
                    if (comp is ZNetView || comp is ZSyncTransform)
                        UnityEngine.Object.Destroy(comp);
            }
            // When the game's wet effect is missing, the procedural drips from Drops are used
            // instead.
            if (drip == null)
                drip = Drops(target);
            // The FxLife sits on the drip object, so when it ends it destroys only the drip and
            // not the target.
            var life = drip.AddComponent<FxLife>();
            life.Life = seconds;
            life.Done = () => Drips.Remove(target);
            Drips[target] = life;
        }

        private static GameObject _wetEffect;

        /// <summary>O efeito de molhado do jogo (o primeiro prefab dele com partículas), para ser
        /// recolorido; sem ele, as gotas próprias são o plano B.</summary>
        private static GameObject WetEffect()
        {
            // The search runs once per process, and a null result is cached like a found one. It
            // takes the first start-effect prefab of the wet status effect that has a
            // ParticleSystem anywhere in its hierarchy.
            if (_wetSearched)
                return _wetEffect;
            _wetSearched = true;
            var status = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(SEMan.s_statusEffectWet) : null;
            var effects = status != null ? status.m_startEffects?.m_effectPrefabs : null;
            if (effects != null)
                foreach (var entry in effects)
                {
                    var prefab = entry?.m_prefab;
                    if (prefab != null && prefab.GetComponentInChildren<ParticleSystem>(true) != null)
                    {
                        _wetEffect = prefab; // o que tem partículas
                        break;
                    }
                }
            Jotunn.Logger.LogInfo(_wetEffect != null
                ? $"Sangramento: usando o efeito {_wetEffect.name} recolorido."
                : "Sangramento: efeito de molhado não encontrado; gotas próprias.");
            return _wetEffect;
        }
        /// <summary>
        /// Set after the first search so later calls return the cached prefab without searching
        /// again.
        /// </summary>
        private static bool _wetSearched;

        private static GameObject Drops(GameObject target)
        {
            // Size comes from the target's collider bounds, or 1.8 m by 0.8 m without one. Width
            // takes the larger horizontal side.
            var col = target.GetComponent<Collider>();
            var height = col != null ? col.bounds.size.y : 1.8f;
            var width = col != null ? Mathf.Max(col.bounds.size.x, col.bounds.size.z) : 0.8f;
            var root = new GameObject("RdY_Sangue");
            root.SetActive(false);
            root.transform.SetParent(target.transform, false);
            // The emitter sits at 60% of the body height, so drops start around the torso.
            root.transform.localPosition = Vector3.up * height * 0.6f;
            var ps = root.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.playOnAwake = false;
            main.loop = true;
            // World simulation leaves the drops behind as the target moves, while the emitter
            // itself follows as a child.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 0.9f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0f, 0.3f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.03f, 0.06f);
            // Gravity 1.5 and Stretch rendering turn the small particles into falling streaks.
            main.gravityModifier = 1.5f;
            main.startColor = new Color(0.55f, 0.02f, 0.02f);
            main.maxParticles = 120;
            var emission = ps.emission;
            emission.rateOverTime = 18f + 10f * height; // uns 36 de 1,80m, 58 de 4m
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = new Vector3(width * 0.6f, height * 0.6f, width * 0.6f); // o corpo inteiro, uns 60%
            var r = ps.GetComponent<ParticleSystemRenderer>();
            r.renderMode = ParticleSystemRenderMode.Stretch; // fios caindo
            r.velocityScale = 0.05f;
            r.lengthScale = 1.5f;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.sharedMaterial = Mat(Color.white);
            root.SetActive(true);
            ps.Play();
            return root;
        }

        // --- OS EFEITOS PELA REDE ----------------------------------------------------------
        private static void Render(Kind kind, Vector3 a, Vector3 b, float value)
        {
            // Skips headless processes and clients without a local player, since the distance test
            // needs one.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null || Player.m_localPlayer == null)
                return;
            // Effects more than 120 m from the local player are not built at all. The test uses
            // only point a, so a Chain bolt is judged by its start point.
            if (Vector3.Distance(Player.m_localPlayer.transform.position, a) > 120f)
                return;
            switch (kind)
            {
                case Kind.Lightning:
                    // The bolt starts 28 m above the strike point with a random ±4 m horizontal
                    // offset. UnityEngine.Random runs on each client, so the offset differs
                    // between peers.
                    Bolt(a + Vector3.up * 28f + new Vector3(UnityEngine.Random.Range(-4f, 4f), 0, UnityEngine.Random.Range(-4f, 4f)),
                        a, new Color(0.75f, 0.85f, 1f), 0.22f, 0.3f);
                    Flash(a + Vector3.up, new Color(0.7f, 0.8f, 1f), 9f, 18f, 0.25f);
                    Burst(a, new Color(2.5f, 3f, 4f), 26, 4f, 0.05f, 0.4f, Vector3.up, 80f, 0.3f);
                    Sound(a, _thunder ?? (_thunder = Thunder()), 1f);
                    break;
                case Kind.Chain:
                    Bolt(a, b, new Color(0.75f, 0.85f, 1f), 0.12f, 0.25f);
                    break;
                case Kind.Fireball:
                    Fireball(a);
                    break;
                case Kind.Crystal:
                    // Floors keep the crystal visible even with zero fields: b = (0, 0) and value
                    // 0 give a crystal 0.8 m tall, 0.5 m wide, lasting 0.5 s.
                    Crystal(a, Mathf.Max(0.8f, b.x), Mathf.Max(0.5f, b.y), Mathf.Max(0.5f, value));
                    break;
                case Kind.Shatter:
                    BreakCrystals(a);
                    // The shatter first removes crystals within 2 m of a, then adds its own burst,
                    // flash and crack sound.
                    Burst(a + Vector3.up * 0.8f, new Color(1.6f, 2.4f, 3.2f), 60, 6f, 0.07f, 0.8f, Vector3.up, 180f, 1f);
                    Flash(a + Vector3.up, new Color(0.6f, 0.85f, 1f), 5f, 10f, 0.3f);
                    Sound(a, _crack ?? (_crack = Crack()), 0.9f);
                    break;
                case Kind.Flames:
                    Burst(a + Vector3.up * 1f, new Color(4f, 1.6f, 0.4f), 70, 7f, 0.12f, 0.55f, b, 15f, 0.15f);
                    Flash(a + Vector3.up + b * 2f, new Color(1f, 0.5f, 0.15f), 4f, 8f, 0.3f);
                    break;
                case Kind.Blood:
                    Burst(a, new Color(0.55f, 0.02f, 0.02f), 10, 1.6f, 0.04f, 0.6f, Vector3.up, 120f, 1.4f);
                    break;
                case Kind.Tremor:
                {
                    // terra que se ergue num anel de 16 jatos ao redor do ponto (valor = o diâmetro do anel)...
                    for (int i = 0; i < 16; i++)
                    {
                        // Jets are placed every 22.5° on a circle of radius value/2, each aimed up
                        // and 0.6 outward. With value 4 they stand 2 m from the centre.
                        var dir = Quaternion.Euler(0f, i * 22.5f, 0f) * Vector3.forward;
                        Burst(a + dir * value * 0.5f, new Color(0.55f, 0.45f, 0.32f), 10, 3f, 0.12f, 0.9f,
                            Vector3.up + dir * 0.6f, 25f, 1.2f);
                    }
                    // ...e um monte de terra e pó no meio, e o ronco grave, e a câmera tremendo
                    // desde a hora que ele aparece.
                    Burst(a, new Color(0.5f, 0.42f, 0.3f), 40, 5f, 0.18f, 1.1f, Vector3.up, 60f, 1.5f);
                    Sound(a, _boom ?? (_boom = Boom()), 1f);
                    // The shake object lives 2.5 s. Its strength falls linearly from 2.5 to 0 over
                    // that time, and the affected radius is value·5, so 20 m for value 4.
                    var shake = new GameObject("RdY_Tremor") { transform = { position = a } }.AddComponent<FxLife>();
                    shake.Life = 2.5f;
                    var radius = value * 5f;
                    shake.Tick = t => GameCamera.instance?.AddShake(a, radius, (1f - t) * 2.5f, false);
                    shake.Done = null;
                    break;
                }
                case Kind.Howl:
                    // Prefers a matching sound from the game and falls back to the synthesized
                    // howl when none is found.
                    if (!GameSound(a, "troll", new[] { "alert", "roar", "aggro", "taunt" }))
                        Sound(a, _howl ?? (_howl = Howl()), 1f);
                    break;
                case Kind.SilverSmoke: // fumaça clara
                    Smoke(a, new Color(0.75f, 0.78f, 0.82f, 0.8f));
                    Flash(a, new Color(0.75f, 0.85f, 1f), 2.5f, 5f, 0.4f);
                    break;
                case Kind.Mist: // O Fim: a névoa escura imóvel no chão
                    // The mist radius is fixed at 5 m; only the duration comes from value.
                    Mist(a, 5f, value);
                    break;
                case Kind.Klang: // faíscas douradas e o tinido metálico
                    // A zero direction is replaced by straight up, since LookRotation in Burst
                    // would otherwise fall back anyway.
                    Burst(a, new Color(3f, 2.6f, 1.6f), 22, 5f, 0.04f, 0.4f, b == Vector3.zero ? Vector3.up : b, 70f, 0.8f);
                    Sound(a, _klang ?? (_klang = Klang()), 1f);
                    break;
                case Kind.Sparks: // só as faíscas
                    Burst(a, new Color(3f, 2.4f, 1.2f), 18, 4f, 0.03f, 0.45f, b == Vector3.zero ? Vector3.up : b, 60f, 0.6f);
                    break;
                case Kind.Screech:
                    Sound(a, _screech ?? (_screech = Screech()), 1f);
                    break;
                case Kind.ShadowSmoke:
                    Smoke(a, new Color(0.02f, 0.02f, 0.03f, 0.9f));
                    Flash(a, new Color(0.45f, 0.55f, 1f), 2.5f, 6f, 0.5f);
                    Sound(a, _hiss ?? (_hiss = Hiss()), 0.5f);
                    break;
                case Kind.Leap:
                    // um arranco seco de ar e pedra saindo da planta dos pés...
                    Burst(a + Vector3.up * 0.1f, new Color(0.55f, 0.48f, 0.38f), 30, 3.5f, 0.12f, 0.8f,
                        Vector3.up, 75f, 0.8f);
                    // ...e o sopro do ar.
                    Sound(a, _whoosh ?? (_whoosh = Whoosh()), 0.9f);
                    break;
            }
        }

        /// <summary>
        /// Every call returns a new instance of the Sprites/Default template with the given colour.
        /// Callers may change its colour or texture without touching other effects.
        /// </summary>
        private static Material Mat(Color color)
        {
            if (_material == null)
                _material = new Material(Shader.Find("Sprites/Default")) { name = Rpc };
            return new Material(_material) { color = color };
        }

        /// <summary>
        /// A 14-point jagged line from from to to that re-jitters every frame and thins out over
        /// its life.
        /// </summary>
        private static void Bolt(Vector3 from, Vector3 to, Color color, float width, float life)
        {
            var go = new GameObject("RdY_Raio");
            var line = go.AddComponent<LineRenderer>();
            line.positionCount = 14;
            line.widthMultiplier = width;
            line.material = Mat(color * 4f);
            line.numCapVertices = 2;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var fx = go.AddComponent<FxLife>();
            fx.Life = life;
            fx.Tick = t =>
            {
                // The side and up axes are perpendicular to the bolt. A vertical bolt has no
                // horizontal perpendicular, so +X is used.
                var axis = (to - from).normalized;
                var right = Vector3.Cross(axis, Vector3.up);
                if (right.sqrMagnitude < 0.01f)
                    right = Vector3.right;
                right.Normalize();
                var up = Vector3.Cross(axis, right);
                var distance = (to - from).magnitude;
                // Jitter amplitude is 6% of the length, capped at 1.4 m: a 28 m sky bolt hits the
                // cap, while a 5 m chain link gets 0.3 m.
                var jag = Mathf.Min(1.4f, distance * 0.06f);
                for (int i = 0; i < line.positionCount; i++)
                {
                    var along = (float)i / (line.positionCount - 1);
                    // The end points are never offset, so the bolt always touches both of its
                    // ends.
                    var offset = i == 0 || i == line.positionCount - 1
                        ? Vector3.zero
                        : right * UnityEngine.Random.Range(-jag, jag) + up * UnityEngine.Random.Range(-jag, jag);
                    line.SetPosition(i, Vector3.Lerp(from, to, along) + offset);
                }
                // Width shrinks linearly to zero at the end of life.
                line.widthMultiplier = width * (1f - t);
            };
        }

        /// <summary>
        /// A point light whose intensity falls linearly from the given value to zero over life
        /// seconds.
        /// </summary>
        private static void Flash(Vector3 at, Color color, float intensity, float range, float life)
        {
            var go = new GameObject("RdY_Clarao");
            go.transform.position = at;
            var light = go.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = color;
            light.range = range;
            light.shadows = LightShadows.None;
            var fx = go.AddComponent<FxLife>();
            fx.Life = life;
            fx.Tick = t => light.intensity = intensity * (1f - t);
        }

        /// <summary>Estilhaços: parabólicos, viram traço estirado na direção do movimento e
        /// somem depois de pouco tempo.</summary>
        private static void Burst(Vector3 at, Color color, int count, float speed, float size, float life,
            Vector3 direction, float angle, float gravity)
        {
            var go = new GameObject("RdY_Particulas");
            go.SetActive(false);
            go.transform.position = at;
            // The cone shape emits along +Z, so the object's +Z is turned onto direction. A zero
            // direction falls back to up.
            go.transform.rotation = Quaternion.LookRotation(direction.sqrMagnitude > 0.001f ? direction : Vector3.up);
            var ps = go.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.playOnAwake = false;
            main.loop = false;
            main.duration = 0.2f;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.5f, life);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.4f, speed);
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.6f, size);
            main.gravityModifier = gravity;
            // A single burst of count particles. maxParticles at twice count leaves headroom, and
            // count is cast to short for Burst.
            main.maxParticles = count * 2;
            main.startColor = color;
            var emission = ps.emission;
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)count) });
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Cone; // o cone aponta no eixo +Z (a direção)
            // The angle is clamped to 0–90°, so callers asking for 160° or 180° get a full
            // hemisphere.
            shape.angle = Mathf.Clamp(angle, 0f, 90f);
            shape.radius = 0.05f;
            var colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            var gradient = new Gradient();
            gradient.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(gradient);
            var renderer = ps.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Stretch;
            renderer.velocityScale = 0.04f;
            renderer.lengthScale = 1.5f;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.sharedMaterial = Mat(Color.white);
            go.SetActive(true);
            ps.Play();
            // Destroyed half a second after the longest particle lifetime, so no spark is cut off.
            UnityEngine.Object.Destroy(go, life + 0.5f);
        }

        private static void Fireball(Vector3 target)
        {
            // Uma esfera com material quente, atirada de um ponto no céu até o alvo em 0,4s.
            var ball = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // CreatePrimitive adds a collider, which is removed so the ball hits nothing.
            UnityEngine.Object.Destroy(ball.GetComponent<Collider>());
            ball.name = "RdY_BolaDeFogo";
            ball.transform.localScale = Vector3.one * 0.9f;
            var rend = ball.GetComponent<MeshRenderer>();
            rend.sharedMaterial = Mat(new Color(4f, 1.5f, 0.3f));
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var light = ball.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(1f, 0.5f, 0.15f);
            light.range = 10f;
            light.intensity = 4f;
            // Starts 16 m above the target with a random ±3 m horizontal offset.
            var start = target + Vector3.up * 16f + new Vector3(UnityEngine.Random.Range(-3f, 3f), 0, UnityEngine.Random.Range(-3f, 3f));
            var fx = ball.AddComponent<FxLife>();
            fx.Life = 0.4f;
            // Progress t² accelerates the drop: at t = 0.5 the ball has covered 25% of the path,
            // and at t = 1 it reaches 0.5 m above the target.
            fx.Tick = t => ball.transform.position = Vector3.Lerp(start, target + Vector3.up * 0.5f, t * t);
            // Done fires as the ball arrives, then FxLife destroys the ball; the explosion, flash
            // and boom are separate objects.
            fx.Done = () =>
            {
                Burst(target + Vector3.up * 0.5f, new Color(4f, 1.7f, 0.35f), 90, 9f, 0.12f, 0.7f, Vector3.up, 85f, 0.8f);
                Flash(target + Vector3.up, new Color(1f, 0.55f, 0.2f), 8f, 14f, 0.45f);
                Sound(target, _boom ?? (_boom = Boom()), 1f);
            };
        }

        // --- O CRISTAL DE GELO (a malha dele lá do jogo) -----------------------------------
        private static Mesh _shardMesh;
        private static Texture _shardTexture;
        private static bool _shardSearched;
        private static readonly List<GameObject> Crystals = new List<GameObject>();

        /// <summary>
        /// Looks in ZNetScene first, then in every loaded GameObject, then in any mesh whose name
        /// starts with the shard name. The texture is only taken when a prefab with a MeshFilter
        /// was found.
        /// </summary>
        private static void FindShard()
        {
            if (_shardSearched)
                return;
            _shardSearched = true;
            var prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab("IceShard_02") : null;
            if (prefab == null) // mesmo fora de uma partida os prefabs já estão carregados
                foreach (var go in Resources.FindObjectsOfTypeAll<GameObject>())
                    if (go.name == "IceShard_02" && go.GetComponentInChildren<MeshFilter>(true) != null)
                    {
                        prefab = go;
                        break;
                    }
            var filter = prefab != null ? prefab.GetComponentInChildren<MeshFilter>(true) : null;
            _shardMesh = filter != null ? filter.sharedMesh : null;
            if (_shardMesh == null) // sem o prefab exato, um pedaço qualquer
                foreach (var mesh in Resources.FindObjectsOfTypeAll<Mesh>())
                    if (mesh.name.StartsWith("IceShard_02"))
                    {
                        _shardMesh = mesh;
                        break;
                    }
            var rend = filter != null ? filter.GetComponent<Renderer>() : null;
            _shardTexture = rend != null && rend.sharedMaterial != null ? rend.sharedMaterial.mainTexture : null;
            Jotunn.Logger.LogInfo(_shardMesh != null
                ? $"Cristal de gelo: malha {_shardMesh.name} ({_shardMesh.bounds.size.x:0.##} × {_shardMesh.bounds.size.y:0.##} × {_shardMesh.bounds.size.z:0.##})."
                : "Cristal de gelo: IceShard_02 não encontrado; usando uma cápsula.");
        }

        /// <summary>Um pedaço de gelo da malha do jogo, da altura e da largura pedidas (uns
        /// 10% de folga) e o brilho azul ao redor; some ao fim da duração, ou antes se
        /// for quebrado.</summary>
        private static void Crystal(Vector3 at, float height, float width, float duration)
        {
            // Each crystal root is registered in Crystals so BreakCrystals can find it by
            // distance.
            FindShard();
            var root = new GameObject("RdY_Cristal");
            root.transform.position = at;
            Crystals.Add(root);
            var shape = new GameObject("Forma", typeof(MeshFilter), typeof(MeshRenderer));
            shape.transform.SetParent(root.transform, false);
            var mesh = _shardMesh;
            // Without the shard mesh, a temporary capsule lends its mesh, and the capsule object
            // itself is destroyed.
            if (mesh == null)
            {
                var capsule = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                mesh = capsule.GetComponent<MeshFilter>().sharedMesh;
                UnityEngine.Object.Destroy(capsule);
            }
            shape.GetComponent<MeshFilter>().sharedMesh = mesh;
            var size = mesh.bounds.size;
            // Scales each axis so the mesh bounds come to 110% of the requested size. A 0.5×2×0.5
            // mesh asked for height 1.6 and width 1 gets scale (2.2, 0.88, 2.2). The 0.01 floor
            // avoids dividing by zero on a flat mesh.
            var scale = new Vector3(width * 1.1f / Mathf.Max(0.01f, size.x), height * 1.1f / Mathf.Max(0.01f, size.y),
                width * 1.1f / Mathf.Max(0.01f, size.z));
            shape.transform.localScale = scale;
            // a malha não fica centrada: a base dela é trazida para a origem
            var center = mesh.bounds.center;
            // Shifts the bottom centre of the scaled bounds onto the root. A mesh whose bounds
            // centre is at y = 1 with height 2 already sits on its base, so the y offset is zero.
            shape.transform.localPosition = -Vector3.Scale(new Vector3(center.x, center.y - size.y * 0.5f, center.z), scale);
            shape.transform.localRotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
            var renderer = shape.GetComponent<MeshRenderer>();
            var material = Mat(new Color(0.75f, 0.92f, 1f, 0.15f));
            if (_shardTexture != null)
                material.mainTexture = _shardTexture;
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var light = root.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(0.55f, 0.8f, 1f);
            light.range = height * 2.5f;
            light.shadows = LightShadows.None;
            var aura = IceAura(root.transform, height, width); // o brilho azul ao redor do cristal

            var life = root.AddComponent<FxLife>();
            life.Life = duration;
            // The light pulses between 0.8 and 1.6, and the ring of dust turns at 160° per second.
            life.Tick = t =>
            {
                light.intensity = 1.2f + 0.4f * Mathf.Sin(Time.time * 6f);
                aura.Rotate(0f, 160f * Time.deltaTime, 0f, Space.Self);
            };
            // Done only runs when the crystal reaches its full duration. If BreakCrystals destroys
            // the root first, this FxLife goes with it and Shatter draws its own burst.
            life.Done = () =>
            {
                Crystals.Remove(root);
                Burst(at + Vector3.up * height * 0.5f, new Color(1.4f, 2.2f, 3f), 30, 3.5f, 0.06f, 0.6f, Vector3.up, 160f, 1f);
            };
            // uma pitada de neve assim que ele aparece
            Burst(at + Vector3.up * height * 0.5f, new Color(1.4f, 2.2f, 3f), 24, 2.5f, 0.05f, 0.5f, Vector3.up, 160f, 0.4f);
        }

        /// <summary>Um anel de pó de gelo azul ao redor do cristal, a pouco menos da metade da
        /// altura dele, girando junto.</summary>
        private static Transform IceAura(Transform parent, float height, float width)
        {
            // Placed at 45% of the crystal height, as a flat ring of radius 0.75·width emitting
            // from its outer 10%. Local simulation makes the particles turn with the aura when the
            // crystal's Tick rotates it.
            var root = new GameObject("Aura");
            root.SetActive(false);
            root.transform.SetParent(parent, false);
            root.transform.localPosition = Vector3.up * height * 0.45f;
            var ps = root.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.playOnAwake = false;
            main.loop = true;
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.6f, 1.1f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0f, 0.15f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.04f, 0.09f);
            main.startColor = new Color(1.6f, 2.4f, 3.2f);
            main.maxParticles = 80;
            var emission = ps.emission;
            emission.rateOverTime = 45f;
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle; // um anel por volta do cristal
            shape.radius = width * 0.75f;
            shape.radiusThickness = 0.1f;
            shape.rotation = new Vector3(90f, 0f, 0f); // o círculo deitado
            var colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            var gradient = new Gradient();
            gradient.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.25f), new GradientAlphaKey(0f, 1f) });
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(gradient);
            var renderer = ps.GetComponent<ParticleSystemRenderer>();
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.sharedMaterial = Mat(Color.white);
            root.SetActive(true);
            ps.Play();
            return root.transform;
        }

        /// <summary>Remove os cristais a até 2m do ponto do pulso (e os que já sumiram).</summary>
        private static void BreakCrystals(Vector3 at)
        {
            // Iterates backwards so RemoveAt does not skip the next entry. Entries already
            // destroyed are pruned on the way.
            for (int i = Crystals.Count - 1; i >= 0; i--)
            {
                var crystal = Crystals[i];
                if (crystal == null)
                {
                    Crystals.RemoveAt(i);
                    continue;
                }
                // Distance is measured from the crystal's base, since the root sits at the spawn
                // point.
                if (Vector3.Distance(crystal.transform.position, at) > 2f)
                    continue;
                Crystals.RemoveAt(i);
                UnityEngine.Object.Destroy(crystal);
            }
        }

        // --- OS SONS -------------------------------------------------------------------------
        private static void Sound(Vector3 at, AudioClip clip, float volume)
        {
            // A one-off 3D source with linear falloff, at full volume within 6 m and silent past
            // 70 m. The object is destroyed 0.2 s after the clip ends.
            var go = new GameObject("RdY_Som") { transform = { position = at } };
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.spatialBlend = 1f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 6f;
            source.maxDistance = 70f;
            source.outputAudioMixerGroup = SfxGroup();
            source.Play();
            UnityEngine.Object.Destroy(go, clip.length + 0.2f);
        }

        /// <summary>
        /// Cache of game sound lookups keyed by creature and words. Null results are stored too, so
        /// a failed search is not repeated.
        /// </summary>
        private static readonly Dictionary<string, GameObject> GameSounds = new Dictionary<string, GameObject>();
        /// <summary>
        /// Cache of EdgeDirection results, keyed by the joined names of the model's meshes.
        /// </summary>
        private static readonly Dictionary<string, Vector3> Edges = new Dictionary<string, Vector3>();

        /// <summary>Um som do jogo pelo nome da criatura e de algumas palavras dele: o primeiro
        /// prefab de um som dessa criatura que tiver alguma das palavras no nome.</summary>
        private static bool GameSound(Vector3 at, string creature, string[] words)
        {
            // The key joins everything, for example "troll|alert|roar|aggro|taunt". Candidates are
            // prefabs whose names start with "sfx_" and contain the creature name in any case. If
            // ZNetScene is missing, the empty list caches a null for this key.
            var key = creature + "|" + string.Join("|", words);
            if (!GameSounds.TryGetValue(key, out var prefab))
            {
                var candidates = ZNetScene.instance != null
                    ? ZNetScene.instance.m_prefabs.Where(p => p != null && p.name.StartsWith("sfx_")
                        && p.name.IndexOf(creature, StringComparison.OrdinalIgnoreCase) >= 0).ToList()
                    : new List<GameObject>();
                // Words are tried in the given order, and the first word with any match wins. An
                // "alert" sound is preferred over a "roar" one even if the roar prefab comes first
                // in the list.
                prefab = words
                    .Select(w => candidates.FirstOrDefault(p => p.name.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                    .FirstOrDefault(p => p != null);
                GameSounds[key] = prefab;
                Jotunn.Logger.LogInfo(prefab != null
                    ? $"Som do jogo para {key}: {prefab.name}."
                    : $"Som do jogo para {key}: não encontrado.");
            }
            if (prefab == null)
                return false;
            // The game's prefab is instantiated at the point. Volume is forced to full and the
            // audible distances are raised to at least 15 m and 60 m.
            var sound = UnityEngine.Object.Instantiate(prefab, at, Quaternion.identity);
            foreach (var source in sound.GetComponentsInChildren<AudioSource>(true))
            {
                source.volume = 1f;
                source.minDistance = Mathf.Max(source.minDistance, 15f);
                source.maxDistance = Mathf.Max(source.maxDistance, 60f);
            }
            var sfx = sound.GetComponent<ZSFX>();
            // Pins the random volume range of the game's sound component to 1.
            if (sfx != null)
                sfx.m_minVol = sfx.m_maxVol = 1f;
            return true;
        }

        /// <summary>
        /// Adds the source to the given object, so the sound follows it and is destroyed with it.
        /// </summary>
        private static void SoundOn(GameObject owner, AudioClip clip, float volume)
        {
            var source = owner.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.spatialBlend = 1f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 4f;
            source.maxDistance = 45f;
            source.outputAudioMixerGroup = SfxGroup();
            source.Play();
        }

        /// <summary>O grupo de efeitos sonoros do mixer do jogo (ou o Master), para o volume
        /// das opções valer também aqui.</summary>
        private static AudioMixerGroup SfxGroup()
        {
            if (_sfxSearched)
                return _sfx;
            _sfxSearched = true;
            try
            {
                // Reads the game's private master mixer through reflection. Routing to its SFX
                // group, or to Master, makes the in-game volume options apply to these sounds.
                var mixer = AccessTools.Field(typeof(AudioMan), "m_masterMixer")?.GetValue(AudioMan.instance) as AudioMixer;
                var groups = mixer?.FindMatchingGroups("SFX");
                // If there is no SFX group, the first Master match is used. If that array is empty
                // too, the index throws, and the catch leaves the group null.
                _sfx = groups == null || groups.Length == 0
                    ? mixer?.FindMatchingGroups("Master")?[0]
                    : groups[0];
            }
            catch (Exception)
            {
                // A null group sends the audio straight to the default output, bypassing the
                // game's mixer.
                _sfx = null;
            }
            return _sfx;
        }

        /// <summary>Um som sintetizado: amostra a amostra, normalizado para 80% do pico.</summary>
        private static AudioClip Clip(string name, float length, Func<float, System.Random, float> sample)
        {
            // Mono clip at 44100 Hz; 2.4 s gives 105,840 samples. The generator receives the time
            // in seconds and a Random seeded from the name, so the same name yields the same noise
            // within a run.
            var count = (int)(44100f * length);
            var data = new float[count];
            var random = new System.Random(name.GetHashCode());
            var peak = 0f;
            for (int i = 0; i < count; i++)
            {
                data[i] = sample(i / 44100f, random);
                peak = Mathf.Max(peak, Mathf.Abs(data[i]));
            }
            // Normalizes so the loudest sample becomes 0.8: a raw peak of 2 gives gain 0.4. An
            // all-silent clip is left as is.
            var gain = peak > 0f ? 0.8f / peak : 1f;
            for (int i = 0; i < count; i++)
                data[i] *= gain;
            // position is shared by the two callbacks: the reader fills buffers from data starting
            // there, and the set-position callback moves it. Reads past the end yield silence.
            int position = 0;
            return AudioClip.Create(name, count, 1, 44100, false,
                buffer =>
                {
                    for (int n = 0; n < buffer.Length; n++)
                    {
                        buffer[n] = position < data.Length ? data[position] : 0f;
                        position++;
                    }
                },
                p => position = p);
        }

        private static AudioClip Thunder()
        {
            float low = 0f;
            float low2 = 0f;
            // White noise goes through two one-pole low-pass filters to make a deep rumble. Over
            // the first 0.12 s a raw noise crack fades out quadratically.
            return Clip("RdY_Trovao", 2.4f, (t, r) =>
            {
                var noise = (float)(r.NextDouble() * 2d - 1d);
                low += (noise - low) * 0.02f;
                low2 += (low - low2) * 0.05f;
                var crack = t < 0.12f ? noise * (1f - t / 0.12f) * (1f - t / 0.12f) : 0f;
                // The rumble rises within about 0.05 s and decays with a 0.9 s time constant. The
                // ×14 makes up for the small amplitude left after double filtering.
                var rumble = low2 * 14f * Mathf.Exp(-t / 0.9f) * (1f - Mathf.Exp(-t / 0.05f));
                return crack * 0.9f + rumble;
            });
        }

        private static AudioClip Boom()
        {
            float low = 0f;
            // Low-passed noise decaying over 0.35 s, a 60 Hz sine thump decaying over 0.15 s, and
            // a faint layer of raw noise.
            return Clip("RdY_Explosao", 1.4f, (t, r) =>
            {
                var noise = (float)(r.NextDouble() * 2d - 1d);
                low += (noise - low) * 0.06f;
                return low * 6f * Mathf.Exp(-t / 0.35f)
                    + Mathf.Sin(t * 2f * Mathf.PI * 60f) * Mathf.Exp(-t / 0.15f)
                    + noise * 0.15f * Mathf.Exp(-t / 0.5f);
            });
        }

        private static AudioClip Klang()
        {
            // Six partials above an 820 Hz base, the first at 820 Hz and the second at about 1205
            // Hz. Each fades at its own rate, with higher partials dying faster.
            var ratios = new[] { 1f, 1.47f, 2.09f, 2.56f, 3.43f, 4.18f };
            var decays = new[] { 0.55f, 0.42f, 0.33f, 0.25f, 0.18f, 0.12f };
            return Clip("RdY_Klang", 1.1f, (t, r) =>
            {
                var sum = 0f;
                for (int i = 0; i < ratios.Length; i++)
                {
                    var freq = 820f * ratios[i];
                    // Each partial is paired with a copy 3 Hz higher, which makes the ring beat.
                    // Amplitude drops by 0.12 per partial, down to 0.4 for the last.
                    sum += (1f - i * 0.12f) * Mathf.Exp(-t / decays[i])
                        * (Mathf.Sin(2f * Mathf.PI * freq * t) + 0.6f * Mathf.Sin(2f * Mathf.PI * (freq + 3f) * t));
                }
                var noise = (float)(r.NextDouble() * 2d - 1d);
                // An 8 ms noise click marks the strike, and a 95 Hz sine decaying over 0.05 s adds
                // body.
                sum += t < 0.008f ? noise * 2f * (1f - t / 0.008f) : 0f;
                sum += Mathf.Sin(2f * Mathf.PI * 95f * t) * 1.2f * Mathf.Exp(-t / 0.05f);
                return sum;
            });
        }

        private static AudioClip Whoosh()
        {
            float band = 0f;
            float slow = 0f;
            // The filter rate swells and shrinks with a half-sine over 0.75 s. Subtracting the
            // slower filter from the faster one keeps a moving band of noise.
            return Clip("RdY_Whoosh", 0.75f, (t, r) =>
            {
                var noise = (float)(r.NextDouble() * 2d - 1d);
                var rate = Mathf.Lerp(0.05f, 0.35f, Mathf.Sin(t / 0.75f * Mathf.PI));
                band += (noise - band) * rate;
                slow += (band - slow) * 0.5f;
                var hiss = (band - slow) * 3f;
                var envelope = Mathf.Sin(Mathf.Clamp01(t / 0.75f) * Mathf.PI);
                // A faint tone sweeping up from 380 Hz, pulsed at 18 Hz, under the same half-sine
                // envelope.
                var tone = Mathf.Sin(2f * Mathf.PI * (380f + 160f * t) * t) * 0.25f
                    * (0.5f + 0.5f * Mathf.Sin(2f * Mathf.PI * 18f * t));
                return (hiss + tone) * envelope;
            });
        }

        private static AudioClip Howl()
        {
            float phase = 0f;
            return Clip("RdY_Uivo", 2.2f, (t, r) =>
            {
                // The pitch curve climbs over 0.4 s, holds until 1.5 s, then falls over 0.7 s.
                // Frequency runs from 320 to 580 Hz with a ±12 Hz vibrato at 5.5 Hz.
                var rise = t < 0.4f ? t / 0.4f : t < 1.5f ? 1f : 1f - (t - 1.5f) / 0.7f;
                var freq = 320f + 260f * Mathf.Clamp01(rise) + 12f * Mathf.Sin(2f * Mathf.PI * 5.5f * t);
                // The phase is accumulated per sample because the frequency keeps changing;
                // sin(2π·f·t) would jump whenever f moves.
                phase += 2f * Mathf.PI * freq / 44100f;
                var envelope = Mathf.Clamp01(t / 0.15f) * Mathf.Clamp01((2.2f - t) / 0.4f);
                var breath = (float)(r.NextDouble() * 2d - 1d) * 0.08f;
                return (Mathf.Sin(phase) + 0.35f * Mathf.Sin(2f * phase) + 0.15f * Mathf.Sin(3f * phase) + breath) * envelope;
            });
        }

        private static AudioClip Hiss()
        {
            float low = 0f;
            // Low-passed noise that fades in over 0.3 s and decays with a 0.8 s time constant.
            return Clip("RdY_Neblina", 1.6f, (t, r) =>
            {
                var noise = (float)(r.NextDouble() * 2d - 1d);
                low += (noise - low) * 0.08f;
                return low * Mathf.Clamp01(t / 0.3f) * Mathf.Exp(-t / 0.8f);
            });
        }

        private static AudioClip Crack()
        {
            return Clip("RdY_Estilhaco", 0.9f, (t, r) =>
            {
                var noise = (float)(r.NextDouble() * 2d - 1d);
                // Random clicks with a starting chance of 0.004 per sample, about 176 per second,
                // thinning as exp(−t/0.3). They sit on a 40 ms noise burst and a 3100 Hz ring.
                var click = r.NextDouble() < 0.004 * Mathf.Exp(-t / 0.3f) ? 1f : 0f;
                return noise * (t < 0.04f ? 1f - t / 0.04f : 0f)
                    + click * 0.8f
                    + Mathf.Sin(t * 2f * Mathf.PI * 3100f) * 0.3f * Mathf.Exp(-t / 0.12f);
            });
        }

        /// <summary>O lado do corte do item, no frame dele (ponta em +Z): os vértices da parte da
        /// cabeça achatados no plano XY e a direção estimada pelo eixo maior (PCA), virada para o
        /// lado onde está a massa. Malha ilegível → lida pela GpuMesh. O resultado fica em cache
        /// pelo nome das malhas.</summary>
        private static Vector3 EdgeDirection(GameObject root, float tipLength)
        {
            // The cache key is built from mesh names only, so two models sharing mesh names share
            // one result.
            var meshes = root.GetComponentsInChildren<MeshFilter>();
            var key = string.Join("|", meshes.Select(f => f.sharedMesh != null ? f.sharedMesh.name : ""));
            if (Edges.TryGetValue(key, out var cached))
                return cached;
            var points = new List<Vector2>();
            foreach (var filter in meshes)
            {
                var mesh = filter.sharedMesh;
                if (mesh == null)
                    continue;
                Vector3[] vertices;
                // Readable meshes give their vertices directly. For others GpuMesh.TryRead is
                // used, and a mesh it cannot read is skipped.
                if (mesh.isReadable)
                    vertices = mesh.vertices;
                else if (!GpuMesh.TryRead(mesh, out vertices, out _, out _))
                    continue;
                // Vertices are brought into root space, where ItemModel has already turned the
                // striking end to +Z.
                var toRoot = root.transform.worldToLocalMatrix * filter.transform.localToWorldMatrix;
                foreach (var vertex in vertices)
                {
                    var p = toRoot.MultiplyPoint3x4(vertex);
                    // Only the part beyond 35% of the tip length counts. Points are flattened onto
                    // XY, the cross-section around the length axis.
                    if (p.z > tipLength * 0.35f) // só a parte da cabeça, longe do cabo
                        points.Add(new Vector2(p.x, p.y));
                }
            }
            var edge = Vector3.up;
            // With fewer than 8 points the default up direction is kept.
            if (points.Count >= 8)
            {
                var centroid = Vector2.zero;
                foreach (var p in points)
                    centroid += p;
                centroid /= points.Count;
                float sxx = 0f, sxy = 0f, syy = 0f;
                foreach (var p in points)
                {
                    var d = p - centroid;
                    sxx += d.x * d.x;
                    sxy += d.x * d.y;
                    syy += d.y * d.y;
                }
                // Principal axis of the 2×2 covariance of the points. Points spread only along x
                // give sxy = 0 and sxx > syy, so the angle is 0 and the axis is (1, 0).
                var angle = 0.5f * Mathf.Atan2(2f * sxy, sxx - syy);
                var axis = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                if (Vector2.Dot(centroid, axis) < 0f) // o sinal: para o lado onde está a massa
                    axis = -axis;
                edge = new Vector3(axis.x, axis.y, 0f).normalized;
            }
            Edges[key] = edge;
            return edge;
        }

        /// <summary>O modelo de um item do jogo: o attach do prefab dele, sem colisores, física
        /// nem scripts, na origem e com a ponta para a frente do mundo (+Z); o comprimento até a
        /// ponta em tipLength e a direção do lado do corte em edge.</summary>
        public static GameObject ItemModel(GameObject itemPrefab, out float tipLength) => ItemModel(itemPrefab, out tipLength, out _);

        /// <summary>
        /// Returns null with tipLength 0 and edge up when the prefab is null or has no attach
        /// child.
        /// </summary>
        public static GameObject ItemModel(GameObject itemPrefab, out float tipLength, out Vector3 edge)
        {
            tipLength = 0f;
            edge = Vector3.up;
            var attach = itemPrefab != null ? itemPrefab.transform.Find("attach") : null;
            if (attach == null)
                return null;
            ZNetView.m_forceDisableInit = true;
            GameObject copy;
            // The copy is made at the origin with identity rotation, so the world-space bounds
            // read below match its own frame.
            try { copy = UnityEngine.Object.Instantiate(attach.gameObject, Vector3.zero, Quaternion.identity); }
            finally { ZNetView.m_forceDisableInit = false; }
            // DestroyImmediate clears colliders, physics and every script at once, before any
            // measurement or display.
            foreach (var col in copy.GetComponentsInChildren<Collider>(true))
                UnityEngine.Object.DestroyImmediate(col);
            foreach (var rb in copy.GetComponentsInChildren<Rigidbody>(true))
                UnityEngine.Object.DestroyImmediate(rb);
            foreach (var mb in copy.GetComponentsInChildren<MonoBehaviour>(true))
                UnityEngine.Object.DestroyImmediate(mb);
            var point = HeadDirection(copy);
            foreach (var renderer in copy.GetComponentsInChildren<Renderer>())
            {
                var b = renderer.bounds;
                for (var i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y,
                        (i & 4) == 0 ? b.min.z : b.max.z);
                    // tipLength is the farthest bounds corner projected onto the head direction,
                    // the reach from pivot to tip. ReceiveSpear scales the model by it.
                    tipLength = Mathf.Max(tipLength, Vector3.Dot(corner - copy.transform.position, point));
                }
            }
            // The copy is wrapped in a fresh parent and rotated inside it so its head points along
            // +Z. Callers can then aim the wrapper with LookRotation.
            var capture = new GameObject("RdY_Item");
            copy.transform.SetParent(capture.transform, false);
            copy.transform.localPosition = Vector3.zero;
            copy.transform.localRotation = Quaternion.FromToRotation(point, Vector3.forward);
            edge = EdgeDirection(capture, tipLength);
            return capture;
        }

        /// <summary>O rastro de fumaça escura que segue o corpo: uma faixa (TrailRenderer) e
        /// nuvens soltas no mundo a cada trecho andado. FadeTrail encerra o rastro.</summary>
        public static GameObject SmokeTrail(Transform parent)
        {
            // Returns null on a headless process, so callers must accept a null trail, which
            // FadeTrail ignores.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
                return null;
            var root = new GameObject("RdY_RastroSombra");
            root.SetActive(false);
            root.transform.SetParent(parent, false);
            // Hangs 0.9 m above the parent's origin and follows it as a child.
            root.transform.localPosition = Vector3.up * 0.9f;

            var trail = root.AddComponent<TrailRenderer>();
            trail.time = 3f; // a faixa dura 3s pelo caminho
            trail.minVertexDistance = 0.1f;
            trail.widthCurve = new AnimationCurve(new Keyframe(0f, 1.1f), new Keyframe(1f, 0.2f));
            var grad = new Gradient(); // fumaça preta
            grad.SetKeys(
                new[] { new GradientColorKey(new Color(0.02f, 0.02f, 0.04f), 0f), new GradientColorKey(new Color(0.15f, 0.17f, 0.25f), 1f) },
                new[] { new GradientAlphaKey(0.55f, 0f), new GradientAlphaKey(0f, 1f) });
            trail.colorGradient = grad;
            // Trail and particles share this one material instance.
            var mat = Mat(Color.white);
            mat.mainTexture = SoftDot(); // a ponta do rastro é um círculo quadrado sem isso
            trail.material = mat;
            trail.alignment = LineAlignment.View;
            trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            var ps = root.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.playOnAwake = false;
            main.loop = true;
            // World simulation with emission per metre travelled leaves puffs along the path;
            // standing still emits nothing.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(2.4f, 3f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0f, 0.2f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.6f, 1.1f);
            main.startColor = new Color(0.03f, 0.03f, 0.06f, 0.5f);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, 2f * Mathf.PI);
            main.gravityModifier = -0.02f;
            main.maxParticles = 400;
            var emission = ps.emission;
            emission.rateOverTime = 0f;
            emission.rateOverDistance = 6f; // seis por metro andado
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.35f;
            var size = ps.sizeOverLifetime; // cresce enquanto se espalha
            size.enabled = true;
            size.size = new ParticleSystem.MinMaxCurve(1f,
                new AnimationCurve(new Keyframe(0f, 0.7f), new Keyframe(1f, 1.6f)));
            var colorOverLifetime = ps.colorOverLifetime; // aparece uns décimos de segundo e vai sumindo baixinho
            colorOverLifetime.enabled = true;
            var gradient = new Gradient();
            gradient.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.1f), new GradientAlphaKey(0f, 1f) });
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(gradient);
            var renderer = ps.GetComponent<ParticleSystemRenderer>();
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.sharedMaterial = mat;

            root.SetActive(true);
            ps.Play();
            return root;
        }

        /// <summary>Solta o rastro no mundo, para de emitir e deixa o que já existe sumir antes
        /// de destruí-lo (3,2s).</summary>
        public static void FadeTrail(GameObject trail)
        {
            if (trail == null)
                return;
            // Detached with its world position kept, so the remaining smoke stays where the body
            // last was.
            trail.transform.SetParent(null, true);
            var ps = trail.GetComponent<ParticleSystem>();
            if (ps != null)
                ps.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            var tr = trail.GetComponent<TrailRenderer>();
            if (tr != null)
                tr.emitting = false;
            // 3.2 s outlasts both the 3 s trail and the particles' 3 s maximum lifetime.
            UnityEngine.Object.Destroy(trail, 3.2f);
        }

        // --- A LANÇA DOURADA -----------------------------------------------------------------
        /// <summary>Uma lança dourada cravada de cima no alvo, que o segue e brilha até o fim.</summary>
        public static void GoldenSpear(string prefab, Character target, float seconds)
        {
            // The package is built before the RPC check, so the offline path can hand the same
            // package straight to ReceiveSpear.
            if (target == null || string.IsNullOrEmpty(prefab))
                return;
            var pkg = new ZPackage();
            pkg.Write(prefab);
            pkg.Write(target.GetZDOID());
            pkg.Write(seconds);
            if (ZRoutedRpc.instance == null)
            {
                ReceiveSpear(0L, pkg);
                return;
            }
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, RpcSpear, pkg);
        }

        private static void ReceiveSpear(long sender, ZPackage pkg)
        {
            // Rewinds the package, because on the offline path it arrives with its position at the
            // end of the fields just written.
            pkg.SetPos(0);
            var prefab = pkg.ReadString();
            var id = pkg.ReadZDOID();
            var seconds = pkg.ReadSingle();
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null || ZNetScene.instance == null
                || ObjectDB.instance == null)
                return;
            var target = ZNetScene.instance.FindInstance(id);
            if (target == null)
                return;
            try
            {
                var spear = ItemModel(ObjectDB.instance.GetItemPrefab(prefab), out var tipLength);
                if (spear == null)
                    return;
                spear.name = "RdY_LancaDourada";
                var col = target.GetComponent<Collider>();
                var height = col != null ? col.bounds.size.y : 2f;
                // The spear is scaled to 1.4 m longer than the target's collider height. With
                // height 2 and tipLength 2 the scale is 3.4 / 2 = 1.7, and a tip length of 0.1 or
                // less keeps scale 1.
                var length = height + 1.4f;
                var scale = tipLength > 0.1f ? length / tipLength : 1f;
                spear.transform.localScale = Vector3.one * scale;
                // Parented while keeping its world pose, so it follows the target.
                spear.transform.SetParent(target.transform, true);
                spear.transform.position = target.transform.position + Vector3.up * (height + 0.9f);
                // LookRotation aims the model's +Z tip straight down, and the target's forward is
                // used as the up hint.
                spear.transform.rotation = Quaternion.LookRotation(Vector3.down, target.transform.forward);
                // One gold material instance fills every material slot of every renderer.
                var gold = Mat(new Color(2.6f, 1.9f, 0.55f));
                foreach (var renderer in spear.GetComponentsInChildren<Renderer>())
                {
                    var mats = new Material[renderer.sharedMaterials.Length];
                    for (var i = 0; i < mats.Length; i++)
                        mats[i] = gold;
                    renderer.sharedMaterials = mats;
                    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
                var light = spear.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = new Color(1f, 0.8f, 0.35f);
                light.range = 4f;
                light.intensity = 2f;
                light.shadows = LightShadows.None;
                var at = target.transform.position;
                Burst(at + Vector3.up * height * 0.6f, new Color(3f, 2.3f, 0.8f), 40, 5f, 0.05f, 0.6f, Vector3.up, 90f, 0.8f);
                Sound(at, _klang ?? (_klang = Klang()), 0.8f);
                var fx = spear.AddComponent<FxLife>();
                fx.Life = seconds;
                fx.Tick = t => light.intensity = 2f + 0.6f * Mathf.Sin(Time.time * 5f);
                // The closing burst is at the spear's current position, since it has followed the
                // target.
                fx.Done = () => Burst(spear.transform.position, new Color(3f, 2.3f, 0.8f), 30, 3f, 0.04f, 0.6f, Vector3.up, 160f, 0.5f);
            }
            catch (Exception e) { Jotunn.Logger.LogWarning($"Lança dourada: {e.Message}"); }
        }

        // --- O SALTO MORTAL ------------------------------------------------------------------
        /// <summary>Gira o visual do jogador uma volta inteira em torno do quadril (para trás, ou
        /// para a frente) e o devolve à pose original no fim.</summary>
        public static void Flip(Player player, float seconds, bool forward = false)
        {
            // Uses the same package-then-offline pattern as GoldenSpear; ReceiveFlip rewinds
            // before reading.
            if (player == null)
                return;
            var pkg = new ZPackage();
            pkg.Write(player.GetZDOID());
            pkg.Write(seconds);
            pkg.Write(forward);
            if (ZRoutedRpc.instance == null)
            {
                ReceiveFlip(0L, pkg);
                return;
            }
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, RpcFlip, pkg);
        }

        private static void ReceiveFlip(long sender, ZPackage pkg)
        {
            pkg.SetPos(0);
            var id = pkg.ReadZDOID();
            var seconds = pkg.ReadSingle();
            var forward = pkg.ReadBool();
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null || ZNetScene.instance == null)
                return;
            var player = ZNetScene.instance.FindInstance(id);
            var visual = player != null ? player.transform.Find("Visual") : null;
            if (visual == null)
                return;
            // The original pose is saved so Done can put the visual back exactly.
            var basePosition = visual.localPosition;
            var baseRotation = visual.localRotation;
            var pivot = Vector3.up * 0.9f;
            var holder = new GameObject("RdY_SaltoMortal");
            holder.transform.SetParent(player.transform, false);
            var fx = holder.AddComponent<FxLife>();
            fx.Life = seconds;
            // visual can be destroyed with the player mid-flip, and the null checks then skip the
            // update.
            fx.Tick = t =>
            {
                if (visual == null)
                    return;
                // Smoothstep easing, so the turn starts and ends slowly.
                var eased = t * t * (3f - 2f * t);
                var turn = Quaternion.AngleAxis((forward ? 360f : -360f) * eased, Vector3.right);
                visual.localRotation = turn * baseRotation;
                // Rotates about a pivot 0.9 m up instead of the feet. At the halfway point the
                // turn is 180°, turn·pivot is 0.9 m down, and the visual is lifted 1.8 m so the
                // hip stays in place.
                visual.localPosition = basePosition + pivot - turn * pivot;
            };
            // Restores the exact saved pose, removing any small leftover from the last eased
            // frame.
            fx.Done = () =>
            {
                if (visual == null)
                    return;
                visual.localRotation = baseRotation;
                visual.localPosition = basePosition;
            };
        }

        // --- O ANEL DE ALCANCE ---------------------------------------------------------------
        /// <summary>Um anel dourado local que marca o alcance no chão (seguindo o relevo) e
        /// pulsa de leve; show = false o esconde.</summary>
        public static void Ring(Vector3 center, float radius, bool show)
        {
            // Hiding only deactivates the ring, so the next call reuses it.
            if (!show)
            {
                if (_ring != null)
                    _ring.SetActive(false);
                return;
            }
            // Created once. Its light range is fixed from the radius given on that first call.
            if (_ring == null)
            {
                _ring = new GameObject("RdY_AnelValkyrja");
                _ringLine = _ring.AddComponent<LineRenderer>();
                _ringLine.positionCount = 64;
                _ringLine.loop = true;
                _ringLine.widthMultiplier = 0.12f;
                _ringLine.material = Mat(new Color(2.6f, 1.9f, 0.6f, 0.9f));
                _ringLine.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                var light = _ring.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = new Color(1f, 0.8f, 0.35f);
                light.range = radius * 1.5f;
                light.intensity = 1.2f;
                light.shadows = LightShadows.None;
            }
            _ring.SetActive(true);
            _ring.transform.position = center + Vector3.up * 0.5f;
            var mask = LayerMask.GetMask("Default", "static_solid", "terrain", "piece");
            // The radius pulses by ±4% with Time.time, so the ring only pulses and follows when it
            // is called every frame.
            var pulse = 1f + 0.04f * Mathf.Sin(Time.time * 6f);
            for (int i = 0; i < _ringLine.positionCount; i++)
            {
                var dir = Quaternion.Euler(0f, i * 360f / _ringLine.positionCount, 0f) * Vector3.forward;
                var point = center + dir * radius * pulse;
                // Each of the 64 points, one every 5.625°, drops a ray from 6 m above through 14 m
                // onto the listed layers. A miss keeps the centre's height.
                point.y = Physics.Raycast(point + Vector3.up * 6f, Vector3.down, out var hit, 14f, mask) ? hit.point.y : center.y;
                _ringLine.SetPosition(i, point + Vector3.up * 0.08f);
            }
        }

        public static void Puff(Vector3 at)
        {
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
                return;
            // Negative gravity makes the small puff rise.
            Burst(at, new Color(0.35f, 0.4f, 0.6f, 0.8f), 8, 0.8f, 0.08f, 0.5f, Vector3.up, 180f, -0.1f);
        }

        // --- OS OLHOS NO ESCURO --------------------------------------------------------------
        /// <summary>Quantos pares de olhos estão abertos agora.</summary>
        public static int EyePairs { get; private set; }

        /// <summary>Um par de olhos vermelhos que pisca, encara a câmera e sussurra; some
        /// depressa quando o jogador local chega a menos de 10m.</summary>
        public static void Eyes(Vector3 at, float seconds)
        {
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
                return;
            var root = new GameObject("RdY_Olhos");
            root.transform.position = at;
            // One material instance with the soft dot texture serves both eyes.
            var material = Mat(new Color(4f, 0.25f, 0.12f, 1f));
            material.mainTexture = SoftDot();
            var eyes = new List<Transform>();
            foreach (var offset in new[] { -0.09f, 0.09f })
            {
                var eye = GameObject.CreatePrimitive(PrimitiveType.Quad);
                UnityEngine.Object.Destroy(eye.GetComponent<Collider>());
                eye.name = "RdY_Olho";
                eye.transform.SetParent(root.transform, false);
                eye.transform.localPosition = new Vector3(offset, 0f, 0f);
                eye.transform.localScale = new Vector3(0.09f, 0.055f, 1f);
                var renderer = eye.GetComponent<MeshRenderer>();
                renderer.sharedMaterial = material;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                eyes.Add(eye.transform);
            }
            var light = root.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(1f, 0.1f, 0.05f);
            light.range = 1.6f;
            light.shadows = LightShadows.None;
            // Whisper clips are built on the first Eyes call; each pair loops one of the three at
            // random.
            if (_whispers == null)
                _whispers = new[] { Whisper(1), Whisper(2), Whisper(3) };
            var clip = _whispers[UnityEngine.Random.Range(0, _whispers.Length)];
            var source = root.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = 0.55f;
            source.spatialBlend = 1f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 3f;
            source.maxDistance = 32f;
            source.loop = true;
            source.outputAudioMixerGroup = SfxGroup();
            source.Play();
            EyePairs++;

            // The first blink comes 0.8 to 2 s after spawning, and later ones every 1.2 to 3 s.
            float nextBlink = Time.time + UnityEngine.Random.Range(0.8f, 2f);
            float blinkEnd = 0f;
            float fade = 1f;
            var fx = root.AddComponent<FxLife>();
            fx.Life = seconds;
            fx.Tick = t =>
            {
                var player = Player.m_localPlayer;
                var cam = GameCamera.instance != null ? GameCamera.instance.transform : null;
                // LookRotation away from the camera turns the quads toward it every frame.
                if (cam != null)
                    root.transform.rotation = Quaternion.LookRotation(root.transform.position - cam.position);
                // Within 10 m of the local player the fade drops 3 per second, reaching zero in
                // about 0.33 s.
                if (player != null && Vector3.Distance(player.transform.position, root.transform.position) < 10f)
                    fade = Mathf.Max(0f, fade - Time.deltaTime * 3f);
                var elapsed = t * fx.Life;
                // Brightness ramps in over 0.6 s and out over the last 0.8 s, times fade. With
                // Life 10 at 9.6 s the ramp-out factor is 0.5.
                var level = Mathf.Clamp01(elapsed / 0.6f) * Mathf.Clamp01((fx.Life - elapsed) / 0.8f) * fade;
                if (Time.time >= nextBlink)
                {
                    blinkEnd = Time.time + 0.13f;
                    nextBlink = Time.time + UnityEngine.Random.Range(1.2f, 3f);
                }
                // A blink lasts 0.13 s and squashes the eyes to 5% height.
                var lid = Time.time < blinkEnd ? 0.05f : 1f;
                foreach (var eye in eyes)
                    eye.localScale = new Vector3(0.09f * level, 0.055f * lid * level, 1f);
                light.intensity = 0.7f * level;
                source.volume = 0.55f * level;
                // Once fully faded, Life is cut to just past the elapsed time, so FxLife ends the
                // pair on the next frame.
                if (fade <= 0f)
                    fx.Life = Mathf.Min(fx.Life, elapsed + 0.01f);
            };
            fx.Done = () => EyePairs = Mathf.Max(0, EyePairs - 1);
        }

        private static AudioClip Screech()
        {
            float phase = 0f;
            return Clip("RdY_Grito", 1.5f, (t, r) =>
            {
                // Two cries: the first from 0 to 0.95 s, and an echo from 0.95 s onward played at
                // 0.75 gain.
                var echo = t > 0.95f;
                var since = echo ? t - 0.95f : t;
                var span = echo ? 0.55f : 0.9f;
                var progress = Mathf.Clamp01(since / span);
                // The first cry slides from 2900 to 2000 Hz over 0.9 s and the echo from 2300 to
                // 1700 Hz over 0.55 s, both with a ±70 Hz warble at 28 Hz.
                var freq = (echo ? 2300f : 2900f) - (echo ? 600f : 900f) * progress + 70f * Mathf.Sin(2f * Mathf.PI * 28f * t);
                phase += 2f * Mathf.PI * freq / 44100f;
                // A 30 ms attack, then decay as (1 − progress)^0.6; the first cry is silent from
                // 0.9 s until the echo starts.
                var envelope = Mathf.Clamp01(since / 0.03f) * Mathf.Pow(1f - progress, 0.6f);
                var rasp = (float)(r.NextDouble() * 2d - 1d) * 0.35f * (0.6f + 0.4f * Mathf.Sin(2f * Mathf.PI * 140f * t));
                return (Mathf.Sin(phase) + 0.5f * Mathf.Sin(2f * phase) + 0.25f * Mathf.Sin(3f * phase + 0.4f) + rasp)
                    * envelope * (echo ? 0.75f : 1f);
            });
        }

        /// <summary>Um sussurro sintético: sílabas de ruído filtradas por dois formantes de
        /// vogal, em ritmo irregular (cada variante tem a sua sequência fixa).</summary>
        private static AudioClip Whisper(int variant)
        {
            // The seed depends only on the variant, so each variant always gets the same syllable
            // sequence.
            var random = new System.Random(variant * 7919);
            var starts = new List<float>();
            var lengths = new List<float>();
            var f1 = new List<float>();
            var f2 = new List<float>();
            var vowels = new float[,] { { 700f, 1200f }, { 400f, 2000f }, { 300f, 800f }, { 550f, 1700f }, { 450f, 1000f } };
            var cursor = 0.15f;
            // Syllables last 0.1 to 0.28 s. About one gap in four is a pause of 0.25 to 0.55 s,
            // the rest are 0.02 to 0.08 s, and the sequence stops before 2.9 s of a 3.2 s clip.
            while (cursor < 2.9f)
            {
                var length = 0.1f + (float)random.NextDouble() * 0.18f;
                var vowel = random.Next(5);
                starts.Add(cursor);
                lengths.Add(length);
                f1.Add(vowels[vowel, 0]);
                f2.Add(vowels[vowel, 1]);
                cursor += length + ((float)random.NextDouble() < 0.25f
                    ? 0.25f + (float)random.NextDouble() * 0.3f
                    : 0.02f + (float)random.NextDouble() * 0.06f);
            }
            float low1 = 0f;
            float band1 = 0f;
            float low2 = 0f;
            float band2 = 0f;
            int current = 0;
            return Clip("RdY_Sussurro" + variant, 3.2f, (t, r) =>
            {
                // Samples arrive in time order, so the syllable index only moves forward. Gaps
                // between syllables give a value outside 0–1 and stay silent.
                while (current < starts.Count - 1 && t > starts[current] + lengths[current])
                    current++;
                var syllable = (t - starts[current]) / lengths[current];
                var envelope = syllable >= 0f && syllable <= 1f ? Mathf.Sin(syllable * Mathf.PI) : 0f;
                var noise = (float)(r.NextDouble() * 2d - 1d);
                // Two state-variable filters, one per formant frequency of the current syllable,
                // with coefficient k = 2·sin(π·f / 44100). Their band outputs shape the noise into
                // a vowel.
                var k1 = 2f * Mathf.Sin(Mathf.PI * f1[current] / 44100f);
                var k2 = 2f * Mathf.Sin(Mathf.PI * f2[current] / 44100f);
                var high1 = noise - low1 - 0.25f * band1;
                band1 += k1 * high1;
                low1 += k1 * band1;
                var high2 = noise - low2 - 0.3f * band2;
                band2 += k2 * high2;
                low2 += k2 * band2;
                var breath = noise * 0.12f;
                return (band1 * 0.6f + band2 * 0.45f + breath) * envelope;
            });
        }

        /// <summary>Dá vida a um efeito: chama Tick com o progresso (0..1) a cada frame e, no
        /// fim, Done e destrói o objeto.</summary>
        private sealed class FxLife : MonoBehaviour
        {
            /// <summary>
            /// Life is in seconds and can be changed while running, by Extend, by the shadow copy
            /// or by Eyes, since progress is recomputed each frame.
            /// </summary>
            public float Life = 0.3f;
            public Action<float> Tick;
            public Action Done;
            private float _t;

            /// <summary>
            /// Only ever lengthens: with 3 s elapsed on a 5 s life, Extend(4) makes it 7 s.
            /// </summary>
            public void Extend(float seconds) => Life = Mathf.Max(Life, _t + seconds);

            private void Update()
            {
                _t += Time.deltaTime;
                // Life is floored at 0.01 s to avoid dividing by zero. Shrinking Life below the
                // elapsed time ends the effect on the next frame.
                var progress = Mathf.Clamp01(_t / Mathf.Max(0.01f, Life));
                Tick?.Invoke(progress);
                if (progress < 1f)
                    return;
                // Tick has already run with progress 1 on this frame; Done runs once, then the
                // whole GameObject and its children are destroyed.
                Done?.Invoke();
                Destroy(gameObject);
            }
        }
    }
}
