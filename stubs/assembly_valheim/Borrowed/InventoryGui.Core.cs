// Stand-in for the game's inventory window (InventoryGui), only what chests and stations call; the GUI owner's file replaces it.
using UnityEngine;

public partial class InventoryGui : MonoBehaviour
{
    public static InventoryGui m_instance;

    public static InventoryGui instance => m_instance;

    /// <summary>The container shown beside the player's grid, or null.</summary>
    public Container m_currentContainer;

    public void Awake()
    {
        m_instance = this;
    }

    /// <summary>Opens the window, with a container beside the player's grid when one is given.</summary>
    public void Show(Container container, int activeGroup = 1)
    {
        m_currentContainer = container;
    }
}
