/*
 * Snaps the Arca and the Cofre pieces (including the sealed Cofre) onto named shelf children of a
 * nearby "RdY_AltarRunico" piece. Points maps a prefab to its own snap child and the altar's shelf
 * child. FindShelf then looks through piece colliders within 3 m for the closest shelf. The ghost
 * patch moves and turns the placement ghost so its own point lands on that shelf, and the support
 * patch treats a piece whose point sits on a shelf as supported.
 */
using HarmonyLib;
using UnityEngine;

namespace RunasDeYggdrasil.Altar;

/// <summary>
/// Encaixa a Arca e o Cofre nos snap-points das prateleiras do Altar Rúnico.
/// </summary>
internal static class ShelfSnap
{
    /// <summary>
    /// How far the ghost's point may be from a shelf and still snap. The support check uses a much
    /// tighter 0.05.
    /// </summary>
    private const float Reach = 0.5f;

    private static bool Points(string prefab, out string own, out string shelf)
    {
        // Any other prefab leaves both names null and returns false, so both patches skip it.
        own = shelf = null;
        if (prefab == "RdY_ArcaSindri") { own = "snappoint_Base"; shelf = "snappoint_Arca"; }
        else if (prefab == "RdY_CofreRunico" || prefab == SealedVault.SealedPiece) { own = "snappoint_Base_Cofre"; shelf = "snappoint_Cofre"; }
        return own != null;
    }

    private static Transform FindShelf(Transform own, string shelfName, float reach, GameObject self, out Piece altar)
    {
        Transform target = null;
        altar = null;
        // Starting at reach with a strict less-than means a shelf exactly at the reach distance is
        // ignored, and of several altars the nearest shelf wins.
        float best = reach;

        // The 3 m sphere is fixed, so a reach larger than that would not find farther shelves.
        foreach (Collider collider in Physics.OverlapSphere(own.position, 3f, LayerMask.GetMask("piece")))
        {
            Piece altarPiece = collider.GetComponentInParent<Piece>();
            if (altarPiece == null || altarPiece.gameObject == self) continue;
            if (Utils.GetPrefabName(altarPiece.gameObject) != "RdY_AltarRunico") continue;

            Transform shelf = Child(altarPiece.transform, shelfName);
            if (shelf == null) continue;

            float distance = Vector3.Distance(shelf.position, own.position);
            if (distance < best)
            {
                best = distance;
                target = shelf;
                altar = altarPiece;
            }
        }

        return target;
    }

    private static Transform Child(Transform root, string name)
    {
        for (int i = 0; i < root.childCount; i++)
        {
            // Only direct children are searched, so snap points nested deeper are not found.
            if (root.GetChild(i).name == name) return root.GetChild(i);
        }
        return null;
    }

    /// <summary>
    /// Peça encaixada numa prateleira do Altar conta como apoiada.
    /// </summary>
    [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.HaveSupport))]
    private static class SupportPatch
    {
        private static void Postfix(WearNTear __instance, ref bool __result)
        {
            // Only turns a failed support check into success, never the other way.
            if (__result) return;
            if (!Points(Utils.GetPrefabName(__instance.gameObject), out string own, out string shelf)) return;

            Transform point = Child(__instance.transform, own);
            if (point == null) return;

            if (FindShelf(point, shelf, 0.05f, __instance.gameObject, out _) != null) __result = true;
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacementGhost))]
    private static class GhostPatch
    {
        private static void Postfix(Player __instance)
        {
            GameObject ghost = __instance.m_placementGhost;
            if (ghost == null || !ghost.activeSelf) return;
            if (!Points(Utils.GetPrefabName(ghost), out string own, out string shelf)) return;

            Transform point = Child(ghost.transform, own);
            if (point == null) return;

            Transform target = FindShelf(point, shelf, Reach, ghost, out Piece altar);
            if (target == null) return;

            Quaternion rotation = altar.transform.rotation;
            ghost.transform.rotation = rotation;
            // For example, with identity rotation, point local (0, 0.2, 0) and shelf at (5, 1, 5),
            // the ghost goes to (5, 0.8, 5), putting the point exactly on the shelf.
            ghost.transform.position = target.position - rotation * point.localPosition;

            // Only Invalid is switched to Valid; any other failing status is left as it is.
            if (__instance.m_placementStatus == Player.PlacementStatus.Invalid)
            {
                __instance.m_placementStatus = Player.PlacementStatus.Valid;
                __instance.SetPlacementGhostValid(true);
            }
        }
    }
}
