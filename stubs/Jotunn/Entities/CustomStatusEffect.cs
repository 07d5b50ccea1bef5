// Stand-in for Jotunn's CustomStatusEffect: a mod status effect to be put into ObjectDB.
namespace Jotunn.Entities
{
    public class CustomStatusEffect
    {
        /// <param name="fixReference">Whether references to game objects in the effect are placeholders to resolve; effects made in code pass false.</param>
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference)
        {
            StatusEffect = statusEffect;
            FixReference = fixReference;
        }

        public StatusEffect StatusEffect { get; }

        public bool FixReference { get; }

        public override string ToString() => StatusEffect != null ? StatusEffect.name : "(no status effect)";
    }
}
