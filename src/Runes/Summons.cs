/*
 * Once vanilla prefabs are available, two clones are built: a wolf whose materials become tinted
 * sprite materials, and a skeleton, preferring the friendly variant, with darkened copies of its
 * materials. Both lose their loot component and gain a point light and the Expiry component. Spawn
 * grounds an instance and writes its deadline, damage and drain flag into its ZDO. It then tames
 * the instance and makes it follow the owner. A Character.Damage prefix rescales hits from summons
 * to that damage and may heal them, and Expiry removes each summon after its deadline.
 */
using HarmonyLib;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace RunasDeYggdrasil.Runes;

/// <summary>
/// Invocações temporárias das palavras rúnicas: o Lobo Espectral (cópia
/// translúcida do lobo) e o Esqueleto Negro (cópia escurecida do esqueleto),
/// ambos com uma luz azul. Spawnados pelo dono, seguem-no e expiram sozinhos.
/// </summary>
internal static class Summons
{
    public const string Wolf = "RdY_LoboEspectral";
    public const string Skeleton = "RdY_EsqueletoNegro";
    /// <summary>
    /// These ZDO keys are written in Spawn and read by SummonHitPatch and Expiry. A positive
    /// KeyUntil is what marks a character as a summon.
    /// </summary>
    private const string KeyUntil = "RdY_Expira";
    private const string KeyDamage = "RdY_Dano";
    private const string KeyDrain = "RdY_Drena";

    public static void Register()
    {
        PrefabManager.OnVanillaPrefabsAvailable += Create;
    }

    private static void Create()
    {
        // Unsubscribing makes the clones get built only once.
        PrefabManager.OnVanillaPrefabsAvailable -= Create;

        Clone(Wolf, new[] { "Wolf" }, "$runas_summon_wolf",
            new Color(0.7f, 0.85f, 1f, 0.42f), new Color(0.5f, 0.75f, 1f), 1.6f, translucent: true);
        Clone(Skeleton, new[] { "Skeleton_Friendly", "Skeleton" }, "$runas_summon_skeleton",
            new Color(0.06f, 0.06f, 0.08f), new Color(0.3f, 0.55f, 1f), 1.75f, translucent: false);
    }

