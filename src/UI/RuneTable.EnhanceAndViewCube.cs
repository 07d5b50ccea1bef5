/*
 * Drives the altar's enhancement tab and the small view cube beside the item preview. Rows built
 * by EnhanceRow add picks to EnhanceQueue on left click and remove them on right click, and
 * UpdateEnhanceStatus and RefreshEnhanceSlots show that queue. ApplyEnhancement starts
 * ApplySequence as a coroutine, which applies the head of the queue one pick at a time while
 * _enhancing blocks removals. BuildViewCube must run before the other cube methods: it creates an
 * off-screen camera and a six-faced cube on CubeLayer, renders them into a RenderTexture shown in
 * a RawImage, and records nine highlight tiles per face in CubeRegions. RegionUnder maps a pointer
 * to one of those regions by raycasting, and SetView turns a region into yaw and pitch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RunasDeYggdrasil.Altar;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Items;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI;

internal static partial class RuneTable
{
    /// <summary>
    /// Destroys every tile and rebuilds all five each time, so a hidden strip keeps no stale tiles
    /// for the next time it is shown.
    /// </summary>
    static void RefreshEnhanceSlots(bool show)
    {
        if (_enhanceSlots == null) return;
        for (var i = _enhanceSlots.childCount - 1; i >= 0; i--)
            UnityEngine.Object.Destroy(_enhanceSlots.GetChild(i).gameObject);
        _enhanceSlots.parent.gameObject.SetActive(show);
        if (!show) return;

        // Cinco telhas: azuis as ja aplicadas, destacadas as que estao na fila.
        var applied = Enhancements.TotalLevel(_item);
        var queued = EnhanceQueue.Count;
        var count = 5;
        // The strip spans four steps plus one full tile; with SlotStep 40 and SlotDiagonal 50 it
        // would be 4*40+50 = 210 wide.
        var width = (count - 1) * SlotStep + SlotDiagonal;
        _enhanceSlots.sizeDelta = new Vector2(width, SlotDiagonal);
        for (var i = 0; i < count; i++)
        {
            // True only for indices in [applied, applied+queued); with 2 applied and 2 queued,
            // tiles 0–1 are blue, 2–3 highlighted and 4 uncoloured.
            var state = i >= applied && i < applied + queued;
            // Centres the strip: tile 0 sits at -width/2 + SlotDiagonal/2, so its left edge meets
            // the strip's left edge.
            Slot(i * SlotStep - width * 0.5f + SlotDiagonal * 0.5f,
                i >= applied ? (state ? (Color?)EnhanceNext : null) : EnhanceBlue,
                state, false, _enhanceSlots);
        }
    }

    /// <summary>
    /// Builds one row for a pick under _enhanceList, where count is the number of matching restored
    /// items available when the list is built.
    /// </summary>
    static void EnhanceRow(EnhancementPick pick, int count, int total)
    {
        var kind = pick.Kind;
        var queued = Queued(kind, pick.Tier);
        var queuedRow = queued > 0;
        // Decided once at build time and used only for hover and dimming; the click handler checks
        // again with a fresh inventory count.
        var canQueue = CanQueue(pick, count);
        var level = Enhancements.LevelOf(_item, kind);

        var row = new GameObject("Aprimoramento", typeof(RectTransform), typeof(Image), typeof(Button), typeof(LayoutElement), typeof(CanvasGroup));
        var rt = (RectTransform)row.transform;
        rt.SetParent(_enhanceList, false);
        row.GetComponent<LayoutElement>().minHeight = 64f;
        var bg = row.GetComponent<Image>();
        bg.sprite = EquipmentPanel.RoundedSprite();
        bg.type = Image.Type.Sliced;
        bg.pixelsPerUnitMultiplier = 2f;
        // Rows that already have entries in the queue get a translucent gold fill and a gold
        // border.
        bg.color = queuedRow ? new Color(Gold.r, Gold.g, Gold.b, 0.18f) : new Color(1, 1, 1, 0.04f);
        var border = Outline(rt, queuedRow ? Gold : new Color(1f, 1, 1, 0.12f));
        // Only rows that could be queued when built get a hover border.
        if (canQueue)
        {
            var hover = row.AddComponent<HoverBorder>();
            hover.Border = border;
            hover.Normal = border.color;
        }

        // Icone do tipo.
        var iconObj = new GameObject("Icone", typeof(RectTransform), typeof(Image));
        var iconRect = (RectTransform)iconObj.transform;
        iconRect.SetParent(rt, false);
        iconRect.pivot = new Vector2(0f, 0.5f);
        iconRect.anchorMin = iconRect.anchorMax = new Vector2(0f, 0.5f);
        iconRect.anchoredPosition = new Vector2(8f, 0f);
        iconRect.sizeDelta = new Vector2(44f, 44f);
        var iconImage = iconObj.GetComponent<Image>();
        iconImage.sprite = Enhancements.IconOf(kind, worn: false, pick.Tier);
        iconImage.preserveAspect = true;
        iconImage.raycastTarget = false;

        // With level 1 applied and 2 queued, the name reads "+1 (+2)", blue for applied and
        // highlighted for queued.
        var badge = level > 0 ? $" <color=#{ColorUtility.ToHtmlStringRGB(EnhanceBlue)}>+{level}</color>" : "";
        if (queued > 0) badge += $" <color=#{ColorUtility.ToHtmlStringRGB(EnhanceNext)}>(+{queued})</color>";
        var name = EquipmentPanel.NewText(rt, Texts(Enhancements.NameToken(kind, pick.Tier)) + badge, 16f,
            Color.white, TextAlignmentOptions.MidlineLeft, "Alegreya.ttf");
        Place(name.rectTransform, new Vector2(0f, 0.5f), new Vector2(1f, 1f), new Vector2(60f, 0f), new Vector2(-50f, -4f));
        name.textWrappingMode = TextWrappingModes.NoWrap;
        name.overflowMode = TextOverflowModes.Ellipsis;

        // Contagem restante, descontada a fila.
        var countText = EquipmentPanel.NewText(rt, Texts("runas_mesa_count", count - queued), 14f,
            count - queued > 0 ? Gold : Muted, TextAlignmentOptions.MidlineRight, "Roboto.ttf");
        Place(countText.rectTransform, new Vector2(1f, 0.5f), new Vector2(1f, 1f), new Vector2(-50f, 0f), new Vector2(-10f, -4f));

        // The description token is the name token with "_desc" appended.
        var desc = EquipmentPanel.NewText(rt, Texts(Enhancements.NameToken(kind, pick.Tier) + "_desc"), ParamFont,
            new Color(0.78f, 0.78f, 0.82f), TextAlignmentOptions.TopLeft, "Roboto.ttf");
        Place(desc.rectTransform, new Vector2(0f, 0f), new Vector2(1f, 0.5f), new Vector2(60f, 4f), new Vector2(-10f, 0f));
        desc.textWrappingMode = TextWrappingModes.Normal;
        desc.overflowMode = TextOverflowModes.Ellipsis;

        // Cada clique adiciona ao final da fila; o aplicador segue a ordem da fila.
        var button = row.GetComponent<Button>();
        button.transition = Selectable.Transition.None;
        // Reads the inventory again at click time, because the captured count can be stale after
        // earlier clicks; each accepted click appends, so one pick may appear several times.
        button.onClick.AddListener(() =>
        {
            if (!CanQueue(pick, Enhancements.CountRestored(Player.m_localPlayer?.GetInventory(), kind, pick.Tier))) return;
            EnhanceQueue.Add(pick);
            RefreshEnhance();
        });

        // Clique com o botao direito remove o aprimoramento da fila.
        row.AddComponent<RightClick>().Action = () =>
        {
            // Blocked while applying, since ApplySequence reads and removes index 0 and a removal
            // mid-run would change which pick it applies next.
            if (_enhancing) return;
            // Removes the last equal entry, so earlier picks keep their place in the queue order.
            var i = EnhanceQueue.LastIndexOf(pick);
            if (i < 0) return;
            EnhanceQueue.RemoveAt(i);
            RefreshEnhance();
        };
        // Rows with queued entries stay at full opacity even when no more can be added, so they
        // still read as removable.
        if (!canQueue && !queuedRow) row.GetComponent<CanvasGroup>().alpha = 0.55f;
    }

    /// <summary>
    /// Picks the first matching case in order: no item, applying, not enhanceable, at the cap of 5,
    /// empty queue, and otherwise a queue summary.
    /// </summary>
    static void UpdateEnhanceStatus()
    {
        if (_enhanceStatus == null) return;
        var inventory = Player.m_localPlayer?.GetInventory();
        var level = Enhancements.TotalLevel(_item);
        string text;
        if (_item == null) text = Texts("runas_ui_noitems");
        else if (_enhancing) text = Texts("runas_mesa_enh_applying");
        else if (!Enhancements.CanEnhance(_item)) text = Texts("runas_mesa_enh_none");
        else if (level >= 5) text = Texts("runas_mesa_enh_max", 5);
        else if (EnhanceQueue.Count == 0) text = Texts("runas_mesa_enh_pick");
        else
        {
            // Distinct gives one line per different pick in first-queued order, so a queue [A, B,
            // A] reads "A ×2, B ×1".
            var lines = EnhanceQueue.Distinct().Select(p => $"{Texts(Enhancements.NameToken(p.Kind, p.Tier))} ×{Queued(p.Kind, p.Tier)}");
            var cost = QueueCost();
            var eitr = Enhancements.EitrIn(inventory);
            // Passes the projected level, for example 2 applied + 2 queued = 4, together with the
            // queue's Eitr cost and the Eitr held.
            text = Texts("runas_mesa_enh_queue", string.Join(", ", lines), level + EnhanceQueue.Count, cost, eitr);
            // A shortfall adds a red line but keeps the queue summary above it.
            if (eitr < cost) text += "\n<color=#D9735F>" + Texts("runas_mesa_enh_no_eitr", cost, eitr) + "</color>";
        }
        _enhanceStatus.text = text;
    }

    // Aplica a fila em sequencia, com um efeito no altar por aprimoramento gravado.
    static void ApplyEnhancement()
    {
        // Prevents a second run and needs a selected item; an empty queue only refreshes the
        // status text.
        if (_enhancing || _item == null) return;
        if (EnhanceQueue.Count == 0)
        {
            UpdateEnhanceStatus();
            return;
        }
        // The coroutine needs a component to run on; without _root or its Watcher nothing starts
        // and _enhancing stays false.
        var watcher = _root != null ? _root.GetComponent<Watcher>() : null;
        if (watcher != null) watcher.StartCoroutine(ApplySequence(_item));
    }

    /// <summary>
    /// Sets the lock and refreshes first, then stops when the queue empties, when the selection
    /// moves off item, or when Apply returns a non-null reason.
    /// </summary>
    static IEnumerator ApplySequence(ItemDrop.ItemData item)
    {
        _enhancing = true;
        RefreshEnhance();
        var inventory = Player.m_localPlayer?.GetInventory();
        var applied = 0;
        string reason = null;
        EnhancementPick last = default;
        while (EnhanceQueue.Count > 0 && _item == item)
        {
            var pick = EnhanceQueue[0];
            reason = EnhancementEffects.Apply(inventory, item, pick);
            // A failed pick is left at the head of the queue, so the player still sees it queued.
            if (reason != null) break;
            EnhanceQueue.RemoveAt(0);
            applied++;
            AltarFx.AtAltar(AltarFx.Action.Enhance, _station);
            last = pick;
            // Refreshes after every success, so the slots and counts advance step by step.
            RefreshEnhance();
            // O passo visivel de aplicacao usa tempo real: escala do jogo nao afeta a espera entre os passos.
            if (EnhanceQueue.Count > 0) yield return new WaitForSecondsRealtime(EnhanceInterval);
        }
        // Cleared before the final refresh, so the status no longer shows the applying message.
        _enhancing = false;
        if (applied > 0)
        {
            // One success names that pick; several show only the count; both read TotalLevel after
            // all steps have run.
            var message = applied == 1
                ? Texts("runas_mesa_enh_applied", NameOf(item), Texts(Enhancements.NameToken(last.Kind, last.Tier)), Enhancements.TotalLevel(item))
                : Texts("runas_mesa_enh_applied_many", NameOf(item), applied, Enhancements.TotalLevel(item));
            MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, message);
        }
        RefreshEnhance();
        // Written after the final refresh, so the failure reason is the last text written to the
        // status.
        if (reason != null && _enhanceStatus != null)
            _enhanceStatus.text = "<color=#D9735F>" + reason + "</color>";
    }

    // ---- Renderizacao ------------------------------------------------------
    // Camera extra que enxerga um cubo inteiro numa textura.

    static void BuildViewCube(RectTransform previewFrame)
    {
        // Destroys any previous camera and cube and clears both maps, so a rebuild does not add a
        // second set of faces or region tiles.
        if (_cubeCamera != null) UnityEngine.Object.Destroy(_cubeCamera.gameObject);
        if (_cubeRoot != null) UnityEngine.Object.Destroy(_cubeRoot.gameObject);
        CubeRegions.Clear();
        CubeSides.Clear();

        // Size 256x256 with a 24-bit depth buffer, which the depth-tested face layers need.
        _cubeTexture = new RenderTexture(256, 256, 24);
        var camObj = new GameObject("RdY_AltarCuboCamera");
        UnityEngine.Object.DontDestroyOnLoad(camObj);
        _cubeCamera = camObj.AddComponent<Camera>();
        _cubeCamera.targetTexture = _cubeTexture;
        // Renders only CubeLayer onto a fully transparent background, so only the cube appears
        // over the preview.
        _cubeCamera.cullingMask = 1 << CubeLayer;
        _cubeCamera.clearFlags = CameraClearFlags.SolidColor;
        _cubeCamera.backgroundColor = new Color(0, 0, 0, 0);
        _cubeCamera.fieldOfView = 30f;
        // The camera sits 3.4 from the cube's centre, and the unit cube reaches at most about 0.87
        // from it, so 2–6 holds it whole (about 2.53–4.27).
        _cubeCamera.nearClipPlane = 2f;
        _cubeCamera.farClipPlane = 6f;

        var rootObj = new GameObject("RdY_AltarCubo", typeof(BoxCollider));
        UnityEngine.Object.DontDestroyOnLoad(rootObj);
        rootObj.layer = CubeLayer;
        _cubeRoot = rootObj.transform;
        _cubeRoot.position = CubeOrigin;
        // A caixa segue os giros do cubo; e o que o raio corta.
        rootObj.GetComponent<BoxCollider>().size = Vector3.one;

        // Top and bottom use forward or back as up, because LookRotation needs an up vector that
        // is not parallel to the normal; shade lightens the top and darkens the sides and bottom.
        Face(normal: Vector3.back,    up: Vector3.up,      token: "runas_mesa_view_front",  shade: 1.00f);
        Face(normal: Vector3.forward, up: Vector3.up,      token: "runas_mesa_view_back",   shade: 1.00f);
        Face(normal: Vector3.right,   up: Vector3.up,      token: "runas_mesa_view_right",  shade: 0.90f);
        Face(normal: Vector3.left,    up: Vector3.up,      token: "runas_mesa_view_left",   shade: 0.90f);
        Face(normal: Vector3.up,      up: Vector3.forward, token: "runas_mesa_view_top",    shade: 1.15f);
        Face(normal: Vector3.down,    up: Vector3.back,    token: "runas_mesa_view_bottom", shade: 0.80f);
        // Both stay inactive until SetCubeActive turns them on.
        camObj.SetActive(false);
        rootObj.SetActive(false);

        var cuboObj = new GameObject("CuboDeVistas", typeof(RectTransform), typeof(RawImage));
        var cuboRect = (RectTransform)cuboObj.transform;
        cuboRect.SetParent(previewFrame, false);
        // Pinned to the preview frame's top-right corner, inset 10 on each axis.
        cuboRect.pivot = cuboRect.anchorMin = cuboRect.anchorMax = new Vector2(1, 1);
        cuboRect.anchoredPosition = new Vector2(-10f, -10f);
        cuboRect.sizeDelta = new Vector2(SquareSize, SquareSize);
        cuboObj.GetComponent<RawImage>().texture = _cubeTexture;
        cuboObj.AddComponent<CubeInput>();
    }

    // Uma face: aro, fundo, nove regioes de destaque e legenda.
    static void Face(Vector3 normal, Vector3 up, string token, float shade)
    {
        // Placed at normal*0.5 and rotated so its local forward points into the cube; negative
        // local z therefore points outward, which is why every layer uses negative z.
        var face = new GameObject("Face");
        face.layer = CubeLayer;
        face.transform.SetParent(_cubeRoot, false);
        face.transform.localPosition = normal * 0.5f;
        face.transform.localRotation = Quaternion.LookRotation(-normal, up);
        CubeSides.Add(new KeyValuePair<Vector3, GameObject>(normal, face));

        // Aro e fundo.
        Solid(face.transform, Vector2.zero, Vector2.one, Gold, 0f);
        // The 0.95 fill leaves a 0.025-wide gold rim on each side.
        Solid(face.transform, Vector2.zero, Vector2.one * 0.95f,
            new Color(CubeFill.r * shade, CubeFill.g * shade, CubeFill.b * shade, 1f), -0.004f);

        // The face's local x axis in cube space, used with up to place its tiles.
        var right = face.transform.localRotation * Vector3.right;
        for (var cx = -1; cx <= 1; cx++)
        for (var cy = -1; cy <= 1; cy++)
        {
            // The centre band is 0.6 wide and the edge bands of width CubeBand are centred at
            // ±0.4.
            var width = cx == 0 ? 0.6f : CubeBand;
            var height = cy == 0 ? 0.6f : CubeBand;
            var tileCenter = new Vector2(cx * 0.4f, cy * 0.4f);
            var tile = Quad(face.transform, tileCenter, new Vector2(width, height),
                new Color(Gold.r, Gold.g, Gold.b, 0.5f), order: 0, z: -0.008f);
            tile.enabled = false;
            // On the front face (normal back, right +x), cx=1 and cy=1 give (1,1,-1), the
            // front-top-right corner, which the right and top faces also reach.
            var position = normal + cx * right + cy * up;
            var region = new Vector3Int((int)Mathf.Round(position.x), (int)Mathf.Round(position.y), (int)Mathf.Round(position.z));
            // Tiles are grouped by region across faces, so 54 tiles fill 26 regions: 6 centres
            // with 1, 12 edges with 2 and 8 corners with 3.
            if (!CubeRegions.TryGetValue(region, out var tiles)) CubeRegions[region] = tiles = new List<CubeTile>();
            tiles.Add(new CubeTile { Renderer = tile });
        }

        // Legenda sobre a face.
        var nameObj = new GameObject("Nome");
        // Font and size are set while the object is inactive; it is activated before the text is
        // set.
        nameObj.SetActive(false);
        nameObj.layer = CubeLayer;
        nameObj.transform.SetParent(face.transform, false);
        nameObj.transform.localPosition = new Vector3(0f, 0f, -0.012f);
        var name = nameObj.AddComponent<TextMeshPro>();
        // Falls back from bold to regular; if neither loads, the TextMeshPro default font stays.
        var bold = ModFonts.Get("Roboto-Bold.ttf") ?? ModFonts.Get("Roboto.ttf");
        if (bold != null) name.font = bold;
        nameObj.SetActive(true);
        // Auto sizing fits each caption into a 0.54 square, between 0.3 and 1.8.
        const float nameSize = 0.54f;
        name.rectTransform.sizeDelta = new Vector2(nameSize, nameSize);
        name.enableAutoSizing = true;
        name.fontSizeMin = 0.3f;
        name.fontSizeMax = 1.8f;
        name.textWrappingMode = TextWrappingModes.NoWrap;
        name.alignment = TextAlignmentOptions.Center;
        name.color = Gold;
        name.sortingOrder = 1;
        name.text = Texts(token);
    }

    // Quadrado cheio no material do cubo; sem o material, cai numa parte de sprite.
    static void Solid(Transform parent, Vector2 center, Vector2 size, Color color, float z)
    {
        // Without the shader the part becomes a sprite at order -1, behind tiles drawn at order 0.
        var material = CubeMaterial();
        if (material == null) { Quad(parent, center, size, color, -1, z); return; }
        var part = new GameObject("Solido", typeof(MeshFilter), typeof(MeshRenderer)) { layer = CubeLayer };
        part.transform.SetParent(parent, false);
        part.transform.localPosition = new Vector3(center.x, center.y, z);
        part.transform.localScale = new Vector3(size.x, size.y, 1f);
        part.GetComponent<MeshFilter>().sharedMesh = CubeQuad();
        var renderer = part.GetComponent<MeshRenderer>();
        renderer.sharedMaterial = material;
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        // A property block colours each part separately while all of them share one material.
        var properties = new MaterialPropertyBlock();
        properties.SetColor("_Color", color);
        renderer.SetPropertyBlock(properties);
    }

    static SpriteRenderer Quad(Transform parent, Vector2 center, Vector2 size, Color color, int order, float z)
    {
        // The 4-pixel sprite at 4 pixels per unit is one unit across, so the scale equals size in
        // face units.
        var obj = new GameObject("Parte", typeof(SpriteRenderer)) { layer = CubeLayer };
        obj.transform.SetParent(parent, false);
        // O z afasta a parte da face.
        obj.transform.localPosition = new Vector3(center.x, center.y, z);
        obj.transform.localScale = new Vector3(size.x, size.y, 1f);
        var image = obj.GetComponent<SpriteRenderer>();
        image.sprite = CubeWhite();
        image.color = color;
        image.sortingOrder = order;
        return image;
    }

    static Material CubeMaterial()
    {
        // Cached after first creation; returns null whenever Hidden/Internal-Colored cannot be
        // found.
        if (_cubeMaterial != null) return _cubeMaterial;
        var shader = Shader.Find("Hidden/Internal-Colored");
        if (shader == null) return null;
        _cubeMaterial = new Material(shader) { name = "RdY_Cubo", renderQueue = 2000 };
        // Opaque blending, no culling so either side draws, and depth writes with LessEqual, so
        // the small z offsets decide which layer shows.
        _cubeMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
        _cubeMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
        _cubeMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
        _cubeMaterial.SetInt("_ZWrite", 1);
        _cubeMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.LessEqual);
        return _cubeMaterial;
    }

    static Mesh CubeQuad()
    {
        // One shared unit quad centred on the origin; with culling off its winding does not
        // matter.
        if (_cubeQuad != null) return _cubeQuad;
        _cubeQuad = new Mesh { name = "RdY_CuboQuadrado" };
        _cubeQuad.vertices = new[]
        {
            new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0),
            new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0)
        };
        // White vertex colours leave the colour to the per-part _Color property.
        _cubeQuad.colors = new[] { Color.white, Color.white, Color.white, Color.white };
        _cubeQuad.triangles = new[] { 0, 2, 1, 0, 3, 2 };
        _cubeQuad.RecalculateBounds();
        return _cubeQuad;
    }

    // 4x4 branco compartilhado por todas as partes: so o tamanho e a cor as diferenciam.
    static Sprite CubeWhite()
    {
        // Cached; Clamp keeps the edges from sampling the opposite side.
        if (_cubeWhite != null) return _cubeWhite;
        var texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        for (var y = 0; y < 4; y++)
        for (var x = 0; x < 4; x++)
            texture.SetPixel(x, y, new Color(1, 1, 1, 1));
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.Apply();
        _cubeWhite = Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 4f);
        return _cubeWhite;
    }

    // So a camera e o cubo ligam e desligam: as faces nascem direto filhas do cubo.
    static void SetCubeActive(bool on)
    {
        if (_cubeCamera != null) _cubeCamera.gameObject.SetActive(on);
        if (_cubeRoot != null) _cubeRoot.gameObject.SetActive(on);
    }

    // A camera orbita o cubo a 3.4 de distancia, sempre olhando para ele.
    static void UpdateCubeCamera(Quaternion rotation)
    {
        // Position is the origin minus 3.4 along the camera's own forward; at identity rotation it
        // sits at -3.4 z facing the front face.
        if (_cubeCamera == null) return;
        _cubeCamera.transform.rotation = rotation;
        _cubeCamera.transform.position = CubeOrigin + rotation * new Vector3(0f, 0f, -3.4f);
    }

    static void SetView(float yaw, float pitch)
    {
        // Also resets pan to zero and zoom to 1 before UpdateCamera.
        _yaw = yaw;
        _pitch = pitch;
        _pan = Vector3.zero;
        _zoom = 1f;
        UpdateCamera();
    }

    static void SetView(Vector3Int region)
    {
        // Region (1,0,-1) normalises to (0.707,0,-0.707), giving pitch 0 and yaw
        // atan2(-0.707,0.707) = -45°.
        var direction = ((Vector3)region).normalized;
        // The clamp keeps Asin defined if rounding pushes y past ±1.
        var pitch = Mathf.Asin(Mathf.Clamp(direction.y, -1f, 1f)) * Mathf.Rad2Deg;
        // For straight up or down, x and z are about zero, so yaw is set to 0 and pitch becomes
        // ±90.
        var yaw = Mathf.Abs(direction.x) < 0.0001f && Mathf.Abs(direction.z) < 0.0001f
            ? 0f : Mathf.Atan2(-direction.x, -direction.z) * Mathf.Rad2Deg;
        SetView(yaw, pitch);
    }

    // Regiao do cubo sob o ponteiro: -1/0/1 por eixo, conforme o ponto de impacto do raio.
    static Vector3Int? RegionUnder(RectTransform rt, Vector2 screen, Camera uiCamera)
    {
        // Null when there is no cube camera or the point cannot be mapped into the image's
        // rectangle.
        if (_cubeCamera == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, screen, uiCamera, out var local)) return null;
        var rect = rt.rect;
        // Normalises the local point into 0–1 across the RawImage, which matches the camera's
        // viewport because the texture fills the image.
        var viewport = new Vector3((local.x - rect.xMin) / rect.width, (local.y - rect.yMin) / rect.height, 0f);
        if (viewport.x < 0 || viewport.x > 1f || viewport.y < 0 || viewport.y > 1f) return null;

        var ray = _cubeCamera.ViewportPointToRay(viewport);
        // Casts only against CubeLayer and only up to Gap, so scene colliders are ignored.
        if (!Physics.Raycast(ray, out var hit, Gap, 1 << CubeLayer)) return null;
        var local2 = _cubeRoot.InverseTransformPoint(hit.point);
        // ±0.3 matches the 0.6-wide centre band; hit (0.5, 0.35, -0.1) gives (1,1,0), the
        // right-top edge.
        int Axis(float v) => v > 0.3f ? 1 : v < -0.3f ? -1 : 0;
        var region = new Vector3Int(Axis(local2.x), Axis(local2.y), Axis(local2.z));
        // A hit lies on a face at ±0.5, so one axis is always nonzero; the zero check still
        // returns null for that case.
        return region == Vector3Int.zero ? null : region;
    }

    // Textos em ingles das janelas da oficina.
    public static Dictionary<string, string> WorkshopTextsEn() => new()
    {
        ["runas_ext_title"] = "Trophies", ["runas_ext_bosses"] = "Bosses",
        ["runas_ext_none"] = "No trophies in your inventory.",
        ["runas_ext_pick"] = "Click a trophy to add it; right-click removes one. Shift: the whole stack (except boss trophies).",
        ["runas_ext_selected"] = "Selected", ["runas_ext_none_selected"] = "No trophy chosen yet.",
        ["runas_ext_total"] = "Total: {0}", ["runas_ext_button"] = "Extract",
        ["runas_ext_done"] = "Extracted {0} Volatile Eitr from {1} trophies.",
        ["runas_res_title"] = "Rune materials", ["runas_res_none"] = "No worn items, enhancement items or runes in your inventory, bag or base chests.",
        ["runas_res_craft"] = "Crafting",
        ["runas_res_cat_worn"] = "Worn items", ["runas_res_cat_upgrade"] = "Enhancement items", ["runas_res_cat_runes"] = "Runes",
        ["runas_res_runes_minor"] = "Lesser runes", ["runas_res_runes_common"] = "Common runes",
        ["runas_res_current"] = "Now: {0}", ["runas_res_result"] = "Result:",
        ["runas_res_combine"] = "{0} equal ones become one of the next level.", ["runas_res_upgrade"] = "Combine",
        ["runas_res_done_many"] = "{0}× {1} created.",
        ["runas_res_select"] = "Choose a worn item on the left.",
        ["runas_res_bonus"] = "Material bonus: {0}", ["runas_res_material"] = "Material used in the restoration:",
        ["runas_res_costs"] = "Restoration costs:", ["runas_res_button"] = "Restore",
        ["runas_res_done_one"] = "{0} created.", ["runas_res_done"] = "{0} items restored."
    };
}
