/*
 * Drives the rune table's 3D preview and its reforge tab. A screen point over the preview image
 * becomes a camera ray (RayAt) and then a model-space ray (ModelRay). That ray either aims a rune
 * on the item surface (AimAt) or hit-tests stones as spheres (Hits). The aim lives in shared
 * static state: _hoverTarget is where the mouse points, _hover glides toward it each frame, and
 * _placement is fixed by a click; UpdatePending turns whichever applies into the single pending
 * stone and must run after any of them changes. The reforge half lists carved items without runes,
 * shows socket chances per Eitr kind, and enables its button only when the stored fuel covers the
 * cost.
 */
using HarmonyLib;
using RunasDeYggdrasil.Altar;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Sockets;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    internal static partial class RuneTable
    {
        // O raio so conta em cima da pedra.
        static void RemoveAt(RectTransform image, Vector2 screen, Camera uiCamera)
        {
            // Removal works two ways: a ray over the pending stone clears the placement and that
            // stone, while a ray anywhere else drops the queued stone it hits.
            Ray ray;
            // Nothing happens while a stone drops or an engraving runs, or when the point falls
            // outside the preview image.
            if (Busy || !RayAt(image, screen, uiCamera, out ray)) return;

            // QueuedStoneAt yields null when the ray hits no queued stone.
            if (!OnPlacedStone(ray)) { Unqueue(QueuedStoneAt(ray)); return; }
            _placement = null;
            // Hover is cleared as well, otherwise the next UpdatePending would rebuild the stone
            // right away at the old mouse aim.
            _hover = _hoverTarget = null; _overStone = false;
            DropPending();
            _hoverDirty = true;   // e a leitura do cursor volta a valer sobre esse mesmo raio
            UpdateStatus();
        }

        static void ForgetPlacement()
        {
            // Unlike RemoveAt, this also empties the queue, and it drops the fixed placement,
            // hover and pending stone together.
            ClearQueue();
            _hoverTarget = _hover = _placement = null;
            _overStone = false;
            DropPending();
        }

        static void UpdatePending()
        {
            // A fixed placement wins over the hover aim. With neither, or with no model or
            // selected rune, the pending stone is destroyed.
            var placement = _placement ?? _hover;
            var rune = Selected();
            if (_model == null || placement == null || rune == null) { DropPending(); return; }

            // The stored aim carries no size or rotation, so Final applies the current _size and
            // _rotation each time; changing either only needs another call here.
            var final = Final(placement.Value);
            var key = rune?.Key ?? "";
            // The stone is rebuilt only when none exists or the selected rune's key differs from
            // the one it was built for; otherwise it is moved in place.
            if (_pending == null || _pendingKey != key)
            {
                DropPending();
                _pending = WeaponGlyphs.AddStone(_model, rune.Rune, rune.Tier, final, PreviewLayer);
                SetLayer(_pending.transform);
                _pendingKey = key;
            }
            else
            {
                WeaponGlyphs.Pose(_model, _pending.transform, final);
                // Only an engraving whose object is this very stone is recaptured after the
                // re-pose.
                if (_engrave != null && _engrave.gameObject == _pending) _engrave.Capture();
            }
        }

        static void DropPending()
        {
            // Destroying the stone also forgets its key and engraving, so the next UpdatePending
            // builds a fresh one.
            if (_pending != null) Object.Destroy(_pending);
            _pending = null;
            _pendingKey = null;
            _engrave = null;
        }

        // A mira com o tamanho e o giro de agora: o "para cima" da runa gira em volta da normal.
        static RunePlacement Final(RunePlacement p) => new RunePlacement
        {
            Pos = p.Pos,
            Normal = p.Normal,
            Up = Quaternion.AngleAxis(_rotation, p.Normal) * p.Up,
            Size = _size
        };

        // Enquanto uma pedra cai ou a gravacao corre, a previa nao aceita clique, mira, zoom nem giro.
        static bool Busy => _installing || (_engrave != null && _engrave.Moving);

        // A pedra que segue o mouse faz as vezes do cursor sobre o item.
        static bool CursorHidden => _overPreview && _placement == null && _pending != null && !Busy;

        // Ponto da tela -> raio da camera da previa, pela imagem que mostra a textura dela.
        static bool RayAt(RectTransform image, Vector2 screen, Camera uiCamera, out Ray ray)
        {
            // ray is set to default first because an out parameter must be assigned on the failing
            // returns too.
            ray = default;
            if (_camera == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(image, screen, uiCamera, out var local)) return false;
            var rect = image.rect;
            // The image is kept square like the texture (EnvelopeParent), so its rect maps
            // straight onto the camera's viewport.
            var viewport = new Vector3((local.x - rect.xMin) / rect.width, (local.y - rect.yMin) / rect.height, 0f);
            // Points outside the image rect give coordinates outside 0..1 and are rejected. For
            // example, xMin -100 and width 200 map local x 50 to 0.75, which passes.
            if (viewport.x < 0 || viewport.x > 1f || viewport.y < 0 || viewport.y > 1f) return false;
            ray = _camera.ViewportPointToRay(viewport);
            return true;
        }

        // O raio no espaco do modelo, onde estao a superficie e as posicoes das runas.
        static Ray ModelRay(Ray ray)
        {
            // Both the origin and a point one unit along the ray are carried into model space, so
            // the direction picks up the model's rotation and scale; Ray normalizes it again.
            var t = _model.transform;
            var origin = t.InverseTransformPoint(ray.origin);
            return new Ray(origin, t.InverseTransformPoint(ray.origin + ray.direction) - origin);
        }

        /// <summary>
        /// Where a rune would sit under the ray: the faces under the whole stone settle its place
        /// and a ring DirSpread times wider its facing, so it does not wobble over every small
        /// facet. It stands upright as the camera sees it, and the rotation turns it from there.
        /// </summary>
        static bool AimAt(Ray ray, out RunePlacement aim)
        {
            // aim stays default when the surface raycast misses.
            aim = default;
            var local = ModelRay(ray);
            if (!_surface.Raycast(local, out var point, out var normal, out var facing)) return false;
            // The stone radius at the current size sets the settle footprint, and DirSpread times
            // it sets the wider ring used for the facing.
            var radius = WeaponGlyphs.StoneRadius(_model, _size);
            _surface.Settle(point, normal, local.direction, facing, radius, radius * DirSpread, out var pos, out var dir);
            aim = new RunePlacement
            {
                Pos = pos,
                Normal = dir,
                Up = _model.transform.InverseTransformDirection(_camera.transform.up),
                Size = _size
            };
            return true;
        }

        // A pedra conta como uma esfera do tamanho dela em volta do centro.
        static bool Hits(GameObject stone, float size, Ray ray)
        {
            // This is a ray–sphere test: the stone center is projected onto the normalized
            // model-space ray, and the closest point must lie in front of the origin and within
            // the stone radius for the given size.
            if (stone == null || _model == null) return false;
            var local = ModelRay(ray);
            // The stone is a child of the model, so its local position is in the ray's space.
            var center = stone.transform.localPosition;
            // along is the distance from the ray origin to the point nearest the center. For
            // example, a center 2 units ahead and 0.05 off the ray hits only if the radius is at
            // least 0.05.
            var along = Vector3.Dot(center - local.origin, local.direction);
            return along > 0f && (local.GetPoint(along) - center).magnitude <= WeaponGlyphs.StoneRadius(_model, size);
        }

        /// <summary>
        /// Final poses the pending stone with _size, so that size is also its hit radius.
        /// </summary>
        static bool OnPlacedStone(Ray ray) => Hits(_pending, _size, ray);

        // A ultima posta na fila ganha quando o raio passa por mais de uma pedra.
        static QueuedRune QueuedStoneAt(Ray ray) =>
            RuneQueue.LastOrDefault(q => Hits(q.Stone, q.Placement?.Size ?? _size, ray));

        // Sem posicao fixa, a mira segue o mouse; fora do item a pedra some e o cursor volta.
        static void Follow(RectTransform image, Vector2 screen, Camera uiCamera)
        {
            // Without a model, a surface or a chosen rune key there is nothing to aim.
            if (_model == null || _surface == null || _runeKey == null) return;
            if (!RayAt(image, screen, uiCamera, out var ray) || !AimAt(ray, out var aim))
            {
                // A miss clears hover only when it was set, so leaving the item triggers one
                // UpdatePending rather than one per frame; that call drops the stone unless a
                // placement is fixed.
                if (_hover == null) return;
                _hover = _hoverTarget = null;
                UpdatePending();
                return;
            }
            // The target is updated on every hit, and Glide moves _hover toward it.
            _hoverTarget = aim;
            // The first hit shows the stone at once; from then on Glide eases it along.
            if (_hover != null) return;
            _hover = aim;
            UpdatePending();
        }

        // A pedra desliza ate a mira em vez de saltar de faceta em faceta.
        static void Glide(float dt)
        {
            if (_hover == null || _hoverTarget == null) return;
            // Near treats two poses as equal when they are within 1e-4 units of each other and
            // their normals and ups are almost parallel.
            bool Near(RunePlacement a, RunePlacement b) => (a.Pos - b.Pos).sqrMagnitude < 1e-8f
                && Vector3.Dot(a.Normal, b.Normal) > 0.99999f && Vector3.Dot(a.Up, b.Up) > 0.99999f;
            var from = _hover.Value;
            var to = _hoverTarget.Value;
            if (Near(from, to)) return;
            // Exponential ease, the same at any frame rate: each GlideTime closes about 63% of
            // the gap.
            var k = 1f - Mathf.Exp(-dt / GlideTime);
            // For example, with dt equal to half of GlideTime, k = 1 - e^-0.5 ≈ 0.39, so the stone
            // covers 39% of the remaining gap this frame. Normal and Up are renormalized because
            // lerped unit vectors come out shorter, and Size jumps straight to the target's value.
            var next = new RunePlacement
            {
                Pos = Vector3.Lerp(from.Pos, to.Pos, k),
                Normal = Vector3.Lerp(from.Normal, to.Normal, k).normalized,
                Up = Vector3.Lerp(from.Up, to.Up, k).normalized,
                Size = to.Size
            };
            // Close enough counts as arrived, so the stone comes to rest.
            _hover = Near(next, to) ? to : next;
            // The new hover only shows when no placement is fixed, since UpdatePending prefers the
            // placement.
            UpdatePending();
        }

        // Clique esquerdo: fixa a runa onde o raio toca o item, com a batida da gravacao.
        static void ClickAt(RectTransform image, Vector2 screen, Camera uiCamera)
        {
            // Busy blocks clicks while a stone drops or an engraving runs.
            if (Busy || _model == null || _surface == null || _runeKey == null) return;
            if (!RayAt(image, screen, uiCamera, out var ray)) return;
            // A click on the stone already set leaves it where it is; anywhere else moves it.
            if (_placement != null && OnPlacedStone(ray)) return;
            if (!AimAt(ray, out var aim))
            {
                // A miss keeps the previous placement and only reports itself in the status text.
                _status.text = Texts("runas_mesa_miss");
                return;
            }
            // Hover and target are set equal to the placement, so Glide has nothing left to ease
            // and the stone rests exactly where the click landed.
            _placement = _hover = _hoverTarget = aim;
            UpdatePending();
            // The strike's stone is the pending one, so UpdatePending keeps its rest in step
            // when the size or rotation changes later.
            if (_pending != null) _engrave = Engrave.Play(_pending, WeaponGlyphs.StoneRadius(_model, _size) * 2.2f);
            _hoverDirty = true;
            RefreshRunes();
            RefreshStats();
            UpdateStatus();
        }

        static void Sparks(Vector3 position, Vector3 normal, float stoneWidth)
        {
            if (_model == null) return;
            // The object is built inactive so the particle system can be fully configured before
            // it plays; it is then activated and played once.
            var sparks = new GameObject("RdY_Faiscas");
            sparks.SetActive(false);
            sparks.layer = PreviewLayer;
            // It is parented under the model while keeping world values; position and facing are
            // then set in world space, with the cone pointing along the normal.
            sparks.transform.SetParent(_model.transform, true);
            sparks.transform.position = position;
            sparks.transform.rotation = Quaternion.LookRotation(normal);
            var system = sparks.AddComponent<ParticleSystem>();
            // Stopping with clear makes sure the system starts empty before configuration.
            system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            // speed scales launch speed, particle size and gravity together, so the burst grows
            // with the larger of GlideTime and _radius.
            float speed = Mathf.Max(GlideTime, _radius);
            var main = system.main;
            main.playOnAwake = false;
            main.loop = false;
            main.duration = EnhanceInterval;
            main.useUnscaledTime = true;
            main.simulationSpace = ParticleSystemSimulationSpace.World;  // o resto da mini-arma balanca no frame
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.25f, 0.75f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.5f, speed * 1.6f);
            main.startSize = new ParticleSystem.MinMaxCurve(speed * 0.006f, speed * 0.013f);
            main.gravityModifier = speed * 0.18f;
            main.maxParticles = 80;
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(3f, 2.4f, 1.1f, 1f), new Color(3f, 1.5f, 0.45f, 1f));

            var emission = system.emission;
            // A zero emission rate plus one burst of 30 to 42 particles at time 0 makes a single
            // shower per call.
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 30, 42) });

            var shape = system.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 70f;
            // The cone radius has a floor of 0.001, so a zero stone width still gives a valid
            // shape.
            shape.radius = Mathf.Max(0.001f, stoneWidth * EnhanceInterval);

            var colors = system.colorOverLifetime;
            colors.enabled = true;
            var fade = new Gradient();
            // Color fades from pale yellow through orange to dark red, while alpha stays near full
            // until 60% of the lifetime and then reaches zero.
            fade.SetKeys(new[] {
                new GradientColorKey(new Color(1f, 0.95f, 0.7f), 0f),
                new GradientColorKey(new Color(1f, 0.6f, 0.2f), 0.5f),
                new GradientColorKey(new Color(0.8f, 0.25f, 0.05f), 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0.9f, 0.6f), new GradientAlphaKey(0f, 1f) });
            colors.color = new ParticleSystem.MinMaxGradient(fade);

            var size = system.sizeOverLifetime;
            size.enabled = true;
            // Particles shrink linearly to 30% of their start size.
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0, 1f, 1, 0.3f));

            var renderer = sparks.GetComponent<ParticleSystemRenderer>();
            // Stretched billboards draw each spark as a short streak along its velocity.
            renderer.renderMode = ParticleSystemRenderMode.Stretch;
            renderer.velocityScale = 0.035f;
            renderer.lengthScale = 2f;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            // The material is built once and shared by every spark object. If the shader is not
            // found, the renderer keeps its default material.
            if (_sparkMaterial == null)
            {
                var shader = Shader.Find("Sprites/Default");
                if (shader != null) _sparkMaterial = new Material(shader) { mainTexture = GlowSprite().texture, name = "RdY_Faiscas" };
            }
            if (_sparkMaterial != null) renderer.sharedMaterial = _sparkMaterial;

            sparks.SetActive(true);
            system.Play();
            // The object is destroyed after 1.5 s, which is past the longest particle lifetime of
            // 0.75 s.
            Object.Destroy(sparks, 1.5f);
        }

        /// <summary>
        /// Plays the altar's engrave effect at the current station.
        /// </summary>
        static void PlayStrike() { AltarFx.AtAltar(AltarFx.Action.Engrave, _station); }

        // Audio local na interface (spatialBlend 0), na mistura da GUI.
        static void PlaySynthStrike()
        {
            // The AudioSource is created once on the root and then reused.
            if (_root == null) return;
            if (_audio == null)
            {
                _audio = _root.gameObject.AddComponent<AudioSource>();
                _audio.playOnAwake = false;
                _audio.spatialBlend = 0f;
                try
                {
                    // The GUI mixer group is read from AudioMan's private field by reflection. A
                    // missing field or instance leaves the default output, and an exception is
                    // logged as a warning.
                    var guiMixer = AccessTools.Field(typeof(AudioMan), "m_guiMixer");
                    if (guiMixer != null && AudioMan.instance != null)
                        _audio.outputAudioMixerGroup = guiMixer.GetValue(AudioMan.instance) as UnityEngine.Audio.AudioMixerGroup;
                }
                catch (System.Exception e)
                {
                    Jotunn.Logger.LogWarning($"Altar: mistura de som da interface não encontrada ({e.Message}).");
                }
            }
            // The clip is synthesized on first use and cached for later strikes.
            if (_strikeClip == null) _strikeClip = StrikeClip();
            _audio.PlayOneShot(_strikeClip, 0.9f);
        }

        // O clipe da martelada: a batida de ruido nos primeiros 6 ms, o tom grave,
        // os parciais metalicos e a cauda de ruido, mais um punhado de faiscas,
        // rajadinhas agudas decaindo em ~1,2 ms.
        static AudioClip StrikeClip()
        {
            const int samples = 48510;   // 1.1 s
            var data = new float[samples];
            // The fixed seed 11 makes the noise and spark timing identical on every call.
            var random = new System.Random(11);
            float Noise() => (float)random.NextDouble() * 2f - 1f;
            var formants = new[] { 1f, 1.52f, 2.33f, 2.97f, 3.81f, 4.69f };
            var gains = new[] { 1f, 0.7f, 0.55f, 0.42f, 0.3f, 0.2f };
            var decays = new[] { 0.3f, 0.24f, 0.19f, 0.15f, 0.11f, 0.08f };
            int count = 34;   // o punhado de faiscas do clique
            var sparkAt = new int[count];
            var sparkLevel = new float[count];
            var sparkTone = new float[count];
            for (int i = 0; i < count; i++)
            {
                float roll = (float)random.NextDouble();
                // Spark times start 15 ms in and spread over up to 600 ms more, with the power 1.7
                // bunching them early. For example, roll 0.5 gives 0.5^1.7 ≈ 0.308, so 0.015 +
                // 0.185 = 0.200 s, which is sample 8806.
                sparkAt[i] = (int)((0.015f + 0.6f * Mathf.Pow(roll, 1.7f)) * 44100);
                // Later sparks (higher roll) get a lower ceiling, down to 40% of the random part
                // at roll 1.
                sparkLevel[i] = 0.12f + 0.25f * (float)random.NextDouble() * (1f - roll * 0.6f);
                // Spark pitch falls between 4200 and 7400 Hz.
                sparkTone[i] = 4200f + 3200f * (float)random.NextDouble();
            }
            float prevWhite = 0f, prevNoise = 0f, peak = 0f;
            for (int n = 0; n < samples; n++)
            {
                float t = n / 44100f;
                float v = 0f;
                // The low thud is a 105 Hz sine with a 30 ms decay constant.
                v += 0.9f * Mathf.Sin(2f * Mathf.PI * 105f * t) * Mathf.Exp(-t / 0.03f);
                // During the first 6 ms, a noise click fades linearly to zero.
                if (t < 0.006f) v += Noise() * (1f - t / 0.006f) * 1.1f;
                for (int i = 0; i < formants.Length; i++)
                {
                    // There are six partials at 1050 Hz times each ratio. Each one adds a second
                    // sine 2.1 + i Hz higher with phase offset i, so the two beat against each
                    // other.
                    float f = 1050f * formants[i];
                    v += 0.55f * gains[i] * Mathf.Exp(-t / decays[i]) * (Mathf.Sin(2f * Mathf.PI * f * t) + 0.6f * Mathf.Sin(2f * Mathf.PI * (f + 2.1f + i) * t + i));
                }
                float white = Noise();
                // Differencing successive white samples tilts the noise toward high frequencies;
                // this tail rises over about 20 ms and dies away over about 0.3 s.
                prevNoise = white - prevWhite;
                prevWhite = white;
                v += 0.1f * prevNoise * (1f - Mathf.Exp(-t / 0.02f)) * Mathf.Exp(-t / 0.3f);
                data[n] = v;
            }
            for (int i = 0; i < count; i++)
                for (int k = 0, length = 264; k < length && sparkAt[i] + k < samples; k++)
                {
                    float dt = k / 44100f;
                    float env = Mathf.Exp(-dt / 0.0012f);
                    data[sparkAt[i] + k] += sparkLevel[i] * env * (Mathf.Sin(2f * Mathf.PI * sparkTone[i] * dt) + 0.5f * Noise());
                }
            for (int n = 0; n < samples; n++)
            {
                float t = n / 44100f;
                // The last 150 ms fade linearly: from 0.95 s the gain falls from 1 to 0 at 1.1 s.
                if (t > 1.1f - 0.15f) data[n] *= (1.1f - t) / 0.15f;
                peak = Mathf.Max(peak, Mathf.Abs(data[n]));
            }
            // The buffer is normalized so the loudest sample is 0.75; for example, a peak of 2.5
            // gives scale 0.3. A silent buffer keeps scale 1.
            float scale = peak > 0f ? 0.75f / peak : 1f;
            for (int n = 0; n < samples; n++) data[n] *= scale;
            // read is the next sample the reader callback hands out. The position callback moves
            // it, and requests past the end are filled with zeros.
            int read = 0;
            return AudioClip.Create("RdY_RunaMartelada", samples, 1, 44100, false,
                new AudioClip.PCMReaderCallback(d =>
                {
                    for (int i = 0; i < d.Length; i++) d[i] = read + i < samples ? data[read + i] : 0f;
                    read += d.Length;
                }),
                new AudioClip.PCMSetPositionCallback(p => { read = p; }));
        }

        // O fator com que o Eitr Refinado aumenta as chances de mais espacos (config)
        static float RefinedBoost => 1f + Plugin.Settings.ReforjaBonusRefinado.Value / 100f;

        /// <summary>
        /// English texts for the reforge tab. Placeholders {0}, {1} and {2} are filled from the
        /// format arguments passed to Texts.
        /// </summary>
        public static Dictionary<string, string> ReforgeTextsEn() => new Dictionary<string, string> {
            ["runas_ref_title"]     = "Carved items without runes",
            ["runas_ref_none"]      = "No item can be reforged: it must have rune sockets (carved with a chisel), no runes, and not be an accessory.",
            ["runas_ref_panel"]     = "Reforge",
            ["runas_ref_select"]    = "Choose an item on the left.",
            ["runas_ref_sockets"]   = "{0} sockets",
            ["runas_ref_sockets_one"]= "1 socket",
            ["runas_ref_current"]   = "Now: {0} of {1} possible.",
            ["runas_ref_chances"]   = "Chances:",
            ["runas_ref_fuel"]      = "Eitr used:",
            ["runas_ref_refined_note"] = "Refined Eitr: chances of more sockets than now are {0}% higher.",
            ["runas_ref_costs"]     = "Reforge costs:",
            ["runas_ref_button"]    = "Reforge",
            ["runas_ref_full"]      = "This item already has the maximum number of sockets: it can't be reforged.",
            ["runas_ref_up"]        = "{0}: {1} → {2} sockets!",
            ["runas_ref_same"]      = "{0}: still {1} sockets.",
            ["runas_ref_down"]      = "{0}: {1} → {2} sockets.",
        };

        /// <summary>
        /// Portuguese counterpart with the same keys, so a new key needs an entry in both
        /// dictionaries.
        /// </summary>
        public static Dictionary<string, string> ReforgeTextsPt() => new Dictionary<string, string> {
            ["runas_ref_title"]     = "Itens entalhados sem runas",
            ["runas_ref_none"]      = "Nenhum item pode ser reforjado: ele precisa ter espaços rúnicos (entalhado com um cinzel), nenhuma runa, e não ser acessório.",
            ["runas_ref_panel"]     = "Reforja",
            ["runas_ref_select"]    = "Escolha um item à esquerda.",
            ["runas_ref_sockets"]   = "{0} espaços",
            ["runas_ref_sockets_one"]= "1 espaço",
            ["runas_ref_current"]   = "Atual: {0} de {1} possíveis.",
            ["runas_ref_chances"]   = "Chances:",
            ["runas_ref_fuel"]      = "Eitr usado:",
            ["runas_ref_refined_note"] = "Eitr Refinado: as chances de mais espaços que o atual ficam {0}% maiores.",
            ["runas_ref_costs"]     = "Custos da reforja:",
            ["runas_ref_button"]    = "Reforjar",
            ["runas_ref_full"]      = "Este item já tem o máximo de espaços: não pode mais ser reforjado.",
            ["runas_ref_up"]        = "{0}: {1} → {2} espaços!",
            ["runas_ref_same"]      = "{0}: continua com {1} espaços.",
            ["runas_ref_down"]      = "{0}: {1} → {2} espaços.",
        };

        /// <summary>
        /// The singular key is used only for exactly one socket; for example, 3 formats
        /// "runas_ref_sockets" with 3.
        /// </summary>
        static string SocketsText(int n) => n == 1 ? Texts("runas_ref_sockets_one") : Texts("runas_ref_sockets", n);

        /// <summary>
        /// Only listable items still below their maximum sockets can be reforged.
        /// </summary>
        static bool CanReforge(ItemDrop.ItemData item) =>
            Listable(item) && SocketData.GetSocketCount(item) < MaxOf(item);

        // Itens entalhados sem runas, de arma ou de armadura (nao acessorios).
        static bool Listable(ItemDrop.ItemData item)
        {
            // Items with no sockets, or with any rune set, are left out.
            if (item == null || SocketData.GetSocketCount(item) == 0 || SocketData.HasAnyRune(item)) return false;
            var group = ItemClassifier.Classify(item);
            // Only the Pequeno and Grande groups pass, so no other group is ever listed.
            return group == SocketGroup.Pequeno || group == SocketGroup.Grande;
        }

        static int MaxOf(ItemDrop.ItemData item) =>
            ItemClassifier.MaxSockets(ItemClassifier.Classify(item), item);

        static int ReforgeCost(ItemDrop.ItemData item, bool refined)
        {
            // Items whose maximum exceeds 4 pay the big cost; for example, max 6 reads the Grande
            // setting and max 4 the Pequeno one.
            bool big = MaxOf(item) > 4;
            var s = Plugin.Settings;
            return refined ? (big ? s.ReforjaRefinadoGrande.Value : s.ReforjaRefinadoPequeno.Value)
                           : (big ? s.ReforjaVolatilGrande.Value : s.ReforjaVolatilPequeno.Value);
        }

        static double[] ReforgeChances(ItemDrop.ItemData item, bool refined)
        {
            int max = MaxOf(item);
            int current = SocketData.GetSocketCount(item);
            // Index i of the chances holds the chance of ending with i + 1 sockets.
            var chances = SocketRoller.Chances(ItemClassifier.Classify(item), max);
            if (!refined) return chances;
            // Eitr refinado desloca as chances para mais espacos: a fatia dos que
            // resultariam em mais espacos que o atual cresce pelo bonus (relativo),
            // tirada dos demais e limitada ao que eles tem para doar.
            double loss = 0, gain = 0;
            // loss sums the chances above the current count, and gain sums those at or below it.
            for (int i = 0; i < chances.Length; i++)
            {
                if (i + 1 > current) loss += chances[i]; else gain += chances[i];
            }
            // If either side is empty there is nothing to shift, so the base chances come back
            // unchanged.
            if (loss <= 0 || gain <= 0) return chances;   // item no limite: refinado so gasta a mais
            // Worked example: chances 50/30/20, current 1, bonus 25%. Then loss is 50, gain is 50
            // and lend is min(12.5, 50) = 12.5. The result is 37.5/37.5/25, which still sums to
            // 100.
            double lend = System.Math.Min(loss * (RefinedBoost - 1), gain);
            var refinedChances = new double[chances.Length];
            for (int i = 0; i < chances.Length; i++)
            {
                // Each side scales by a common factor, so the total stays the same and the
                // proportions within each side are kept.
                refinedChances[i] = (i + 1 > current)
                    ? chances[i] * (1 + lend / loss)
                    : chances[i] * (1 - lend / gain);
            }
            return refinedChances;
        }

        static int RollChances(double[] chances)
        {
            // Random.value can reach 1, so n runs up to the full sum.
            double n = UnityEngine.Random.value * System.Linq.Enumerable.Sum(chances);
            for (int i = 0; i < chances.Length; i++)
            {
                n -= chances[i];
                // The method returns a socket count, not an index. For example, chances
                // 37.5/37.5/25 with value 0.5 give n = 50, which drops below zero at the second
                // entry, so the result is 2.
                if (n < 0) return i + 1;
            }
            // This is reached only when n never drops below zero, as at value 1, and gives the top
            // count.
            return chances.Length;
        }

        // Refinado e item do jogo: o nome dele chega resolvido do prefab.
        static string FuelToken(bool refined) =>
            refined ? ObjectDB.instance?.GetItemPrefab(RefinedEitr)?.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_name : null;

        static int FuelHave(bool refined)
        {
            // Volatile Eitr is counted by Enhancements.EitrIn(null). Refined Eitr is counted by
            // matching the prefab's shared name in the altar store, or is 0 without the prefab.
            if (!refined) return Enhancements.EitrIn(null);
            var token = FuelToken(true);
            return token != null ? AltarStore.Count(i => i.m_shared.m_name == token) : 0;
        }

        static Sprite FuelIcon(bool refined) => refined
            ? ObjectDB.instance?.GetItemPrefab(RefinedEitr)?.GetComponent<ItemDrop>()?.m_itemData?.GetIcon()
            : EitrIcon();

        /// <summary>
        /// Without the prefab, the raw RefinedEitr string is passed to Localize.
        /// </summary>
        static string FuelName(bool refined) => refined
            ? Localization.instance.Localize(FuelToken(true) ?? RefinedEitr)
            : Texts("runas_item_eitr_volatil");


        // Coluna "itens entalhados" a esquerda; painel do item e botao de reforja a direita.

        static RectTransform BuildReforgeView()
        {
            var view = Layer("Reforja");
            var left = Area(view, new Vector2(Margin, Margin), new Vector2(-428f, Top), Vector2.zero, Vector2.one);
            Label(left, Texts("runas_ref_title"), Vector2.zero, 600f);
            _reforgeList = ScrollList(left, Vector2.zero, new Vector2(0, -30f), 6f);

            var right = Area(view, new Vector2(-408f, Margin), new Vector2(-28f, Top), new Vector2(1, 0), Vector2.one);
            Label(right, Texts("runas_ref_panel"), Vector2.zero, 380f);
            var panelObject = new GameObject("Menu", typeof(RectTransform), typeof(Image), typeof(VerticalLayoutGroup));
            _reforgePanel = (RectTransform)panelObject.transform;
            _reforgePanel.SetParent(right, false);
            Place(_reforgePanel, Vector2.zero, Vector2.one, new Vector2(0, 58f), new Vector2(0, -30f));
            var panelImage = panelObject.GetComponent<Image>();
            panelImage.sprite = EquipmentPanel.RoundedSprite(); panelImage.type = Image.Type.Sliced;
            panelImage.color = new Color(0f, 0f, 0f, 0.18f);
            var panelLayout = panelObject.GetComponent<VerticalLayoutGroup>();
            panelLayout.padding = new RectOffset(14, 14, 12, 12); panelLayout.spacing = 6f;
            panelLayout.childControlWidth = panelLayout.childControlHeight = true;
            panelLayout.childForceExpandWidth = true; panelLayout.childForceExpandHeight = false;

            // The button runs DoReforge; its label is set here, and its enabled look is set by
            // PaintButton on each panel refresh.
            _reforgeButton = SmallButton(right, DoReforge, out _reforgeText);
            _reforgeText.text = Texts("runas_ref_button"); _reforgeText.fontSize = 19f;
            Place((RectTransform)_reforgeButton.transform, Vector2.zero, new Vector2(1f, 0), Vector2.zero, new Vector2(0, EngraveHeight));

            // The view starts inactive.
            view.gameObject.SetActive(false);
            return view;
        }

        // Reavalia o que pode ser reforjado e descarta um item que saiu do inventario
        static void RefreshReforge()
        {
            if (_reforgeList == null) return;
            // The list is rebuilt from scratch on every call.
            ClearChildren(_reforgeList);
            // Without a local player the list is empty.
            var inventory = ((Humanoid)Player.m_localPlayer)?.GetInventory();
            var items = inventory == null ? new List<ItemDrop.ItemData>()
                : inventory.GetAllItems().Where(CanReforge).OrderBy(NameOf).ToList();
            // A selected item that left the inventory or can no longer be reforged is dropped, and
            // the first listed item is picked instead.
            if (_reforgeItem != null && !items.Contains(_reforgeItem)) _reforgeItem = null;
            if (_reforgeItem == null) _reforgeItem = items.FirstOrDefault();

            if (items.Count == 0)
            {
                EmptyText(_reforgeList, Texts("runas_ref_none"));
            }
            else
            {
                var grid = WorkGrid(_reforgeList, new Vector2(SquareSize, SquareSize), 6, false);
                foreach (var item in items)
                {
                    // The click handler captures this item.
                    var i = item;
                    int current = SocketData.GetSocketCount(i), max = MaxOf(i);
                    bool full = current >= max;
                    // Each card shows current/max sockets. Clicking a different item selects it
                    // and rebuilds the whole view.
                    SquareCard(grid, i.GetIcon(), NameOf(i),
                        full ? new Color(0.6f, 0.6f, 0.63f) : Color.white,
                        $"<color=#C8C8CC>{current}/{max}</color>",
                        null, 1, 0,
                        i == _reforgeItem,
                        () => { if (i == _reforgeItem) return; _reforgeItem = i; RefreshReforge(); },
                        null, full ? 0.75f : 1f);
                }
            }
            // The panel is refreshed last so it reflects the selection just settled.
            RefreshReforgePanel();
        }

        static void RefreshReforgePanel()
        {
            if (_reforgePanel == null) return;
            ClearChildren(_reforgePanel);
            var item = _reforgeItem;
            if (item == null)
            {
                // With no selection, the panel shows a prompt and the button is disabled.
                PanelText(_reforgePanel, Texts("runas_ref_select"), 15f, Muted, "Roboto.ttf");
                PaintButton(_reforgeButton, _reforgeText, false);
                return;
            }

            // Icone + nome lado a lado
            int current = SocketData.GetSocketCount(item), max = MaxOf(item);
            var head = new GameObject("Item", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(LayoutElement));
            var headRect = (RectTransform)head.transform;
            headRect.SetParent(_reforgePanel, false);
            head.GetComponent<LayoutElement>().minHeight = 44f;
            var headLayout = head.GetComponent<HorizontalLayoutGroup>();
            headLayout.childAlignment = TextAnchor.MiddleLeft; headLayout.spacing = BraidHeight;
            headLayout.childControlWidth = headLayout.childControlHeight = true;
            headLayout.childForceExpandWidth = headLayout.childForceExpandHeight = false;
            InlineIcon(headRect, item.GetIcon(), 40f);
            var nameText = EquipmentPanel.NewText(headRect, NameOf(item), 18f, Gold, TMPro.TextAlignmentOptions.Left, "Alegreya.ttf");
            nameText.textWrappingMode = TMPro.TextWrappingModes.Normal;
            nameText.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
            PanelText(_reforgePanel, Texts("runas_ref_current", current, max), 14f, new Color(0.85f, 0.85f, 0.88f), "Roboto.ttf");

            // A full item shows a notice in red and the button stays off.
            if (current >= max)
            {
                PanelText(_reforgePanel, "<color=" + RedHex + ">" + Texts("runas_ref_full") + "</color>", 14f, Color.white, "Roboto.ttf");
                PaintButton(_reforgeButton, _reforgeText, false);
                return;
            }

            Spacer(_reforgePanel, 4f);
            PanelText(_reforgePanel, Texts("runas_ref_chances"), 15f, Gold, "Alegreya.ttf");
            var chances = ReforgeChances(item, _useRefined);
            var rows = new System.Text.StringBuilder();
            for (int i = 0; i < chances.Length; i++)
            {
                int n = i + 1;
                // Each row is colored by how it compares with the current count: the same count
                // gold, more green, fewer grey. The <pos=60%> tag lines the percentages up in one
                // column.
                string color = n == current ? "#D9A85C" : n > current ? "#6FDC5A" : "#9A9AA0";
                if (rows.Length > 0) rows.Append('\n');
                rows.Append($"<color={color}>{SocketsText(n)}<pos=60%>{chances[i]:0.#}%</color>");
            }
            PanelText(_reforgePanel, rows.ToString(), 14f, Color.white, "Roboto.ttf").lineSpacing = 6f;

            Spacer(_reforgePanel, 4f);
            PanelText(_reforgePanel, Texts("runas_ref_fuel"), 15f, Gold, "Alegreya.ttf");
            var fuelHost = new GameObject(RefinedEitr, typeof(RectTransform), typeof(LayoutElement));
            var fuelRect = (RectTransform)fuelHost.transform;
            fuelRect.SetParent(_reforgePanel, false);
            fuelHost.GetComponent<LayoutElement>().minHeight = 34f;
            var fuelDrop = new Dropdown(fuelRect, Vector2.zero, 352f);
            var fuelLabels = new List<string>();
            // Dropdown index 0 is volatile Eitr and index 1 is refined. A fuel the player cannot
            // afford gets a grey label but can still be chosen.
            foreach (bool refined in new[] { false, true })
            {
                fuelLabels.Add(FuelHave(refined) >= ReforgeCost(item, refined) ? FuelName(refined) : "<color=#8A8A90>" + FuelName(refined) + "</color>");
            }
            fuelDrop.SetIcons(new System.Collections.Generic.List<Sprite> { FuelIcon(false), FuelIcon(true) });
            // The width fits the icon, the wider of the two names and some padding.
            fuelDrop.SetWidth(40f + Mathf.Max(fuelDrop.Measure(FuelName(false)), fuelDrop.Measure(FuelName(true))) + 38f);
            // Picking a fuel stores the choice and rebuilds the panel, which updates the chances,
            // the note, the cost and the button state.
            fuelDrop.Set(fuelLabels[_useRefined ? 1 : 0], fuelLabels, i => { _useRefined = i == 1; RefreshReforgePanel(); }, _useRefined ? 1 : 0);
            if (_useRefined)
                PanelText(_reforgePanel, Texts("runas_ref_refined_note", Plugin.Settings.ReforjaBonusRefinado.Value.ToString("0.#")),
                    12.5f, new Color(0.72f, 0.72f, 0.76f), "Roboto.ttf");
            Spacer(_reforgePanel, 4f);
            PanelText(_reforgePanel, Texts("runas_ref_costs"), 15f, Gold, "Alegreya.ttf");
            // The cost row shows need / have, with have in red when short.
            int cost = ReforgeCost(item, _useRefined), have = FuelHave(_useRefined);
            IconRow(_reforgePanel, FuelIcon(_useRefined), FuelName(_useRefined),
                $"<color=#E6E6E9>×{cost}</color> <color=#9A9AA0>/</color> <color=" + (have >= cost ? "#E6E6E9" : RedHex) + $">{have}</color>",
                null, 14.5f);
            // The button is enabled only when the stored fuel covers the cost.
            PaintButton(_reforgeButton, _reforgeText, have >= cost);
        }
    }
}
