/*
 * Shows the mod's belts on the character using a worn model that deforms with the body. After
 * VisEquipment.SetUtilityEquipped succeeds for an item listed in Models, the patch loads that
 * item's worn model. Attach then instantiates it under the VisEquipment and binds its skinned mesh
 * to the body model's bones by bone name. The game's own utility renderers are hidden and the new
 * model is added to m_utilityItemInstances. A BeltShape component then keeps the model's female
 * blend shape in step with the body model. A failure is logged and the default visual stays.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RunasDeYggdrasil.Altar;
using UnityEngine;

namespace RunasDeYggdrasil.Equipment
{
    // Draws the mod's belts on the body, bound to the body's own bones.
    internal static class BeltVisual
    {
        /// <summary>
        /// Key is the item prefab name; the value is joined into the name passed to ModModels.Load.
        /// </summary>
        private static readonly Dictionary<string, string> Models = new Dictionary<string, string>
        {
            { "RdY_CintoCouro", "Cinto_Prado" },
            { "RdY_CintoReforcado", "Cinto_FlorestaNegra" },
            { "RdY_CintoPantano", "Cinto_Pantano" },
            { "RdY_CintoMontanha", "Cinto_Montanha" },
            { "RdY_CintoLox", "Cinto_Planicies" },
            { "RdY_CintoNevoas", "Cinto_Nevoas" },
            { "RdY_CintoAshlands", "Cinto_Ashlands" },
        };

        // The prefab name of the worn utility item; empty when none.
        public static string CurrentBelt(VisEquipment vis)
        {
            int hash = vis != null ? vis.m_currentUtilityItemHash : 0;
            if (hash == 0) return "";
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(hash) : null;
            return prefab != null ? prefab.name : "";
        }

        [HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.SetUtilityEquipped))]
        private static class EquipPatch
        {
            private static void Postfix(VisEquipment __instance, int hash, bool __result)
            {
                // A false result, a zero hash or missing body data leave the visuals as the game
                // set them.
                if (!__result || hash == 0 || __instance.m_utilityItemInstances == null || __instance.m_bodyModel == null) return;
                GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(hash) : null;
                if (prefab == null || !Models.TryGetValue(prefab.name, out string model)) return;

                GameObject equipado = ModModels.Load("RdY_" + model + "_Equipado");
                if (equipado == null) return; // without a worn model the default one stays

                try
                {
                    GameObject placed = Attach(equipado, __instance);
                    if (placed == null) return;
                    // The game's instances are hidden, not destroyed, and the new model joins the
                    // same list.
                    foreach (GameObject instance in __instance.m_utilityItemInstances)
                        if (instance != null)
                            foreach (Renderer r in instance.GetComponentsInChildren<Renderer>(true)) r.enabled = false;
                    __instance.m_utilityItemInstances.Add(placed);
                }
                catch (System.Exception e) { Jotunn.Logger.LogWarning("Cinto no corpo (" + model + "): " + e.Message); }
            }
        }

        // Places the model under the vis and binds its skinned mesh to the
        // body's bones.
        private static GameObject Attach(GameObject prefab, VisEquipment vis)
        {
            Transform holder = vis.transform;
            GameObject placed = Object.Instantiate(prefab, holder, false);
            placed.name = "RdY_CintoVisual";

            SkinnedMeshRenderer mine = placed.GetComponentInChildren<SkinnedMeshRenderer>(true);
            // Without a skinned mesh there is nothing to bind, so the copy is removed and the
            // caller keeps the default.
            if (mine == null) { Object.Destroy(placed); return null; }

            SkinnedMeshRenderer body = vis.m_bodyModel;
            Transform[] bones = body.bones;
            Matrix4x4[] bodyBinds = body.sharedMesh.bindposes;
            var index = new Dictionary<string, int>();
            // When two bones share a name, the first one wins.
            for (int i = 0; i < bones.Length; i++)
                if (bones[i] != null && !index.ContainsKey(bones[i].name)) index[bones[i].name] = i;

            Matrix4x4 originToHolder = placed.transform.worldToLocalMatrix * mine.transform.localToWorldMatrix;
            // Each new bindpose maps belt mesh space to the holder, then into the body mesh's
            // space, then through the body's bindpose. The belt's vertices then follow a body bone
            // as if they were part of the body mesh.
            Matrix4x4 holderToOrigin = (holder.worldToLocalMatrix * body.transform.localToWorldMatrix).inverse;

            Transform[] remap = mine.bones;
            Matrix4x4[] shapeBinds = mine.sharedMesh.bindposes;
            Matrix4x4[] newBinds = new Matrix4x4[remap.Length];
            for (int b = 0; b < remap.Length; b++)
            {
                // A bone with no match on the body keeps its own transform and its own bindpose,
                // or identity when the mesh has none for it.
                if (remap[b] != null && index.TryGetValue(remap[b].name, out int i) && i < bodyBinds.Length)
                {
                    newBinds[b] = bodyBinds[i] * holderToOrigin * originToHolder;
                    remap[b] = bones[i];
                }
                else newBinds[b] = b < shapeBinds.Length ? shapeBinds[b] : Matrix4x4.identity;
            }

            // Works on a copy of the mesh, so changing the bindposes never touches the shared
            // asset.
            Mesh mesh = Object.Instantiate(mine.sharedMesh);
            mesh.bindposes = newBinds;
            mine.sharedMesh = mesh;
            mine.bones = remap;
            mine.rootBone = body.rootBone;
            // Recomputes the bounds every frame, so the body's bones cannot carry the belt outside
            // stale bounds and get it culled.
            mine.updateWhenOffscreen = true;
            // The same layer as the body, so the same cameras draw it.
            mine.gameObject.layer = body.gameObject.layer;

            // Only the belt's own mesh stays; the model's other children go.
            foreach (Transform child in placed.transform)
                if (child != mine.transform && !mine.transform.IsChildOf(child)) Object.Destroy(child.gameObject);

            VanillaMaterials.Apply(placed);
            // Materials the game already has stay; the others get the game's shader.
            mine.sharedMaterials = mine.sharedMaterials.Select(m => m != null && VanillaMaterials.IsVanilla(m.name) ? m : BagVisual.GameMaterial(m)).ToArray();

            BeltShape shape = placed.AddComponent<BeltShape>();
            shape.m_vis = vis;
            shape.m_renderer = mine;
            return placed;
        }
    }

    // Follows the body model: the female blend shape is on for model 1.
    internal sealed class BeltShape : MonoBehaviour
    {
        public VisEquipment m_vis;
        public SkinnedMeshRenderer m_renderer;
        /// <summary>
        /// Starting at -1 makes the first LateUpdate always set the weight.
        /// </summary>
        private int _model = -1;

        private void LateUpdate()
        {
            if (m_vis == null || m_renderer == null) return;
            int model = m_vis.GetModelIndex();
            // The blend shape is only touched when the model index changes.
            if (model == _model) return;

            _model = model;
            int shape = m_renderer.sharedMesh.GetBlendShapeIndex("Feminino");
            // 100 is Unity's full blend shape weight; a mesh without the shape is left as it is.
            if (shape >= 0) m_renderer.SetBlendShapeWeight(shape, model == 1 ? 100f : 0f);
        }
    }
}
