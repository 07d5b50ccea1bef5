// Stand-in plumbing (no game counterpart): builds the GUI hierarchies the game's prefabs would hold, with the
// engine's UI components, so the game GUI stand-ins can make their own objects when the host adds them.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class GuiBuild
{
    private static GameObject s_prefabs;

    /// <summary>
    /// Keeps a built object as a prefab: active itself, under a holder that is never active, so it is not in the
    /// scene (no updates, not shown) while its copies come out active.
    /// </summary>
    public static GameObject AsPrefab(GameObject go)
    {
        if (s_prefabs == null)
        {
            s_prefabs = new GameObject("GuiPrefabs");
            s_prefabs.SetActive(false);
        }
        go.transform.SetParent(s_prefabs.transform, false);
        if (!go.activeSelf) go.SetActive(true);
        return go;
    }

    /// <summary>A new object with a RectTransform under the parent.</summary>
    public static RectTransform Rect(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        if (parent != null) rt.SetParent(parent, false);
        return rt;
    }

    /// <summary>Fills the parent.</summary>
    public static void Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }

    /// <summary>Anchored at one point of the parent, with its pivot there, at an offset and a size.</summary>
    public static void Place(RectTransform rt, Vector2 anchor, Vector2 position, Vector2 size)
    {
        rt.anchorMin = anchor;
        rt.anchorMax = anchor;
        rt.pivot = anchor;
        rt.sizeDelta = size;
        rt.anchoredPosition = position;
    }

    /// <summary>A top-left anchored child at a place (y downwards) and a size.</summary>
    public static void PlaceTopLeft(RectTransform rt, float x, float y, float width, float height)
    {
        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = new Vector2(0f, 1f);
        rt.pivot = new Vector2(0f, 1f);
        rt.sizeDelta = new Vector2(width, height);
        rt.anchoredPosition = new Vector2(x, -y);
    }

    public static Image Image(string name, Transform parent, Color color)
    {
        RectTransform rt = Rect(name, parent);
        var image = rt.gameObject.AddComponent<Image>();
        image.color = color;
        return image;
    }

    /// <summary>A text, localized as it is set (as the game's prefabs localize their labels when they load).</summary>
    public static TMP_Text Text(string name, Transform parent, string text, float size)
    {
        RectTransform rt = Rect(name, parent);
        var t = rt.gameObject.AddComponent<TextMeshProUGUI>();
        t.text = Localization.instance.Localize(text);
        t.fontSize = size;
        t.color = Color.white;
        return t;
    }

    /// <summary>A button with a background image and a text child called "Text".</summary>
    public static Button Button(string name, Transform parent, string label, Action onClick)
    {
        RectTransform rt = Rect(name, parent);
        var image = rt.gameObject.AddComponent<Image>();
        image.color = new Color(0.3f, 0.3f, 0.3f, 1f);
        var button = rt.gameObject.AddComponent<Button>();
        button.targetGraphic = image;
        TMP_Text text = Text("Text", rt, label, 16f);
        Stretch(text.rectTransform);
        if (onClick != null) button.onClick.AddListener(() => onClick());
        return button;
    }

    /// <summary>A blank sprite under a name (where the game's GUI has a named sprite of its art).</summary>
    public static Sprite NamedSprite(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    /// <summary>A panel: an image with a frame child called "Bkg" filling it.</summary>
    public static RectTransform Panel(string name, Transform parent, float width, float height)
    {
        RectTransform rt = Rect(name, parent);
        rt.sizeDelta = new Vector2(width, height);
        Image bkg = Image("Bkg", rt, new Color(0.15f, 0.12f, 0.1f, 0.9f));
        Stretch(bkg.rectTransform);
        return rt;
    }
}
