// Stand-in for Jotunn's PieceManager: mod building pieces, put into ZNetScene and into their piece table with station and ingredients.
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;
using Jotunn.Extensions;
using UnityEngine;

namespace Jotunn.Managers
{
    public class PieceManager
    {
        private static PieceManager s_instance;

        public static PieceManager Instance => s_instance ??= new PieceManager();

        internal readonly List<CustomPiece> Pieces = new List<CustomPiece>();

        // Pieces whose station and ingredients were set.
        private readonly HashSet<CustomPiece> _resolved = new HashSet<CustomPiece>();

        /// <summary>
        /// Adds the piece: its prefab goes into ZNetScene and its piece table's list, with its station, extended station
        /// and ingredients, at the game's "prefabs ready" moment, or at once if that moment has passed.
        /// </summary>
        public bool AddPiece(CustomPiece customPiece)
        {
            if (customPiece == null || customPiece.PiecePrefab == null || customPiece.Piece == null)
            {
                Logger.LogWarning("Piece " + customPiece + " has no prefab with a Piece and was not added.");
                return false;
            }
            if (Pieces.Any(p => p.PiecePrefab.name == customPiece.PiecePrefab.name))
            {
                Logger.LogWarning("Piece " + customPiece + " was already added.");
                return false;
            }
            Pieces.Add(customPiece);
            PrefabManager.Instance.AddPrefab(customPiece.PiecePrefab);
            if (PrefabManager.Instance.GameReady) RegisterInPieceTables();
            return true;
        }

        /// <summary>
        /// Host API (also run by PrefabManager.VanillaPrefabsAvailable): sets each added piece's station, extended station
        /// and ingredients and puts it into its piece table. A piece whose table, station or ingredient cannot be found
        /// yet is left out with a warning and tried again at the next call.
        /// </summary>
        public void RegisterInPieceTables()
        {
            foreach (CustomPiece piece in Pieces)
            {
                if (!_resolved.Contains(piece))
                {
                    if (!Resolve(piece)) continue;
                    _resolved.Add(piece);
                }
                PieceTable table = FindPieceTable(piece.PieceConfig.PieceTable);
                if (table == null)
                {
                    Logger.LogWarning("Piece " + piece + ": piece table " + piece.PieceConfig.PieceTable + " not found.");
                    continue;
                }
                if (!table.m_pieces.Contains(piece.PiecePrefab)) table.m_pieces.Add(piece.PiecePrefab);
            }
        }

        private static bool Resolve(CustomPiece piece)
        {
            var config = piece.PieceConfig;
            CraftingStation station = null;
            if (!string.IsNullOrEmpty(config.CraftingStation))
            {
                station = ItemManager.FindStation(config.CraftingStation);
                if (station == null)
                {
                    Logger.LogWarning("Piece " + piece + ": crafting station " + config.CraftingStation + " not found.");
                    return false;
                }
            }
            CraftingStation extended = null;
            if (!string.IsNullOrEmpty(config.ExtendStation))
            {
                extended = ItemManager.FindStation(config.ExtendStation);
                if (extended == null)
                {
                    Logger.LogWarning("Piece " + piece + ": station to extend " + config.ExtendStation + " not found.");
                    return false;
                }
            }
            Piece.Requirement[] resources = ItemManager.BuildRequirements(config.Requirements, "Piece " + piece);
            if (resources == null) return false;

            piece.Piece.m_craftingStation = station;
            piece.Piece.m_resources = resources;
            if (extended != null)
            {
                piece.PiecePrefab.GetOrAddComponent<StationExtension>().m_craftingStation = extended;
            }
            return true;
        }

        /// <summary>
        /// The piece table of that name: the build table of the tool item so named ("Hammer"), else the PieceTable on the
        /// prefab so named, else any loaded PieceTable so named.
        /// </summary>
        private static PieceTable FindPieceTable(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            GameObject prefab = PrefabManager.Instance.GetPrefab(name);
            if (prefab != null)
            {
                ItemDrop tool = prefab.GetComponent<ItemDrop>();
                if (tool != null && tool.m_itemData.m_shared.m_buildPieces != null) return tool.m_itemData.m_shared.m_buildPieces;
                PieceTable own = prefab.GetComponent<PieceTable>();
                if (own != null) return own;
            }
            return Resources.FindObjectsOfTypeAll<PieceTable>().FirstOrDefault(t => t.name == name || t.gameObject.name == name);
        }
    }
}
