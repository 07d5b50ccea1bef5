// Stand-in for the settings-window attributes class mods put in a config description's tags (global namespace, as mods declare it).
public class ConfigurationManagerAttributes
{
    /// <summary>The server's value is sent to the clients and replaces theirs (see SynchronizationManager).</summary>
    public bool IsAdminOnly;

    /// <summary>Higher values are listed first within a category.</summary>
    public int? Order;

    /// <summary>The category shown instead of the section name; null shows the section.</summary>
    public string Category;

    /// <summary>The name shown instead of the key; null shows the key.</summary>
    public string DispName;
}
