// Stand-in for Jotunn's RequirementConfig: one ingredient of a recipe or piece, by item prefab name.
namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }

        /// <summary>Prefab name of the ingredient.</summary>
        public string Item { get; set; }

        public int Amount { get; set; }

        /// <summary>Extra amount for each quality level of an upgrade.</summary>
        public int AmountPerLevel { get; set; }

        /// <summary>Whether deconstructing gives the ingredient back.</summary>
        public bool Recover { get; set; }
    }
}
