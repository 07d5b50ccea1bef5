// Stand-in for Jotunn's CustomPiece: a mod building piece made as a real copy of a game piece prefab, with its config.
using System;
using Jotunn.Configs;
using Jotunn.Extensions;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        /// <summary>A copy of the piece prefab baseName named name, with the config's name, description and category.</summary>
        public CustomPiece(string name, string baseName, PieceConfig pieceConfig)
        {
            PieceConfig = pieceConfig ?? new PieceConfig();
            PiecePrefab = PrefabManager.Instance.CreateClonedPrefab(name, baseName);
            if (PiecePrefab == null) return;
            Piece = PiecePrefab.GetComponent<Piece>();
            if (Piece == null)
            {
                Logger.LogWarning("Piece " + name + ": the base prefab " + baseName + " has no Piece.");
                return;
            }
            if (PieceConfig.Name != null) Piece.m_name = PieceConfig.Name;
            if (PieceConfig.Description != null) Piece.m_description = PieceConfig.Description;
            if (!string.IsNullOrEmpty(PieceConfig.Category))
            {
                if (Enum.TryParse(PieceConfig.Category, true, out Piece.PieceCategory category)) Piece.m_category = category;
                else Logger.LogWarning("Piece " + name + ": no build category " + PieceConfig.Category + "; the base's is kept.");
            }
            // A station extension from the start; the station it extends is found when the piece is registered.
            if (!string.IsNullOrEmpty(PieceConfig.ExtendStation)) PiecePrefab.GetOrAddComponent<StationExtension>();
        }

        public GameObject PiecePrefab { get; }

        public Piece Piece { get; }

        public PieceConfig PieceConfig { get; }

        public override string ToString() => PiecePrefab != null ? PiecePrefab.name : "(no prefab)";
    }
}
