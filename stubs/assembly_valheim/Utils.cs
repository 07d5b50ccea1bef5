// Stand-in for the game's helper statics: Utils, StringExtensionMethods (stable string hash) and ZLog.
using System;
using UnityEngine;

public static partial class Utils
{
    public enum IterativeSearchType
    {
        DepthFirst,
        BreadthFirst
    }

    /// <summary>The prefab name of an instance: its name without the "(Clone)" suffixes.</summary>
    public static string GetPrefabName(GameObject gameObject)
    {
        return gameObject == null ? "" : GetPrefabName(gameObject.name);
    }

    public static string GetPrefabName(string name)
    {
        if (name == null) return "";
        int cut = name.IndexOf("(Clone)", StringComparison.Ordinal);
        if (cut >= 0) name = name.Substring(0, cut);
        return name.TrimEnd();
    }

    /// <summary>The first descendant of <paramref name="parent"/> named <paramref name="name"/>.</summary>
    public static Transform FindChild(Transform parent, string name, IterativeSearchType searchType = IterativeSearchType.BreadthFirst)
    {
        if (parent == null) return null;
        if (searchType == IterativeSearchType.DepthFirst)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.name == name) return child;
                Transform found = FindChild(child, name, searchType);
                if (found != null) return found;
            }
            return null;
        }
        var queue = new System.Collections.Generic.Queue<Transform>();
        queue.Enqueue(parent);
        while (queue.Count > 0)
        {
            Transform t = queue.Dequeue();
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                if (child.name == name) return child;
                queue.Enqueue(child);
            }
        }
        return null;
    }

    /// <summary>The camera that renders the world: the first camera in the scene, or null.</summary>
    public static Camera GetMainCamera()
    {
        return UnityEngine.Object.FindObjectOfType<Camera>();
    }

    /// <summary>Moves a window back inside the screen when it sticks out.</summary>
    public static void ClampUIToScreen(RectTransform transform)
    {
        if (transform == null) return;
        var corners = new Vector3[4];
        transform.GetWorldCorners(corners);
        float dx = 0f, dy = 0f;
        if (corners[2].x > Screen.width) dx = Screen.width - corners[2].x;
        if (corners[0].x + dx < 0f) dx = -corners[0].x;
        if (corners[2].y > Screen.height) dy = Screen.height - corners[2].y;
        if (corners[0].y + dy < 0f) dy = -corners[0].y;
        if (dx != 0f || dy != 0f) transform.position += new Vector3(dx, dy, 0f);
    }

    public static Color Vec3ToColor(Vector3 c)
    {
        return new Color(c.x, c.y, c.z);
    }
}

public static partial class StringExtensionMethods
{
    /// <summary>A hash of the text that is the same in every run and on every machine.</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash1 = 5381;
            int hash2 = hash1;
            for (int i = 0; i < str.Length && str[i] != '\0'; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ str[i];
                if (i == str.Length - 1 || str[i + 1] == '\0') break;
                hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
            }
            return hash1 + hash2 * 1566083941;
        }
    }
}

public static partial class ZLog
{
    public static void Log(object o)
    {
        Debug.Log(o);
    }
}
