using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace RunasDeYggdrasil.Runes
{
    // The runes of a weapon drawn on its blade in the third person. The glyph is a
    // child of the item's instance, so Valheim carries it through the hand bone, the
    // sheathe bone and raise/stow together with the weapon.
    internal static class WeaponGlyphs
    {
        // The name is both the tag that tells our children apart and the handle to
        // remove only them.
        private const string Prefix = "RdY_Runa";
        private const float Stroke = 2.6f;
        private const float Glow = 4f;
        /// <summary>
        /// The halo's stroke and glow are wider than the symbol's, so its rim shows around the
        /// symbol drawn over it.
        /// </summary>
        private const float HaloStroke = 4.5f;
        private const float HaloGlow = 11f;

        /// <summary>
        /// Keyed by rune Id, plus "|brilho" for the halo. An entry whose sprite Unity has destroyed
        /// compares equal to null and is built again.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, Sprite> Sprites = new System.Collections.Generic.Dictionary<string, Sprite>();
        // A material per render queue. Materials are shared across vanilla effects, so
        // the queue cannot be raised on them.
        private static readonly System.Collections.Generic.Dictionary<int, Material> GlyphMaterials = new System.Collections.Generic.Dictionary<int, Material>();
        /// <summary>
        /// Every signature starts with this number, so bumping it makes every item rebuild on its
        /// next visual update.
        /// </summary>
        private static int _version;
        /// <summary>
        /// Null until the first StoneSource call. It is rebuilt while the Stone mesh is missing and
        /// the ObjectDB exists.
        /// </summary>
        private static Stone _stone;

        // The stone is half the weapon's width, laid flat so the whole rune reads from
        // the blade's plane. GlyphScale is the size of the sigil within the stone,
        // Flatten the stone's thickness against its width.
        private const float StoneScale = 0.5f;
        private const float Flatten = 0.32f;
        private const float GlyphScale = 0.62f;

        /// <summary>
        /// Removes nothing itself. The redraw happens on the next UpdateEquipmentVisuals, when the
        /// stored signatures no longer match.
        /// </summary>
        public static void Invalidate()
        {
            _version++;
        }

        private static ModConfig S => Plugin.Settings;

        // Called after VisEquipment has laid the equipment out. Only the local
        // player's items get runes.
        [HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.UpdateEquipmentVisuals))]
        private static class VisualsPatch
        {
            private static void Postfix(VisEquipment __instance)
            {
                // This cheap field test comes before GetComponent, which runs for every
                // character's equipment update.
                if (!__instance.m_isPlayer)
                {
                    return;
                }
                var player = __instance.GetComponent<Player>();
                if (player == null || player != Player.m_localPlayer)
                {
                    return;
                }
                // An exception from one item skips the remaining Apply calls for this update, but
                // it is logged here instead of escaping into VisEquipment's update.
                try
                {
                    Apply(__instance.m_rightItemInstance, player.m_rightItem);
                    Apply(__instance.m_leftItemInstance, player.m_leftItem);
                    // Hidden items put their visual on the matching Back instance.
                    Apply(__instance.m_rightBackItemInstance, player.m_hiddenRightItem);
                    Apply(__instance.m_leftBackItemInstance, player.m_hiddenLeftItem);
                }
                catch (System.Exception e)
                {
                    Jotunn.Logger.LogWarning("Runas no item: " + e.Message);
                }
            }
        }

        // Rebuilds the runes on an item's instance only when its signature changed.
        private static void Apply(GameObject instance, ItemDrop.ItemData item)
        {
            if (instance == null)
            {
                return;
            }
            // Unloaded settings or an unset option count as on. Only an explicit false turns the
            // runes off.
            bool wanted = item != null && S?.RunasNaArma?.Value != false;
            // Off, the signature is the bare version, so the item is cleared once and then left
            // alone until Invalidate.
            string signature = wanted ? Signature(item) : _version.ToString();
            var marker = instance.GetComponent<Marker>();
            if (marker != null && marker.Signature == signature)
            {
                return;
            }
            if (marker == null)
            {
                marker = instance.AddComponent<Marker>();
            }
            marker.Signature = signature;
            // Clear runs before Build, so a rebuild never stacks a second set of runes on the
            // item.
            Clear(instance);
            if (wanted)
            {
                // -1 leaves the new objects' layers untouched.
                Build(instance, item, -1);
            }
        }

        // Placement is part of the signature: a socket made after the visual was
        // built has to redraw it.
        private static string Signature(ItemDrop.ItemData item)
        {
            // Version 3 with two runes gives "3|<rune0>@<placement0>|<rune1>@<placement1>".
            var key = new System.Text.StringBuilder(_version.ToString());
            var runes = Sockets.SocketData.GetRunes(item);
            for (int i = 0; i < runes.Count; i++)
            {
                key.Append('|').Append(runes[i]).Append('@').Append(RunePlacement.Signature(item, i));
            }
            return key.ToString();
        }

        // Removes every rune child of the instance, stones and glyphs alike.
        public static void Clear(GameObject instance)
        {
            // A snapshot of the children. Destroy only takes effect at the end of the frame, so
            // the old children still exist while Build adds the new ones.
            foreach (var child in instance.transform.Cast<Transform>().ToList())
            {
                // Only direct children are tested. The prefixed holder takes its stone and glyphs
                // along with it.
                if (child.name.StartsWith(Prefix))
                {
                    Object.Destroy(child.gameObject);
                }
            }
        }

        public static void Build(GameObject instance, ItemDrop.ItemData item, int layer)
        {
            var runes = Sockets.SocketData.GetRunes(item);
            for (int i = 0; i < runes.Count; i++)
            {
                // A rune that fails to decode, or has no placement for its index, is skipped. The
                // index still advances, so later runes keep their own slots.
                if (!RuneSocket.TryDecode(runes[i], out var rune, out var tier) || !RunePlacement.TryGet(item, i, out var placement))
                {
                    continue;
                }
                AddStone(instance, rune, tier, placement, layer);
            }
        }

        // The vanilla Stone's mesh and materials as the rune's setting, with the
        // rune's glow and symbol drawn over its face. A negative layer leaves the
        // layers as they are.
        public static GameObject AddStone(GameObject instance, RuneDefinition rune, RuneTier tier, RunePlacement p, int layer)
        {
            var source = StoneSource();
            // A null rune gives "RdY_Runa_Lugar": still prefixed, so Clear and IsRune find it. It
            // gets the stone only, since the glyphs need a rune.
            var holder = new GameObject("RdY_Runa_" + (rune != null ? rune.Id : "Lugar"));
            Transform anchor = holder.transform;
            // The stone is a child of the weapon's own instance, so it moves, turns and
            // animates with it.
            anchor.SetParent(instance.transform, false);
            // Parented with worldPositionStays false first, so Pose's values are local to the
            // weapon.
            Pose(instance, anchor, p);
            // Without the Stone mesh, only the glyphs are drawn.
            if (source.Mesh != null)
            {
                var pebble = new GameObject("RdY_Runa_Pedra");
                Transform stone = pebble.transform;
                stone.SetParent(anchor, false);
                stone.localRotation = source.Rotation;
                // Scaled to a unit box and centred on the anchor.
                stone.localScale = source.Normalize;
                // Bounds centre (0, 0.1, 0) and size (0.2, 0.4, 0.1) give Normalize (5, 2.5, 10).
                // The scaled centre (0, 0.25, 0) is rotated and negated, putting the mesh's centre
                // on the anchor. The anchor's scale then sets the real size.
                stone.localPosition = -(source.Rotation * Vector3.Scale(source.Center, source.Normalize));
                pebble.AddComponent<MeshFilter>().sharedMesh = source.Mesh;
                var renderer = pebble.AddComponent<MeshRenderer>();
                renderer.sharedMaterials = source.Materials;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                // Tinted after the rune's colour.
                var block = new MaterialPropertyBlock();
                renderer.GetPropertyBlock(block);
                block.SetColor("_Color", StoneTint(rune));
                renderer.SetPropertyBlock(block);
                if (layer >= 0)
                {
                    pebble.layer = layer;
                }
            }
            if (layer >= 0)
            {
                holder.layer = layer;
            }

            if (rune == null)
            {
                return holder;
            }
            var c = rune.Color;
            // Superior 2.4, Comum 2.0, any other tier 1.7. Channels can pass 1: a red of 0.5
            // becomes 1.2 at Superior.
            float boost = tier == RuneTier.Superior ? 2.4f : tier == RuneTier.Comum ? 2.0f : 1.7f;
            // The unit stone spans z from -0.5 to 0.5 along the slot's normal. The halo at 0.515
            // and the symbol at 0.52 sit just off its face, and sorting order 1 keeps the symbol
            // over the halo.
            var halo = Glyph(anchor, "RdY_Runa_Brilho", SpriteFor(rune, true), 0.515f, new Color(c.r * 1.4f, c.g * 1.4f, c.b * 1.4f, 0.75f), 0);
            var symbol = Glyph(anchor, "RdY_Runa_Simbolo", SpriteFor(rune, false), 0.52f, new Color(c.r * boost, c.g * boost, c.b * boost, 1f), 1);
            // Called after the glyphs exist. DrawAboveEffects skips prefixed renderers, so these
            // glyphs never raise each other's queue.
            DrawAboveEffects(instance, halo);
            DrawAboveEffects(instance, symbol);

            if (layer >= 0)
            {
                halo.gameObject.layer = symbol.gameObject.layer = layer;
            }
            return holder;
        }

        // Sits the stone on the slot, facing along the slot's normal with its up
        // along the slot's up.
        public static void Pose(GameObject instance, Transform stone, RunePlacement p)
        {
            Vector3 normal = p.Normal.normalized;
            Vector3 up = Vector3.ProjectOnPlane(p.Up, normal);
            if (up.sqrMagnitude < 1e-6f)
            {
                // A slot up parallel to the normal leaves nothing after projection. World up is
                // used instead, or forward when the normal is within about 26° of vertical, so
                // LookRotation always gets a usable up.
                up = Vector3.ProjectOnPlane(Mathf.Abs(normal.y) < 0.9f ? Vector3.up : Vector3.forward, normal);
            }
            up.Normalize();
            float parentScale = ParentScale(instance);
            // What reads on the blade: the runes span a good part of its width and the
            // stone is flattened against it. The placement's size turns both together.
            float width = StoneSource().Width * 0.5f * p.Size;
            float thickness = width * Flatten;
            // Sunken a tenth of its thickness, so it rests in the metal instead of
            // floating off it. Its own scale is back against the item's average
            // scale, so the rune keeps its size wherever the item is scaled.
            stone.localPosition = p.Pos + normal * (thickness * 0.1f / parentScale);
            stone.localRotation = Quaternion.LookRotation(normal, up);
            stone.localScale = new Vector3(width, width, thickness) / parentScale;
        }

        // How big the rune leaves the stone, for the Craft window to show where it
        // will fit before the weapon is in the hand.
        public static float StoneRadius(GameObject instance, float size)
        {
            // This is half the width Pose gives: Width 0.2, size 1 and scale 1 give 0.05.
            return StoneSource().Width * 0.5f * size * StoneScale / ParentScale(instance);
        }

        // An axis-aligned bounds in local space is wrong under non-uniform scale
        // unless the rotation is unsheared; the average of the parent's scale is
        // the honest estimate.
        private static float ParentScale(GameObject instance)
        {
            var s = instance.transform.lossyScale;
            // Abs keeps mirrored axes from cancelling, and the floor keeps the divisions finite at
            // zero scale. A scale of (1, -2, 3) gives 2.
            return Mathf.Max(1e-4f, (Mathf.Abs(s.x) + Mathf.Abs(s.y) + Mathf.Abs(s.z)) / 3f);
        }

        // Glyph sprites per rune, cached.
        private static Sprite SpriteFor(RuneDefinition rune, bool halo)
        {
            string key = rune.Id + (halo ? "|brilho" : "");
            if (!Sprites.TryGetValue(key, out var sprite) || sprite == null)
            {
                Sprites[key] = sprite = halo ? RuneIcon.GlyphOnly(rune, HaloStroke, HaloGlow) : RuneIcon.GlyphOnly(rune, Stroke, 4f);
            }
            return sprite;
        }

        /// <summary>
        /// z is in the unit stone's frame. x and y cover 0.62 of the stone's width, and z scale
        /// does not affect a flat sprite.
        /// </summary>
        private static UnityEngine.SpriteRenderer Glyph(Transform stone, string name, Sprite sprite, float z, Color color, int order)
        {
            var go = new GameObject(name);
            Transform t = go.transform;
            t.SetParent(stone, false);
            t.localPosition = new Vector3(0, 0, z);
            t.localScale = new Vector3(GlyphScale, GlyphScale, 1f);
            var sr = go.AddComponent<UnityEngine.SpriteRenderer>();
            sr.sprite = sprite;
            sr.color = color;
            sr.sortingOrder = order;
            return sr;
        }

        // The pebble with a tint from the sigil's own colour: light and barely any
        // colour, so the glyph is the piece's light.
        private static Color StoneTint(RuneDefinition rune)
        {
            // A rune with no element, or no rune, gets hue 0.6 at saturation 0.08. An element
            // keeps the rune's hue at saturation 0.1, and brightness is always 0.9. A pure red
            // rune gives (0.9, 0.81, 0.81).
            float hue = 0.6f;
            float saturation = 0.08f;
            if (rune != null && rune.Element != RuneElement.None)
            {
                Color.RGBToHSV(rune.Color, out hue, out saturation, out _);
                saturation = 0.1f;
            }
            return Color.HSVToRGB(hue, saturation, 0.9f);
        }

        // The pebble: its own mesh and materials, rendered into the item. Cached, and
        // the asset's size is taken from its bounds rather than written down.
        private static Stone StoneSource()
        {
            // The cache is kept once the mesh is found, or while there is no ObjectDB yet. With an
            // ObjectDB but no mesh, every call searches again and logs the warning again.
            if (_stone != null && (_stone.Mesh != null || ObjectDB.instance == null))
            {
                return _stone;
            }
            _stone = new Stone();
            var asset = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab("Stone") : null;
            var mesh = asset != null
                ? asset.GetComponentsInChildren<MeshFilter>(true).FirstOrDefault(m => m.sharedMesh != null)
                : null;
            var renderer = mesh != null ? mesh.GetComponent<MeshRenderer>() : null;
            if (mesh == null || renderer == null)
            {
                Jotunn.Logger.LogWarning("Runas no item: modelo da Pedra não encontrado; as runas aparecem só com o símbolo.");
                return _stone;
            }
            // The mesh's size in its own axes and in world units.
            var bounds = mesh.sharedMesh.bounds.size;
            var scale = mesh.transform.lossyScale;
            var world = new Vector3(Mathf.Abs(bounds.x * scale.x), Mathf.Abs(bounds.y * scale.y), Mathf.Abs(bounds.z * scale.z));
            _stone.Mesh = mesh.sharedMesh;
            _stone.Materials = renderer.sharedMaterials;
            // The largest world extent, at least 0.02, so widths derived from it never collapse.
            _stone.Width = Mathf.Max(0.02f, Mathf.Max(world.x, Mathf.Max(world.y, world.z)));
            _stone.Center = mesh.sharedMesh.bounds.center;
            // The 1e-5 floor keeps a flat axis from dividing by zero.
            _stone.Normalize = new Vector3(1f / Mathf.Max(1e-5f, bounds.x), 1f / Mathf.Max(1e-5f, bounds.y), 1f / Mathf.Max(1e-5f, bounds.z));
            // The thinnest axis turns to the stone's forward, along the slot's normal,
            // and the widest to its up; a tie takes the next axis as the widest.
            int thin = bounds.x <= bounds.y && bounds.x <= bounds.z ? 0 : bounds.y <= bounds.z ? 1 : 2;
            int wide = bounds.x >= bounds.y && bounds.x >= bounds.z ? 0 : bounds.y >= bounds.z ? 1 : 2;
            if (wide == thin)
            {
                // A cube has every extent equal, so thin and wide are both 0 and wide moves to 1.
                // This keeps the two LookRotation axes apart.
                wide = (thin + 1) % 3;
            }
            // Inverse of the rotation taking forward to the thin axis and up to the wide one, so
            // it maps the thin axis to forward and the wide axis to up.
            _stone.Rotation = Quaternion.Inverse(Quaternion.LookRotation(Axis(thin), Axis(wide)));
            Jotunn.Logger.LogInfo($"Runas no item: Pedra com {world.x:0.###} × {world.y:0.###} × {world.z:0.###} m; a runa usa metade, achatada.");
            return _stone;
        }

        // Axis index to unit vector: 0 x, 1 y, otherwise z.
        private static Vector3 Axis(int i)
        {
            return i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward;
        }

        // Raises the glyph's material above the weapon's transparent queues: one
        // past the highest queue from 2450 up, and at least past 3000.
        private static void DrawAboveEffects(GameObject instance, UnityEngine.SpriteRenderer sr)
        {
            // Weapon queues 2000, 2450 and 3100 give 3101. With nothing at or above 2450 past
            // 3000, the result is 3001.
            int queue = 3000;
            foreach (var r in instance.GetComponentsInChildren<Renderer>(true))
            {
                if (r == null || r.name.StartsWith(Prefix))
                {
                    continue;
                }
                foreach (var m in r.sharedMaterials)
                {
                    if (m != null && m.renderQueue >= 2450)
                    {
                        queue = Mathf.Max(queue, m.renderQueue);
                    }
                }
            }
            queue++;
            // Keyed by queue alone, so the first glyph's material is the template for every later
            // glyph at that queue.
            if (!GlyphMaterials.TryGetValue(queue, out var material) || material == null)
            {
                material = new Material(sr.sharedMaterial) { renderQueue = queue, name = "RdY_Simbolos_" + queue };
                GlyphMaterials[queue] = material;
            }
            sr.sharedMaterial = material;
        }

        // True when the renderer belongs to one of our glyphs or the stone, so a per-
        // renderer pass over an item can leave ours alone.
        public static bool IsRune(Transform t, Transform root)
        {
            // The root itself is never tested. Reaching it or a null parent means the renderer is
            // not ours.
            while (t != null && t != root)
            {
                if (t.name.StartsWith(Prefix))
                {
                    return true;
                }
                t = t.parent;
            }
            return false;
        }

        // The model's own axes: length along the item, thickness across it,
        // measured in the frame of the shape rather than of its axis-aligned box.
        public static bool ModelAxes(GameObject instance, out Vector3 longDir, out Vector3 thinDir)
        {
            longDir = Vector3.forward;
            thinDir = Vector3.up;
            // On failure the defaults, forward and up, are returned in the out values.
            if (!LocalBounds(instance.transform, out var bounds))
            {
                return false;
            }
            var vertices = LocalVertices(instance.transform);
            var frame = ShapeFrame(instance.transform, vertices);
            if (!FrameBounds(instance.transform, vertices, frame, bounds, out bounds))
            {
                return false;
            }
            var size = bounds.size;
            // Ties go to the lower index: x before y before z.
            int length = size.x >= size.y && size.x >= size.z ? 0 : size.y >= size.z ? 1 : 2;
            int other = (length + 1) % 3;
            int far = (length + 2) % 3;
            // The thinner of the two remaining axes.
            int thin = size[other] <= size[far] ? other : far;
            // Back from the shape's frame into the instance's own axes.
            var inverse = Quaternion.Inverse(frame);
            // Both directions are in the instance's local space.
            longDir = inverse * Axis(length);
            thinDir = inverse * Axis(thin);
            return true;
        }

        // The rotation from the instance's axes into the shape's own: the principal
        // axes of the vertices when there are enough of them, otherwise the axes of
        // the largest mesh. A frame within 4 degrees of the instance's is taken as
        // the identity.
        private static Quaternion ShapeFrame(Transform root, System.Collections.Generic.List<Vector3> vertices)
        {
            Vector3 a, b;
            // The covariance is left unnormalised, since dividing by the count changes the
            // eigenvalues but not the eigenvectors.
            if (vertices.Count >= 30)
            {
                var centre = Vector3.zero;
                foreach (var v in vertices)
                {
                    centre += v;
                }
                centre /= vertices.Count;
                var c = new float[3, 3];
                foreach (var v in vertices)
                {
                    var d = v - centre;
                    for (int i = 0; i < 3; i++)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            c[i, j] += d[i] * d[j];
                        }
                    }
                }
                // The widest and the thinnest spread pick the two axes.
                Eigen(c, out var values, out var vectors);
                int widest = 0;
                int thinnest = 0;
                for (int i = 1; i < 3; i++)
                {
                    if (values[i] > values[widest])
                    {
                        widest = i;
                    }
                    if (values[i] < values[thinnest])
                    {
                        thinnest = i;
                    }
                }
                // With strict comparisons from index 0, these meet only when all three values are
                // equal.
                if (widest == thinnest)
                {
                    // All spreads equal: no axis stands out.
                    return Quaternion.identity;
                }
                a = vectors[widest];
                b = vectors[thinnest];
            }
            else
            {
                // Too few vertices for a covariance to mean anything: the item is
                // framed by its largest mesh.
                Transform dominant = null;
                var dominantSize = Vector3.zero;
                float best = 0f;
                foreach (var filter in root.GetComponentsInChildren<MeshFilter>())
                {
                    if (filter.sharedMesh == null)
                    {
                        continue;
                    }
                    var size = Vector3.Scale(filter.sharedMesh.bounds.size, filter.transform.lossyScale);
                    // Volume, plus a tiny term that still ranks flat meshes. A 1×1×0 plane scores
                    // 2e-4 instead of 0.
                    float score = Mathf.Abs(size.x * size.y * size.z) + size.sqrMagnitude * 1e-4f;
                    if (score > best)
                    {
                        best = score;
                        dominant = filter.transform;
                        dominantSize = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z));
                    }
                }
                if (dominant == null)
                {
                    return Quaternion.identity;
                }
                // The dominant mesh's rotation, relative to the root.
                var rotation = Quaternion.Inverse(root.rotation) * dominant.rotation;
                int a0 = dominantSize.x >= dominantSize.y && dominantSize.x >= dominantSize.z ? 0 : dominantSize.y >= dominantSize.z ? 1 : 2;
                int b0 = dominantSize.x <= dominantSize.y && dominantSize.x <= dominantSize.z ? 0 : dominantSize.y <= dominantSize.z ? 1 : 2;
                if (a0 == b0)
                {
                    b0 = (a0 + 1) % 3;
                }
                a = rotation * Axis(a0);
                b = rotation * Axis(b0);
            }
            // The second axis made orthogonal to the first, then both snapped to the
            // nearest of the instance's axes.
            b = (b - Vector3.Dot(b, a) * a).normalized;
            int main = Nearest(a, -1);
            int cross = Nearest(b, main);
            var c0 = Axis(main) * Mathf.Sign(Vector3.Dot(a, Axis(main)));
            var xDir = Axis(cross) * Mathf.Sign(Vector3.Dot(b, Axis(cross)));
            // Maps the shape's axis a onto the instance axis c0, and b onto xDir. Vertices taken
            // through this land with the shape's widest spread along an instance axis.
            var result = Quaternion.LookRotation(c0, xDir) * Quaternion.Inverse(Quaternion.LookRotation(a, b));
            // Near the identity, FrameBounds reuses the model's own bounds instead of recomputing
            // them.
            return Quaternion.Angle(result, Quaternion.identity) < 4f ? Quaternion.identity : result;
        }

        /// <summary>
        /// Returns the axis with the largest absolute component other than skip; -1 skips none.
        /// bestDot starts at -1, so some axis is always returned.
        /// </summary>
        private static int Nearest(Vector3 dir, int skip)
        {
            int best = -1;
            float bestDot = -1f;
            for (int i = 0; i < 3; i++)
            {
                if (i == skip)
                {
                    continue;
                }
                var component = Mathf.Abs(dir[i]);
                if (component > bestDot)
                {
                    bestDot = component;
                    best = i;
                }
            }
            return best;
        }

        // The vertices of every enabled, readable mesh, in the item instance's own
        // space.
        private static System.Collections.Generic.List<Vector3> LocalVertices(Transform root)
        {
            var points = new System.Collections.Generic.List<Vector3>();
            foreach (var filter in root.GetComponentsInChildren<MeshFilter>())
            {
                var mesh = filter.sharedMesh;
                // Reading vertices from an unreadable mesh throws, so such meshes are left out.
                // Skinned meshes are never sampled here.
                if (mesh == null || !mesh.isReadable)
                {
                    continue;
                }
                var renderer = filter.GetComponent<MeshRenderer>();
                if (renderer == null || !renderer.enabled)
                {
                    continue;
                }
                var world = filter.transform;
                // mesh.vertices returns a fresh array on each access, so it is read once per mesh.
                foreach (var v in mesh.vertices)
                {
                    points.Add(root.InverseTransformPoint(world.TransformPoint(v)));
                }
            }
            return points;
        }

        // The bounds in the shape's frame: the model's own when the frame is the
        // identity, else those of the vertices, else those of the meshes' boxes.
        private static bool FrameBounds(Transform root, System.Collections.Generic.List<Vector3> vertices, Quaternion toFrame, Bounds modelBounds, out Bounds result)
        {
            result = modelBounds;
            if (toFrame == Quaternion.identity)
            {
                return true;
            }
            if (vertices.Count > 0)
            {
                result = new Bounds(toFrame * vertices[0], Vector3.zero);
                foreach (var v in vertices)
                {
                    result.Encapsulate(toFrame * v);
                }
                // Below about 1 cm of diagonal, the bounds are treated as empty.
                return result.size.sqrMagnitude > 1e-4f;
            }
            // With no readable vertices, the mesh boxes' corners are rotated into the frame.
            return LocalBounds(root, out result, toFrame);
        }

        // Jacobi over a symmetric matrix: its eigenvalues and eigenvectors, unsorted.
        private static void Eigen(float[,] m, out float[] values, out Vector3[] vectors)
        {
            var a = (float[,])m.Clone();
            var rot = new float[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            // At most 32 sweeps. Each stops once the off-diagonal sum falls below 1e-9.
            for (int sweep = 0; sweep < 32; sweep++)
            {
                if (Mathf.Abs(a[0, 1]) + Mathf.Abs(a[0, 2]) + Mathf.Abs(a[1, 2]) < 1e-9f)
                {
                    break;
                }
                for (int p = 0; p < 2; p++)
                {
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (Mathf.Abs(a[p, q]) < 1e-12f)
                        {
                            continue;
                        }
                        float theta = (a[q, q] - a[p, p]) / (2f * a[p, q]);
                        float t = Mathf.Sign(theta) / (Mathf.Abs(theta) + Mathf.Sqrt(theta * theta + 1f));
                        if (theta == 0f)
                        {
                            // Equal diagonal entries call for a 45° rotation, which is t = 1.
                            t = 1f;
                        }
                        float c = 1f / Mathf.Sqrt(t * t + 1f);
                        float s = t * c;
                        for (int k = 0; k < 3; k++)
                        {
                            float akp = a[k, p], akq = a[k, q];
                            a[k, p] = c * akp - s * akq;
                            a[k, q] = s * akp + c * akq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            float apk = a[p, k], aqk = a[q, k];
                            a[p, k] = c * apk - s * aqk;
                            a[q, k] = s * apk + c * aqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            // The rotations are accumulated here. Column i is the eigenvector for
                            // a[i,i].
                            float rkp = rot[k, p], rkq = rot[k, q];
                            rot[k, p] = c * rkp - s * rkq;
                            rot[k, q] = s * rkp + c * rkq;
                        }
                    }
                }
            }
            values = new[] { a[0, 0], a[1, 1], a[2, 2] };
            vectors = new Vector3[3];
            for (int i = 0; i < 3; i++)
            {
                vectors[i] = new Vector3(rot[0, i], rot[1, i], rot[2, i]).normalized;
            }
        }

        private static bool LocalBounds(Transform root, out Bounds result)
        {
            return LocalBounds(root, out result, Quaternion.identity);
        }

        private static bool LocalBounds(Transform root, out Bounds result, Quaternion extra)
        {
            var bounds = new Bounds();
            bool any = false;
            void Add(Transform t, Bounds local)
            {
                var min = local.min;
                var max = local.max;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                    // All 8 box corners are taken into root space and then rotated by extra, so
                    // rotated meshes get a tight enough box.
                    var p = extra * root.InverseTransformPoint(t.TransformPoint(corner));
                    if (!any)
                    {
                        bounds = new Bounds(p, Vector3.zero);
                        any = true;
                    }
                    else
                    {
                        bounds.Encapsulate(p);
                    }
                }
            }
            foreach (var filter in root.GetComponentsInChildren<MeshFilter>())
            {
                if (filter.sharedMesh == null || filter.GetComponent<MeshRenderer>() == null || !filter.GetComponent<MeshRenderer>().enabled)
                {
                    continue;
                }
                Add(filter.transform, filter.sharedMesh.bounds);
            }
            foreach (var smr in root.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (smr.sharedMesh == null || !smr.enabled)
                {
                    continue;
                }
                Add(smr.transform, smr.sharedMesh.bounds);
            }
            result = bounds;
            // False when no enabled mesh was found or the box is under about 1 cm.
            return any && bounds.size.sqrMagnitude > 1e-4f;
        }

        // At most one per item root.
        private sealed class Marker : MonoBehaviour
        {
            public string Signature;
        }

        private sealed class Stone
        {
            public Mesh Mesh;
            public Material[] Materials;
            // The asset's largest extent in world units.
            public float Width = 0.2f;
            // The mesh's bounds centre and the scale that brings it to a unit box.
            public Vector3 Center;
            public Vector3 Normalize = Vector3.one;
            // From asset-local into the stone's frame: thinnest axis forward, widest up.
            public Quaternion Rotation = Quaternion.identity;
        }
    }
}
