// Stand-in for Jotunn's PieceConfig: a building piece's name, description, piece table and category, station and ingredients.
namespace Jotunn.Configs
{
    public class PieceConfig
    {
        /// <summary>The piece's name token; null keeps the base piece's.</summary>
        public string Name { get; set; }

        /// <summary>The piece's description token; null keeps the base piece's.</summary>
        public string Description { get; set; }

        /// <summary>The tool whose build menu lists the piece ("Hammer"), or the piece table's prefab name.</summary>
        public string PieceTable { get; set; }

        /// <summary>The build menu tab ("Crafting", "Building"…); null keeps the base piece's.</summary>
        public string Category { get; set; }

        /// <summary>Prefab name of the station that must be near to build the piece; null or empty needs none.</summary>
        public string CraftingStation { get; set; }

        /// <summary>Prefab name of the station this piece extends (as a station extension); null or empty extends none.</summary>
        public string ExtendStation { get; set; }

        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
    }
}
