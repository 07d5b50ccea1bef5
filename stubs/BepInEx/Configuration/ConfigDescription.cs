// Stand-in for BepInEx's ConfigDescription: a setting's description text, acceptable values and tags.
using System;

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? throw new ArgumentNullException(nameof(description));
            AcceptableValues = acceptableValues;
            Tags = tags ?? Array.Empty<object>();
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        /// <summary>Extra objects for other tools (a settings window's attributes, for example).</summary>
        public object[] Tags { get; }
    }
}
