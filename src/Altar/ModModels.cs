using System.IO;
using System.Linq;
using Logger = Jotunn.Logger;
using UnityEngine;

namespace RunasDeYggdrasil.Altar
{
    internal static class ModModels
    {
        // O pacote dos modelos do mod, embutido na DLL.
        private const string BundleResource = "RunasDeYggdrasil.bundles.rdy_modelos";
        private static AssetBundle _bundle;
        /// <summary>
        /// Set before loading, so a missing or failing bundle is tried only once; later calls
        /// return null. The same bundle is also never loaded into Unity twice.
        /// </summary>
        private static bool _tried;

        public static AssetBundle Bundle
        {
            get
            {
                if (_tried)
                {
                    return _bundle;
                }
                _tried = true;
                using (var s = typeof(ModModels).Assembly.GetManifestResourceStream(BundleResource))
                {
                    if (s == null)
                    {
                        Logger.LogWarning("AssetBundle dos modelos não embutido na DLL: as construções usam os modelos provisórios.");
                        return null;
                    }
                    // Um único Read pode entregar menos bytes do que o pedido: lê até completar.
                    var bytes = new byte[s.Length];
                    int o = 0;
                    while (o < bytes.Length)
                    {
                        int r = s.Read(bytes, o, bytes.Length - o);
                        if (r <= 0)
                        {
                            break;
                        }
                        o += r;
                    }
                    _bundle = AssetBundle.LoadFromMemory(bytes);
                }
                if (_bundle != null)
                {
                    Logger.LogInfo("Modelos do mod: " + string.Join(", ", _bundle.GetAllAssetNames().Select(Path.GetFileNameWithoutExtension)));
                }
                return _bundle;
            }
        }

        /// <summary>
        /// Null without a bundle or without an asset of that name; callers then keep the vanilla
        /// model.
        /// </summary>
        public static GameObject Load(string name) =>
            Bundle != null ? Bundle.LoadAsset<GameObject>(name) : null;