    private static void Clone(string name, string[] sources, string token,
        Color tint, Color lightColor, float lightHeight, bool translucent)
    {
        GameObject source = null;
        // The first source whose prefab exists and clones successfully is used. If none works, the
        // summon is never registered, and Spawn then returns without doing anything.
        foreach (var candidate in sources)
        {
            if (PrefabManager.Instance.GetPrefab(candidate) == null) continue;
            source = PrefabManager.Instance.CreateClonedPrefab(name, candidate);
            if (source != null) break;
        }
        if (source == null)
        {
            Jotunn.Logger.LogWarning($"Invocação {name}: criatura de origem não encontrada ({string.Join(", ", sources)}).");
            return;
        }
        var character = source.GetComponent<Character>();
        if (character != null) character.m_name = token;
        // Sem CharacterDrop: a invocação não deixa saque.
        var dropper = source.GetComponent<CharacterDrop>();
        if (dropper != null) Object.DestroyImmediate(dropper);

        Renderer tallest = null;
        // Starting at -1 lets even a mesh with 0 vertices be picked.
        int maxVertices = -1;
        // No translúcido, só o renderizador de malha mais pesada leva a
        // textura original, em tons de cinza.
        if (translucent)
            foreach (var renderer in source.GetComponentsInChildren<Renderer>(true))
            {
                var skinned = renderer as SkinnedMeshRenderer;
                Mesh mesh = skinned != null ? skinned.sharedMesh : renderer.GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh != null && mesh.vertexCount > maxVertices)
                {
                    maxVertices = mesh.vertexCount;
                    tallest = renderer;
                }
            }
        foreach (var renderer in source.GetComponentsInChildren<Renderer>(true))
        {
            // Partículas da criatura ficam como estão.
            if (renderer is ParticleSystemRenderer) continue;
            var materials = renderer.sharedMaterials;
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i] == null) continue;
                if (translucent)
                {
                    // Every slot gets a new Sprites/Default material colored by the tint. The wolf
                    // tint's alpha is 0.42.
                    var m = new Material(Shader.Find("Sprites/Default"))
                    {
                        name = materials[i].name + "_" + name,
                        color = tint,
                    };
                    // Only the first slot of the heaviest renderer keeps a texture. The other
                    // slots are flat tint.
                    if (renderer == tallest && i == 0 && materials[i].mainTexture != null)
                        m.mainTexture = Grayscale(materials[i].mainTexture);
                    materials[i] = m;
                }
                else
                {
                    var m = new Material(materials[i]) { name = materials[i].name + "_" + name };
                    // The tint is set on each of these color properties the material has.
                    foreach (var property in new[] { "_Color", "_MainColor", "_BaseColor" })
                        if (m.HasProperty(property)) m.SetColor(property, tint);
                    materials[i] = m;
                }
            }
            renderer.sharedMaterials = materials;
        }
        var light = new GameObject("RdY_Brilho");
        light.transform.SetParent(source.transform, false);
        // The light sits at a per-creature height: 1.6 for the wolf and 1.75 for the skeleton.
        light.transform.localPosition = Vector3.up * lightHeight;
        var glow = light.AddComponent<Light>();
        glow.type = LightType.Point;
        glow.color = lightColor;
        glow.range = 2.5f;
        glow.intensity = 2.2f;
        glow.shadows = LightShadows.None;
        source.AddComponent<Expiry>();

        PrefabManager.Instance.AddPrefab(source);
    }

    /// <summary>
    /// Cópia legível da textura, em tons de cinza clareados; sem dispositivo
    /// gráfico, devolve a original.
    /// </summary>
    private static Texture Grayscale(Texture source)
    {
        // With a Null graphics device there is nothing to blit with, so the source texture is
        // returned unchanged.
        if (source == null || SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null) return source;
        // The texture is blitted into a temporary render texture and then read back with
        // ReadPixels. This yields readable pixels even if the source texture is not readable
        // itself.
        var temp = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32);
        var previous = RenderTexture.active;
        Graphics.Blit(source, temp);
        RenderTexture.active = temp;
        var copy = new Texture2D(source.width, source.height, TextureFormat.RGBA32, true)
        {
            name = source.name + "_Cinza",
            wrapMode = source.wrapMode,
            filterMode = source.filterMode,
        };
        copy.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0);
        // The previously active render texture is restored before the temporary one is released.
        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(temp);
        var pixels = copy.GetPixels();
        for (int i = 0; i < pixels.Length; i++)
        {
            var p = pixels[i];
            // The pixel's luminance uses the Rec. 601 weights and is then brightened as
            // v×1.25+0.1, clamped. Pure red gives 0.299×1.25+0.1≈0.47, and white gives 1.35, which
            // clamps to 1.
            float v = Mathf.Clamp01((0.299f * p.r + 0.587f * p.g + 0.114f * p.b) * 1.25f + 0.1f);
            pixels[i] = new Color(v, v, v, p.a);
        }
        copy.SetPixels(pixels);
        copy.Apply(generateMipMaps: true);
        return copy;
    }

    private static RuneFx.Kind Puff(string prefabName) =>
        prefabName == Wolf ? RuneFx.Kind.SilverSmoke : RuneFx.Kind.Sparks;

    public static void Spawn(string prefabName, Vector3 at, Player owner, float seconds, float damage, bool drain)
    {
        var prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabName) : null;
        if (prefab == null) return;
        // The spawn point is snapped to ground height when the zone system knows it.
        if (ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(at, out float groundY)) at.y = groundY;
        // The owner's forward is flattened onto the horizontal plane, so the summon faces the same
        // way without tilting.
        var instance = Object.Instantiate(prefab, at,
            Quaternion.LookRotation(Vector3.ProjectOnPlane(owner.transform.forward, Vector3.up)));
        var nview = instance.GetComponent<ZNetView>();
        var zdo = nview?.GetZDO();
        if (zdo != null)
        {
            // The deadline is stored as network time plus the duration, for example 1000 + 30 =
            // 1030. Storing it in the ZDO lets any owner check it.
            zdo.Set(KeyUntil, (float)(ZNet.instance.GetTimeSeconds() + seconds));
            zdo.Set(KeyDamage, damage);
            zdo.Set(KeyDrain, drain);
        }
        instance.GetComponent<Character>()?.SetTamed(true);
        instance.GetComponent<MonsterAI>()?.SetFollowTarget(owner.gameObject);
        RuneFx.Play(Puff(prefabName), at + Vector3.up, Vector3.up, 0f);
    }

    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    private static class SummonHitPatch
    {
        // Ajusta o golpe da invocação ao dano da palavra e, se ela drena,
        // cura-a pelo dano causado.
        private static void Prefix(HitData hit)
        {
            var attacker = hit?.GetAttacker();
            var zdo = attacker != null ? attacker.GetComponent<ZNetView>()?.GetZDO() : null;
            // Only attackers carrying a positive deadline, meaning summons, are touched.
            if (zdo == null || zdo.GetFloat(KeyUntil, 0f) <= 0) return;
            float baseDamage = zdo.GetFloat(KeyDamage, 0f);
            float total = hit.GetTotalDamage();
            // Every damage type is scaled by the same factor, so the total equals the stored
            // damage. A 20-point hit with a stored damage of 50 is multiplied by 2.5.
            if (baseDamage > 0 && total > 0) hit.m_damage.Modify(baseDamage / total);
            // The heal uses the total after rescaling.
            if (zdo.GetBool(KeyDrain, false)) attacker.Heal(hit.GetTotalDamage(), true);
        }
    }

    /// <summary>
    /// Destrói a invocação quando expira, com um efeito no lugar.
    /// </summary>
    private sealed class Expiry : MonoBehaviour
    {
        private ZNetView _nview;
        private float _next;

        private void Awake() => _nview = GetComponent<ZNetView>();

        private void Update()
        {
            // The check runs at most every 0.5 s, and only on the owner, so a single peer destroys
            // the summon.
            if (Time.time < _next || _nview == null || !_nview.IsValid() || !_nview.IsOwner()) return;
            _next = Time.time + 0.5f;
            float until = _nview.GetZDO().GetFloat(KeyUntil, 0f);
            // A deadline of 0 means none was set, and the instance never expires here.
            if (until <= 0 || ZNet.instance.GetTimeSeconds() < until) return;
            RuneFx.Play(Puff(Utils.GetPrefabName(gameObject)), transform.position + Vector3.up * 1f, Vector3.up, 0f);
            ZNetScene.instance.Destroy(gameObject);
        }
    }
}
