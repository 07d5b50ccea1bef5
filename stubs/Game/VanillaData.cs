// Stands in for the game's asset files: builds the vanilla prefabs (items, stations, pieces, creatures, sounds, piece tables)
// and recipes and status effects named in vanilla.json, with the fields it gives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

public static class VanillaData
{
    /// <summary>
    /// The prefabs of each section of the file, by section name ("items", "stations", …), and the recipes; the status
    /// effects of its "effects" section (each named by its entry, of the type it names) go into <paramref name="effects"/>.
    /// </summary>
    public static Dictionary<string, List<GameObject>> Load(string path, Transform holder, List<StatusEffect> effects, out List<Recipe> recipes)
    {
        using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path),
            new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
        var sections = new Dictionary<string, List<GameObject>>();
        var byName = new Dictionary<string, GameObject>();
        var effectByName = new Dictionary<string, StatusEffect>();
        var fills = new List<(GameObject owner, object target, JsonElement json)>();

        // First every prefab object and status effect, so fields can name any of them; under the inactive holder nothing wakes up.
        foreach (JsonProperty section in doc.RootElement.EnumerateObject())
        {
            if (section.Value.ValueKind != JsonValueKind.Object || section.Name == "recipes") continue;
            if (section.Name == "effects")
            {
                foreach (JsonProperty entry in section.Value.EnumerateObject())
                foreach (JsonProperty typed in entry.Value.EnumerateObject())
                {
                    Type type = typeof(Character).Assembly.GetType(typed.Name)
                        ?? throw new InvalidDataException(entry.Name + ": no status effect type " + typed.Name);
                    var effect = (StatusEffect)ScriptableObject.CreateInstance(type);
                    effect.name = entry.Name;
                    effects.Add(effectByName[entry.Name] = effect);
                    fills.Add((null, effect, typed.Value));
                }
                continue;
            }
            var list = sections[section.Name] = new List<GameObject>();
            foreach (JsonProperty entry in section.Value.EnumerateObject())
            {
                var go = new GameObject(entry.Name);
                go.transform.SetParent(holder, false);
                list.Add(byName[entry.Name] = go);
            }
        }

        // Then the components, then their fields (a field may name another prefab's component or a status effect).
        foreach (JsonProperty section in doc.RootElement.EnumerateObject())
        {
            if (section.Value.ValueKind != JsonValueKind.Object || section.Name == "recipes" || section.Name == "effects") continue;
            foreach (JsonProperty entry in section.Value.EnumerateObject())
            {
                GameObject go = byName[entry.Name];
                if (section.Name == "items")
                {
                    go.AddComponent<ZNetView>();
                    ItemDrop drop = go.AddComponent<ItemDrop>();
                    AddModel(go, entry.Value);
                    drop.m_itemData.m_shared.m_icons = new[] { BlankIcon(entry.Name) };
                    fills.Add((go, drop.m_itemData.m_shared, entry.Value));
                    continue;
                }
                if (section.Name != "tables" && section.Name != "sounds") go.AddComponent<ZNetView>();
                AddComponents(go, go, entry.Value, fills);
            }
        }
        foreach (var (owner, target, json) in fills) Fill(target, json, owner, byName, effectByName);

