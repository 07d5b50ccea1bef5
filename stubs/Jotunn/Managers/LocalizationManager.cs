// Stand-in for Jotunn's LocalizationManager: hands each mod its CustomLocalization.
namespace Jotunn.Managers
{
    public class LocalizationManager
    {
        private static LocalizationManager s_instance;

        public static LocalizationManager Instance => s_instance ??= new LocalizationManager();

        private readonly Entities.CustomLocalization _localization = new Entities.CustomLocalization();

        /// <summary>The mod's localization (one here: the game runs one mod).</summary>
        public Entities.CustomLocalization GetLocalization() => _localization;
    }
}
