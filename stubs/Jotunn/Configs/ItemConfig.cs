// Stand-in for Jotunn's ItemConfig: an item's name, description, weight and stack size, and its recipe (station, level, amount, ingredients).
namespace Jotunn.Configs
{
    public class ItemConfig
    {
        /// <summary>The item's name token; null keeps the base item's.</summary>
        public string Name { get; set; }

        /// <summary>The item's description token; null keeps the base item's.</summary>
        public string Description { get; set; }

        /// <summary>The item's weight; null keeps the base item's.</summary>
        public float? Weight { get; set; }

        /// <summary>How many fit in one stack; null keeps the base item's.</summary>
        public int? StackSize { get; set; }

        /// <summary>How many items one craft makes.</summary>
        public int Amount { get; set; } = 1;

        /// <summary>Prefab name of the crafting station; null or empty crafts by hand.</summary>
        public string CraftingStation { get; set; }

        public int MinStationLevel { get; set; } = 1;

        /// <summary>The recipe's ingredients; with none, the item has no recipe.</summary>
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
    }
}