        /// <summary>
        /// Troca a apresentação do item pelo modelo feito: os renderers vanilla, os LOD groups
        /// e os colisores saem, o modelo entra sob a raiz do item e recebe os materiais do jogo.
        /// O colisor segue as dimensões do modelo.
        /// </summary>
        public static bool SwapItemModel(GameObject itemPrefab, string modelName)
        {
            var model = Load(modelName);
            if (model == null || itemPrefab == null)
            {
                return false;
            }
            // Sai tudo que era APRESENTAÇÃO da prefab: renderers vanilla, LOD groups e os
            // colisores do item.
            foreach (var r in itemPrefab.GetComponentsInChildren<Renderer>(true).ToList())
            {
                if (r == null)
                {
                    continue;
                }
                // Destroying the root GameObject would destroy the prefab itself, so on the root
                // only its Renderer and MeshFilter go.
                if (r.transform == itemPrefab.transform)
                {
                    var mf = r.GetComponent<MeshFilter>();
                    Object.DestroyImmediate(r);
                    if (mf != null)
                    {
                        Object.DestroyImmediate(mf);
                    }
                }
                else
                {
                    Object.DestroyImmediate(r.gameObject);
                }
            }
            foreach (var lod in itemPrefab.GetComponentsInChildren<LODGroup>(true).ToList())
            {
                Object.DestroyImmediate(lod);
            }
            // Unlike pieces, items lose every collider, triggers included; the box built below
            // replaces them.
            foreach (var col in itemPrefab.GetComponentsInChildren<Collider>(true).ToList())
            {
                Object.DestroyImmediate(col);
            }
            var inst = Object.Instantiate(model, itemPrefab.transform, false);
            inst.name = "model";
            int layer = itemPrefab.layer;
            foreach (var t in inst.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.layer = layer;
            }
            // Colisor do modelo: caixa alinhada aos eixos locais do item que envolve a caixa
            // de cada mesh no espaço do item.
            var worldToItem = itemPrefab.transform.worldToLocalMatrix;
            var any = false;
            var total = new Bounds();
            foreach (var mf in inst.GetComponentsInChildren<MeshFilter>(true))
            {
                if (mf.sharedMesh == null)
                {
                    continue;
                }
                var b = mf.sharedMesh.bounds;
                var toItem = worldToItem * mf.transform.localToWorldMatrix;
                // Bits 0, 1 and 2 of i choose the sign on x, y and z. For example, i = 5 (binary
                // 101) gives the corner (+x, -y, +z).
                for (int i = 0; i < 8; i++)
                {
                    var corner = b.center + Vector3.Scale(b.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    var p = toItem.MultiplyPoint3x4(corner);
                    if (!any)
                    {
                        // The first corner seeds the box; a default Bounds would also enclose the
                        // item origin.
                        total = new Bounds(p, Vector3.zero);
                        any = true;
                    }
                    else
                    {
                        total.Encapsulate(p);
                    }
                }
            }
            // With no mesh at all, the item ends up with no collider.
            if (any)
            {
                var col = itemPrefab.AddComponent<BoxCollider>();
                col.center = total.center;
                // Each axis is at least 0.02, so a flat mesh of size (0.3, 0, 0.1) gets (0.3,
                // 0.02, 0.1).
                col.size = Vector3.Max(total.size, Vector3.one * 0.02f);
            }
            VanillaMaterials.Apply(inst);
            Logger.LogInfo($"{itemPrefab.name}: modelo {modelName} aplicado ao item");
            return true;
        }

        /// <summary>
        /// Troca a apresentação da peça pelo modelo de construção do bundle: os renderers,
        /// LOD groups, colisores sólidos e snap points vanilla saem; o modelo entra como "new",
        /// os seus snap points são reparentados para a raiz com a mesma pose, os nós
        /// "collider_" viram BoxColliders e o WearNTear passa a apontar para o modelo.
        /// </summary>
        public static bool SwapPieceModel(GameObject piecePrefab, string modelName)
        {
            var model = Load(modelName);
            if (model == null)
            {
                return false;
            }
            var wearNTear = piecePrefab.GetComponent<WearNTear>();
            // Renderers na PRÓPRIA raiz da peça ficam.
            var keepColliders = new System.Collections.Generic.HashSet<UnityEngine.Transform> { piecePrefab.transform };
            // Sai o que era aparato do jogo: renderers vanilla, LODGroups e os colisores
            // que não são trigger nem de área de efeito.
            foreach (var r in piecePrefab.GetComponentsInChildren<Renderer>(true).ToList())
            {
                if (r != null && !keepColliders.Contains(r.transform))
                {
                    Object.DestroyImmediate(r.gameObject);
                }
            }
            foreach (var lod in piecePrefab.GetComponentsInChildren<LODGroup>(true).ToList())
            {
                Object.DestroyImmediate(lod);
            }
            foreach (var col in piecePrefab.GetComponentsInChildren<Collider>(true).ToList())
            {
                if (!col.isTrigger && col.GetComponent<EffectArea>() == null)
                {
                    Object.DestroyImmediate(col);
                }
            }
            // Saem os snap points da prefab vanilla; entram os do bundle.
            foreach (var t in piecePrefab.GetComponentsInChildren<Transform>(true).ToList())
            {
                // Old snap points must go, or the piece would snap to both sets.
                if (t != null && t != piecePrefab.transform && t.CompareTag("snappoint"))
                {
                    Object.DestroyImmediate(t.gameObject);
                }
            }
            var inst = Object.Instantiate(model, piecePrefab.transform, false);
            inst.name = "new";
            int layer = LayerMask.NameToLayer("piece");
            var snaps = new System.Collections.Generic.List<Transform>();
            // The model takes the piece layer, whatever layers the bundle used.
            foreach (var t in inst.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.layer = layer;
                if (t.name.StartsWith("snappoint"))
                {
                    snaps.Add(t);
                }
            }
            // Passing true keeps the world pose while they become direct children of the root,
            // where the vanilla snap points were.
            foreach (var s in snaps)
            {
                s.gameObject.tag = "snappoint";
                s.SetParent(piecePrefab.transform, true);
            }
            // Nós "collider_" do modelo viram BoxColliders e deixam de ser desenhados.
            int colliders = 0;
            // ToList is needed because the loop destroys the MeshFilters it walks.
            foreach (var mf in inst.GetComponentsInChildren<MeshFilter>(true).ToList())
            {
                if (!mf.name.StartsWith("collider_") || mf.sharedMesh == null)
                {
                    continue;
                }
                var b = mf.sharedMesh.bounds;
                var box = mf.gameObject.AddComponent<BoxCollider>();
                // BoxCollider and mesh bounds share the node's local space, so the values are
                // copied unchanged.
                box.center = b.center;
                box.size = b.size;
                var mr = mf.GetComponent<MeshRenderer>();
                if (mr != null)
                {
                    Object.DestroyImmediate(mr);
                }
                Object.DestroyImmediate(mf);
                colliders++;
            }
            // Modelo sem colisores guiados por nome: caixa envolvente de todo o modelo.
            var renderers = inst.GetComponentsInChildren<Renderer>(true);
            if (colliders == 0 && renderers.Length > 0)
            {
                // The box is seeded with the first renderer so the origin is not included.
                var bounds = renderers[0].bounds;
                foreach (var r in renderers)
                {
                    bounds.Encapsulate(r.bounds);
                }
                var box = piecePrefab.AddComponent<BoxCollider>();
                box.center = piecePrefab.transform.InverseTransformPoint(bounds.center);
                box.size = bounds.size;
            }
            if (wearNTear != null)
            {
                // Every damage state shows the same model, so damage never switches to the
                // destroyed vanilla meshes.
                wearNTear.m_new = inst;
                wearNTear.m_worn = inst;
                wearNTear.m_broken = inst;
                wearNTear.m_wet = null;
            }
            VanillaMaterials.Apply(inst);
            var ownMaterials = inst.GetComponentsInChildren<Renderer>(true)
                .SelectMany(r => r.sharedMaterials)
                .Where(m => m != null)
                .Select(m => m.name)
                .Where(n => !VanillaMaterials.IsVanilla(n))
                .Distinct()
                .ToList();
            Logger.LogInfo($"{piecePrefab.name}: modelo {modelName} aplicado " +
                $"({(colliders > 0 ? colliders + " colisores" : "colisor único")}, {snaps.Count} pontos de encaixe)" +
                $"{(ownMaterials.Count > 0 ? "; materiais do próprio modelo: " + string.Join(", ", ownMaterials) : "")}");
            return true;
        }
    }
}