        // The recipes ("Recipe_" + the item's name), whose fields name the prefabs above.
        recipes = new List<Recipe>();
        if (doc.RootElement.TryGetProperty("recipes", out JsonElement recipeSection))
        {
            foreach (JsonProperty entry in recipeSection.EnumerateObject())
            {
                Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
                recipe.name = "Recipe_" + entry.Name;
                Fill(recipe, entry.Value, holder.gameObject, byName, effectByName);
                recipes.Add(recipe);
            }
        }
        return sections;
    }

    /// <summary>Adds the components the object names (by type, the game's or the engine's), and its "children" with theirs, to fill later.</summary>
    private static void AddComponents(GameObject owner, GameObject go, JsonElement json, List<(GameObject, object, JsonElement)> fills)
    {
        foreach (JsonProperty component in json.EnumerateObject())
        {
            if (component.Name == "children")
            {
                foreach (JsonProperty child in component.Value.EnumerateObject())
                {
                    var childGo = new GameObject(child.Name);
                    childGo.transform.SetParent(go.transform, false);
                    AddComponents(owner, childGo, child.Value, fills);
                }
                continue;
            }
            Type type = typeof(Character).Assembly.GetType(component.Name) ?? typeof(Collider).Assembly.GetType("UnityEngine." + component.Name)
                ?? throw new InvalidDataException(go.name + ": no component type " + component.Name);
            fills.Add((owner, go.AddComponent(type), component.Value));
        }
    }

    /// <summary>
    /// A placeholder box where the game's item has its model: a "model" child for the item on the ground and,
    /// for what is worn on the body, an "attach" child with a skinned mesh (what VisEquipment puts on the body);
    /// for what is held in the hands, an "attach" child with a plain mesh (what VisEquipment puts in the hand).
    /// </summary>
    private static void AddModel(GameObject item, JsonElement json)
    {
        Material material = new Material(Shader.Find("Standard")) { name = item.name };
        var model = new GameObject("model");
        model.transform.SetParent(item.transform, false);
        model.AddComponent<MeshFilter>().sharedMesh = Placeholder(item.name);
        model.AddComponent<MeshRenderer>().sharedMaterial = material;

        string type = json.TryGetProperty("itemType", out JsonElement t) ? t.GetString() : "";
        if (type is "Chest" or "Legs" or "Shoulder" or "Helmet" or "Utility")
        {
            var attach = new GameObject("attach");
            attach.transform.SetParent(item.transform, false);
            SkinnedMeshRenderer skin = attach.AddComponent<SkinnedMeshRenderer>();
            skin.sharedMesh = Placeholder(item.name);
            skin.sharedMaterial = material;
        }
        else if (type is "OneHandedWeapon" or "TwoHandedWeapon" or "TwoHandedWeaponLeft" or "Bow" or "Shield" or "Tool" or "Torch")
        {
            var attach = new GameObject("attach");
            attach.transform.SetParent(item.transform, false);
            attach.AddComponent<MeshFilter>().sharedMesh = Placeholder(item.name);
            attach.AddComponent<MeshRenderer>().sharedMaterial = material;
        }
    }

    /// <summary>A copy of the engine's unit cube mesh under the item's name: the placeholder has a surface.</summary>
    private static Mesh Placeholder(string name)
    {
        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Mesh mesh = UnityEngine.Object.Instantiate(cube.GetComponent<MeshFilter>().sharedMesh);
        UnityEngine.Object.DestroyImmediate(cube);
        mesh.name = name;
        return mesh;
    }

    /// <summary>A blank placeholder sprite where the game's item has its icon (a 1×1 texture, named after the item).</summary>
    private static Sprite BlankIcon(string name)
    {
        Sprite icon = Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
        icon.name = name;
        return icon;
    }

    private static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
    {
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>Sets each field the object names ("name" sets m_name) on the target, a part of the owner prefab.</summary>
    private static void Fill(object target, JsonElement json, GameObject owner, Dictionary<string, GameObject> byName,
        Dictionary<string, StatusEffect> effects)
    {
        foreach (JsonProperty p in json.EnumerateObject())
        {
            FieldInfo field = target.GetType().GetField("m_" + p.Name)
                ?? throw new InvalidDataException(target.GetType().Name + " has no field m_" + p.Name);
            field.SetValue(target, Value(p.Value, field.FieldType, owner, byName, effects));
        }
    }

    /// <summary>
    /// A value of the type: for a name, a status effect of the file, or a child of the owner or else a prefab (or a
    /// component of it); a list or array element by element, an object field by field, anything else as JSON reads
    /// it (enums by name).
    /// </summary>
    private static object Value(JsonElement json, Type type, GameObject owner, Dictionary<string, GameObject> byName,
        Dictionary<string, StatusEffect> effects)
    {
        if (typeof(StatusEffect).IsAssignableFrom(type))
            return effects.TryGetValue(json.GetString(), out StatusEffect effect) ? effect : throw new InvalidDataException("No status effect " + json.GetString());
        if (typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            string name = json.GetString();
            GameObject go = owner.transform.Find(name)?.gameObject;
            if (go == null && !byName.TryGetValue(name, out go)) throw new InvalidDataException("No prefab " + name);
            if (type == typeof(GameObject)) return go;
            return go.GetComponent(type) ?? throw new InvalidDataException(name + " has no " + type.Name);
        }
        if (json.ValueKind == JsonValueKind.Array)
        {
            Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            var items = new List<object>();
            foreach (JsonElement e in json.EnumerateArray()) items.Add(Value(e, element, owner, byName, effects));
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                return array;
            }
            var list = (IList)Activator.CreateInstance(type);
            foreach (object item in items) list.Add(item);
            return list;
        }
        if (json.ValueKind == JsonValueKind.Object)
        {
            object value = Activator.CreateInstance(type);
            Fill(value, json, owner, byName, effects);
            return value;
        }
        return json.Deserialize(type, s_options);
    }
}
