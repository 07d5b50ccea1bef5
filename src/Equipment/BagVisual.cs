/*
 * Draws the equipped bag on the player's body. Each frame, LateUpdate works out which bag model to
 * show: the owner reads it from BagStorage and publishes it in the ZDO, and other clients read it
 * from there. LateUpdate then compares it, along with chest, legs, model index and belt, against
 * the values last shown, and rebuilds only when one of them changes. Attach instantiates the
 * imported prefab and rebinds its skinned mesh onto the body's bones by name. ApplyShape then
 * either has BagFit fit the bag and its strap to the armor, or picks a belt blend shape and pushes
 * the hip vertices outward. Both paths end in UpdateCapeCollider, which builds a MagicaCloth2
 * capsule around the bag. For the local player, TogglePoints opens a window for editing, trying on
 * and saving per-armor point adjustments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Managers;
using RunasDeYggdrasil.Altar;
using UnityEngine;

namespace RunasDeYggdrasil.Equipment;

// Bolsa equipada mostrada no corpo: modelo importado preso aos ossos do
// personagem e ajustado à armadura, com um colisor MagicaCloth2 para a roupa.
internal class BagVisual : MonoBehaviour
{
  /// <summary>
  /// Hashed with GetStableHashCode so every client computes the same ZDO key when reading the model
  /// name the owner publishes.
  /// </summary>
  private static readonly int ZdoBag = "rdy_bolsa_visual".GetStableHashCode();

  // Bolsa do mod -> modelo importado equivalente
  private static readonly Dictionary<string, string> Models = new()
  {
    ["RdY_BolsaPrado"] = "Bolsa_Prado",
    ["RdY_BolsaFloresta"] = "Bolsa_FlorestaNegra",
    ["RdY_BolsaPantano"] = "Bolsa_Pantano",
    ["RdY_BolsaMontanha"] = "Bolsa_Montanha",
    ["RdY_BolsaPlanicies"] = "Bolsa_Planicies",
    ["RdY_BolsaNevoas"] = "Bolsa_Nevoas",
    ["RdY_BolsaAshlands"] = "Bolsa_Ashlands",
  };

  /// <summary>
  /// Both are taken from the same GameObject in Awake; LateUpdate does nothing until the view is
  /// valid.
  /// </summary>
  private Player _player;
  private ZNetView _nview;
  /// <summary>
  /// Values LateUpdate last acted on, compared every frame to detect a change.
  /// </summary>
  private string _shownBag = "";
  private int _shownChest;
  private int _shownLegs;
  /// <summary>
  /// Starts at -1 so the first LateUpdate sees a change whenever GetModelIndex returns a
  /// non-negative index.
  /// </summary>
  private int _shownModel = -1;
  private int _shownBelt;

  private GameObject _instance;
  private SkinnedMeshRenderer _renderer;
  private BagFit _fit;
  /// <summary>
  /// Maps the bag mesh's local vertex space into the instance's space; set in Attach and reused by
  /// the collider and belt code.
  /// </summary>
  private Matrix4x4 _meshToInstance;
  /// <summary>
  /// Bind pose of the hips bone; its inverse applied to the zero vector gives the hip joint's
  /// position in mesh space.
  /// </summary>
  private Matrix4x4 _hipsBind;
  private Transform _hipsBone;
  /// <summary>
  /// Index into the renderer's bone array; -1 when no hips bone was found.
  /// </summary>
  private int _hipsIndex = -1;
  /// <summary>
  /// Untouched vertices, kept only when there is no BagFit, so each FitBelt call starts from the
  /// original shape and pushes never accumulate.
  /// </summary>
  private Vector3[] _baseVerts;
  private MagicaCloth2.MagicaCapsuleCollider _capeCol;
  // -- ajuste interativo ------------------------------------------------------
  private bool _window;
  /// <summary>
  /// Live adjustment for _editKey; null while that armor has no unsaved edit.
  /// </summary>
  private BagFit.Ajuste _editing;
  /// <summary>
  /// Set by Resetar: shape with automatic values for this armor even if a saved adjustment exists.
  /// </summary>
  private bool _forceAuto;
  private Vector2 _scroll;
  /// <summary>
  /// Armor key the live edit belongs to; empty until CurrentAjuste first runs with the window open.
  /// </summary>
  private string _editKey = "";
  /// <summary>
  /// Raw text of each row's field by label, so a half-typed value survives the repaints between
  /// keystrokes.
  /// </summary>
  private readonly Dictionary<string, string> _texts = new();
  /// <summary>
  /// Updated from GUILayout.Window each OnGUI, so dragging the window persists.
  /// </summary>
  private Rect _rect = new(40f, 80f, 380f, 640f);

  // Mudanças por armadura ainda não salvas: trocar de peitoral preserva o que
  // já foi ajustado nas outras.
  private string _status = "";
  /// <summary>
  /// Edits for armor keys other than the live one, keyed like ArmorKey.
  /// </summary>
  private readonly Dictionary<string, BagFit.Ajuste> _pending = new();
  /// <summary>
  /// Keys reset to automatic values but not yet saved.
  /// </summary>
  private readonly HashSet<string> _pendingAuto = new();

  /// <summary>
  /// Builds or updates one capsule collider, parented to the hips bone, that roughly encloses the
  /// bag body so cloth on the shoulders collides with it.
  /// </summary>
  private void UpdateCapeCollider()
  {
    // Without a hips bone, renderer or instance there is no frame to place the capsule in, so any
    // existing one is removed.
    if (_hipsBone == null || _renderer == null || _instance == null)
    {
      RemoveCapeCollider();
      return;
    }
    // Forma = a mochila, não a alça: todos os vértices dela (com o blend
    // shape ativo), no espaço da instância.
    var mesh = _renderer.sharedMesh;
    var verts = mesh.vertices;
    // The last blend shape with weight over 50 counts as active; ApplyShape raises at most one
    // shape, to 100.
    var shape = -1;
    for (int i = 0; i < mesh.blendShapeCount; i++)
    {
      if (_renderer.GetBlendShapeWeight(i) > 50f) shape = i;
    }
    if (shape >= 0)
    {
      var delta = new Vector3[verts.Length];
      // The last frame holds the full-weight delta, matching the weight of 100 set in ApplyShape.
      mesh.GetBlendShapeFrameVertices(shape, mesh.GetBlendShapeFrameCount(shape) - 1, delta, null, null);
      for (int i = 0; i < verts.Length; i++) verts[i] += delta[i];
    }

    var pts = new List<Vector3>();
    for (int i = 0; i < verts.Length; i++)
    {
      // Strap vertices are left out so the capsule follows the bag alone.
      if (_fit != null && _fit.IsStrap(i)) continue;
      pts.Add(_meshToInstance.MultiplyPoint3x4(verts[i]));
    }
    // With fewer than four points no usable box can be measured, so the collider is dropped rather
    // than left with a stale size.
    if (pts.Count < 4)
    {
      RemoveCapeCollider();
      return;
    }

    // Centroid of the bag points, used only to choose the outward direction.
    var c = Vector3.zero;
    foreach (var p in pts) c += p;
    c /= pts.Count;

    // Cápsula pela caixa da forma: eixo = do quadril para a mochila, raio
    // limitado a 12 cm, comprimento pela maior medida transversal.
    var origin = _meshToInstance.MultiplyPoint3x4(_hipsBind.inverse.MultiplyPoint3x4(Vector3.zero));
    // Outward axis from the hip joint to the bag, flattened to the horizontal; if the centroid
    // sits within 1 mm of the hip it falls back to Vector3.back.
    var axis = c - origin;
    axis.y = 0f;
    if (axis.sqrMagnitude < 1e-6f) axis = Vector3.back;
    axis.Normalize();
    var up = Vector3.up;
    var lateral = Vector3.Cross(up, axis);

    // Projects every point onto the outward, up and lateral axes to get the extent of an oriented
    // box.
    float loMain = float.MaxValue, hiMain = float.MinValue;
    float loLat = float.MaxValue, hiLat = float.MinValue;
    float loUp = float.MaxValue, hiUp = float.MinValue;
    foreach (var p in pts)
    {
      var m = Vector3.Dot(p, axis);
      var v = Vector3.Dot(p, up);
      var l = Vector3.Dot(p, lateral);
      loMain = Mathf.Min(loMain, m); hiMain = Mathf.Max(hiMain, m);
      loUp = Mathf.Min(loUp, v); hiUp = Mathf.Max(hiUp, v);
      loLat = Mathf.Min(loLat, l); hiLat = Mathf.Max(hiLat, l);
    }
    var sizeLat = hiLat - loLat;
    var sizeUp = hiUp - loUp;
    var sizeMain = hiMain - loMain;
    // The longer of the lateral and vertical extents becomes the capsule length. For example,
    // lateral 0.30, vertical 0.20 and outward 0.10 give length 0.30 and radius min(0.12, max(0.10,
    // 0.20) * 0.5) = 0.10.
    var lateralMajor = sizeLat >= sizeUp;
    var centerAxis = lateralMajor ? lateral : up;
    var length = lateralMajor ? sizeLat : sizeUp;
    var span2 = lateralMajor ? sizeUp : sizeLat;
    var radius = Mathf.Min(0.12f, Mathf.Max(sizeMain, span2) * 0.5f);
    // Length is kept at least one diameter so the capsule never gets shorter than its two end
    // caps.
    length = Mathf.Max(length, 2f * radius);

    // Along the outward axis, the center sits one radius in from the farthest point plus 5 mm, so
    // the outer surface just clears the bag.
    var center = axis * (hiMain + 0.005f - radius)
      + up * ((loUp + hiUp) * 0.5f)
      + lateral * ((loLat + hiLat) * 0.5f);

    bool created = false;
    if (_capeCol == null)
    {
      // Começa desativado para os parâmetros valerem já na ativação.
      var go = new GameObject("RdY_ColisorBolsa");
      go.SetActive(false);
      // Parenting to the hips bone makes the capsule follow the body's animation without per-frame
      // updates.
      go.transform.SetParent(_hipsBone, false);
      _capeCol = go.AddComponent<MagicaCloth2.MagicaCapsuleCollider>();
      _capeCol.direction = MagicaCloth2.MagicaCapsuleCollider.Direction.Y;
      _capeCol.alignedOnCenter = true;
      go.SetActive(true);
      created = true;
    }

    // Maps instance space into hips bone space: the inverse of _meshToInstance goes back to mesh
    // space, then the bind pose goes into bone-local space.
    var hipsLocal = _hipsBind * _meshToInstance.inverse;
    var t = _capeCol.transform;
    t.localPosition = hipsLocal.MultiplyPoint3x4(center);
    // The capsule lies along local Y, so Y is rotated onto the chosen length axis.
    t.localRotation = Quaternion.FromToRotation(Vector3.up, hipsLocal.MultiplyVector(centerAxis).normalized);
    var lossy = _hipsBone.lossyScale.x;
    // Cancels the hips bone's world scale, read from x only, so radius and length stay in world
    // meters; a scale near zero is treated as 1.
    t.localScale = Vector3.one / (Mathf.Abs(lossy) > 1e-6f ? lossy : 1f);
    _capeCol.SetSize(radius, radius, length);
    // Publica a mudança de tamanho para o cloth.
    _capeCol.UpdateParameters();
    // Registration happens only when the collider is created; later calls just resize it.
    if (created) RegisterCapeCollider(true);
  }

  /// <summary>
  /// Adds the capsule to, or removes it from, the player's cloth collider list and the collider
  /// list of every MagicaCloth under the shoulder item instances.
  /// </summary>
  private void RegisterCapeCollider(bool add)
  {
    var vis = _player != null ? _player.m_visEquipment : null;
    if (vis == null || _capeCol == null) return;
    if (add)
    {
      // The Contains checks keep repeated registration from adding duplicates.
      if (!vis.m_clothColliders.Contains(_capeCol)) vis.m_clothColliders.Add(_capeCol);
    }
    else
    {
      vis.m_clothColliders.Remove(_capeCol);
    }
    // Malhas da roupa no ombro: o colisor entra também na lista de cada uma.
    if (vis.m_shoulderItemInstances == null) return;
    foreach (var item in vis.m_shoulderItemInstances)
    {
      if (item == null) continue;
      foreach (var mgt in item.GetComponentsInChildren<MagicaCloth2.MagicaCloth>(true))
      {
        var list = mgt.SerializeData.colliderCollisionConstraint.colliderList;
        if (add)
        {
          if (!list.Contains(_capeCol)) list.Add(_capeCol);
        }
        else
        {
          list.Remove(_capeCol);
        }
        // Marks the cloth's parameters as changed after its collider list is edited.
        mgt.SetParameterChange();
      }
    }
  }

  /// <summary>
  /// Unregisters before destroying, so no collider list keeps a reference to a destroyed component.
  /// </summary>
  private void RemoveCapeCollider()
  {
    if (_capeCol == null) return;
    RegisterCapeCollider(false);
    Destroy(_capeCol.gameObject);
    _capeCol = null;
  }

  /// <summary>
  /// Key for the visible chest and legs by prefab name, with "-" for an empty slot or unknown hash;
  /// for example "ArmorIronChest+ArmorIronLegs", or "-+-" with no armor.
  /// </summary>
  private static string ArmorKey(VisEquipment vis)
  {
    string Name(int hash) => hash == 0 ? "-" : ObjectDB.instance?.GetItemPrefab(hash)?.name ?? "-";
    return Name(vis.m_currentChestItemHash) + "+" + Name(vis.m_currentLegItemHash);
  }

  // Ajuste em edição (só enquanto a janela está aberta) tem prioridade sobre o salvo.
  // Voltar para uma armadura já ajustada recupera o ajuste dela.
  private BagFit.Ajuste CurrentAjuste()
  {
    // A null return makes BagFit use its automatic values.
    var key = ArmorKey(_player.m_visEquipment);
    if (_window && _nview.IsOwner())
    {
      // The armor changed while the window is open: the old key's edit is stashed, and the new
      // key's pending edit becomes live and is removed from the pending sets, so it is held in one
      // place only.
      if (key != _editKey)
      {
        Stash();
        _editKey = key;
        _editing = _pending.TryGetValue(key, out var p) ? p : null;
        _forceAuto = _pendingAuto.Contains(key);
        _pending.Remove(key);
        _pendingAuto.Remove(key);
        _texts.Clear();
      }
      if (_forceAuto) return null;
      if (_editing != null) return _editing;
    }
    return BagPointsStore.Get(key);
  }

  /// <summary>
  /// Saves the live edit of _editKey into the pending sets; Edit and Resetar keep _editing and
  /// _forceAuto from both being set, so at most one entry is written.
  /// </summary>
  private void Stash()
  {
    if (string.IsNullOrEmpty(_editKey)) return;
    if (_editing != null) _pending[_editKey] = _editing;
    else if (_forceAuto) _pendingAuto.Add(_editKey);
  }

  /// <summary>
  /// Counts armors with unsaved changes; the live key was removed from the pending sets when it was
  /// loaded, so it is counted once.
  /// </summary>
  private int Unsaved() => _pending.Count + _pendingAuto.Count + (_editing != null || _forceAuto ? 1 : 0);

  /// <summary>
  /// Opens or closes the window; both directions clear all edit state, so closing discards every
  /// unsaved change.
  /// </summary>
  public string TogglePoints()
  {
    _window = !_window;
    _showPoints = _window;
    _texts.Clear();
    _status = "";
    _closeWarned = false;
    _editing = null;
    _forceAuto = false;
    _editKey = "";
    _pending.Clear();
    _pendingAuto.Clear();
    // On close the try-on armor is replaced by the real equipment before the bag is reshaped.
    if (!_window) RestoreArmor();
    GUIManager.BlockInput(_window);
    UpdateLight();
    Reapply();
    // Returns the message for the caller: the fit's point table when open with a fit.
    return !_window ? "Janela dos pontos fechada." : _fit != null ? _fit.Table : "Sem bolsa com alça equipada.";
  }

  /// <summary>
  /// Reshapes the bag for the values already shown, so edits take effect at once without waiting
  /// for an equipment change.
  /// </summary>
  private void Reapply()
  {
    if (_renderer != null)
    {
      ApplyShape(_shownBag, _shownChest, _shownLegs, _shownModel);
    }
    else
    {
      // Sem malha: só os marcadores são refeitos.
      BuildMarkers();
    }
  }

  /// <summary>
  /// Runs only on the local player's component while the window is open.
  /// </summary>
  private void Update()
  {
    if (!_window) return;
    if (_player != Player.m_localPlayer) return;
    // The try-on armor is reapplied every frame so it stays visible.
    KeepTryOn();
    var m = Input.mousePosition;
    // Mouse coordinates count from the bottom, IMGUI rectangles from the top, so y is flipped
    // before the hit test.
    var onUi = _rect.Contains(new Vector2(m.x, Screen.height - m.y));
    // Dragging with the right button outside the window turns the view, at a quarter of the mouse
    // movement.
    if (Input.GetMouseButtonDown(1) && !onUi) _rotating = true;
    if (!Input.GetMouseButton(1)) _rotating = false;
    if (_rotating)
    {
      var d = m - _lastMouse;
      _player.SetMouseLook(new Vector2(d.x, d.y) * 0.25f);
    }
    _lastMouse = m;

    var cam = GameCamera.instance;
    var scroll = Input.mouseScrollDelta.y;
    if (cam != null && !onUi && Mathf.Abs(scroll) > 0.01f)
    {
      // Scrolling outside the window zooms the camera, kept inside its own distance limits.
      cam.m_distance = Mathf.Clamp(cam.m_distance - scroll * 0.5f, cam.m_minDistance, cam.m_maxDistance);
    }
    UpdateLight();
  }

  private Light _light;

  // À noite, com a janela aberta, uma luz entre a câmera e o personagem
  // ilumina os marcadores e a alça.
  private void UpdateLight()
  {
    // Outside night or with the window closed, the helper light is destroyed instead of being
    // hidden.
    if (!_window || EnvMan.instance == null || !EnvMan.IsNight())
    {
      if (_light != null) Destroy(_light.gameObject);
      _light = null;
      return;
    }
    if (_light == null)
    {
      var go = new GameObject("RdY_LuzPontos");
      _light = go.AddComponent<Light>();
      _light.type = LightType.Point;
      _light.range = 6f;
      _light.intensity = 1.6f;
      _light.color = new Color(1f, 0.95f, 0.85f);
      _light.shadows = LightShadows.None;
    }
    // Placed 1.3 m up the body, then 1.5 m toward the camera and 0.3 m higher, so it lights the
    // side being viewed.
    var center = _player.transform.position + Vector3.up * 1.3f;
    var cam = Utils.GetMainCamera();
    var toCam = cam != null ? (cam.transform.position - center).normalized : _player.transform.forward;
    _light.transform.position = center + toCam * 1.5f + Vector3.up * 0.3f;
  }

  private GUIStyle _labelStyle;

  private void OnGUI()
  {
    if (!_window) return;
    if (_player != Player.m_localPlayer) return;

    // Created lazily because GUI.skin can only be read inside OnGUI.
    _labelStyle ??= new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, fontSize = 14 };

    // Rótulos dos pontos sobre o corpo, no espaço de tela da câmera principal.
    var cam = Utils.GetMainCamera();
    if (cam != null && _fit != null && _instance != null)
    {
      foreach (var row in _fit.Rows)
      {
        // Points are stored in instance space, so they are moved to world space and then to screen
        // space.
        var s = cam.WorldToScreenPoint(_instance.transform.TransformPoint(row.Pos));
        // Points behind the camera project with z at or below 0 and are skipped.
        if (s.z <= 0f) continue;
        var r = new Rect(s.x + 8f, Screen.height - s.y - 10f, 50f, 22f);
        GUI.color = Color.black;
        // A black copy drawn 1 px offset acts as a shadow that keeps the label readable on any
        // background.
        GUI.Label(new Rect(r.x + 1f, r.y + 1f, r.width, r.height), row.Label, _labelStyle);
        GUI.color = row.Ignore ? Color.gray : Color.white;
        GUI.Label(r, row.Label, _labelStyle);
      }
    }
    GUI.color = Color.white;

    // A fixed window id keeps IMGUI treating it as the same window across frames.
    _rect = GUILayout.Window(0x52447901, _rect, DrawWindow, "Pontos da alça");
  }

  private void DrawWindow(int id)
  {
    var vis = _player.m_visEquipment;

    GUILayout.BeginHorizontal();
    if (GUILayout.Button("<", GUILayout.Width(32f))) CycleArmor(-1);
    GUILayout.Label(
      ItemName(vis.m_currentChestItemHash, "Sem peitoral"),
      new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold },
      GUILayout.ExpandWidth(true));
    if (GUILayout.Button(">", GUILayout.Width(32f))) CycleArmor(1);
    GUILayout.EndHorizontal();

    var chestPrefab = vis.m_currentChestItemHash == 0 ? null : ObjectDB.instance?.GetItemPrefab(vis.m_currentChestItemHash);
    // The biome is looked up by chest prefab name; with no match FirstOrDefault gives the default
    // tuple, whose null Biome hides the label.
    var set = Sets().FirstOrDefault(x => x.Chest != null && chestPrefab != null && x.Chest.name == chestPrefab.name);
    if (!string.IsNullOrEmpty(set.Biome)) GUILayout.Label("Bioma: " + set.Biome);
    GUILayout.Label("Calças: " + ItemName(vis.m_currentLegItemHash, "nenhuma"));

    var key = ArmorKey(vis);
    GUILayout.Label(
      _forceAuto ? "Valores automáticos (Salvar volta a usá-los)" :
      _editing != null ? "Alterado, não salvo" :
      BagPointsStore.Has(key) ? "Valores salvos" : "Valores automáticos");

    if (_fit == null)
    {
      GUILayout.Label("Equipe uma bolsa com alça (Pântano, Montanha, Planícies, Névoas ou Ashlands).");
    }
    else
    {
      _scroll = GUILayout.BeginScrollView(_scroll, GUILayout.Height(440f));
      Group("Ombro", 'O');
      Group("Frontal", 'F');
      Group("Traseira", 'T');
      GUILayout.EndScrollView();
    }

    if (!string.IsNullOrEmpty(_status)) GUILayout.Label(_status);

    GUILayout.BeginHorizontal();
    // Resetar only switches to automatic values; nothing is saved until Salvar.
    if (GUILayout.Button("Resetar"))
    {
      _editing = null;
      _forceAuto = true;
      _texts.Clear();
      _status = "Valores automáticos.";
      Reapply();
    }
    // The button is drawn even without a fit, but then it does nothing.
    if (GUILayout.Button("Salvar") && _fit != null)
    {
      _closeWarned = false;
      // Saves only the current armor: null after Resetar, otherwise the live edit, otherwise a
      // snapshot of the rows as shown. Other armors' pending edits stay pending.
      BagPointsStore.Set(key, _forceAuto ? null : _editing ?? FromRows());
      BagPointsStore.Save();
      _editing = null;
      _forceAuto = false;
      _status = "Salvo para " + key + ".";
      Reapply();
    }
    // Closing with unsaved changes takes two clicks: the first only warns, the second discards.
    if (GUILayout.Button("Fechar"))
    {
      var pend = Unsaved();
      if (pend > 0 && !_closeWarned)
      {
        _closeWarned = true;
        _status = pend == 1 ? "Há mudanças não salvas. Fechar de novo descarta."
          : pend + " armaduras com mudanças não salvas. Fechar de novo descarta.";
      }
      else
      {
        TogglePoints();
      }
    }
    GUILayout.EndHorizontal();

    GUI.DragWindow();
  }

  /// <summary>
  /// Draws the rows of one group letter, each with a text field, its automatic value and an ignore
  /// toggle.
  /// </summary>
  private void Group(string title, char g)
  {
    var rows = _fit.Rows.Where(r => r.Group == g).ToList();
    GUILayout.Label(title, new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold });
    foreach (var row in rows)
    {
      GUILayout.BeginHorizontal();
      GUILayout.Label(row.Label, GUILayout.Width(34f));
      // The field starts from the row's value with one decimal in invariant culture.
      if (!_texts.TryGetValue(row.Label, out var text)) _texts[row.Label] = text = row.Value.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
      var typed = GUILayout.TextField(text, GUILayout.Width(60f));
      GUILayout.Label("cm", GUILayout.Width(24f));
      GUILayout.Label($"auto {row.Auto:0.0}", GUILayout.Width(70f));
      var ignore = GUILayout.Toggle(row.Ignore, "ignorar");
      GUILayout.EndHorizontal();

      // Raw text is always kept; the edit is applied only when it parses and differs from the
      // current value.
      if (typed != text)
      {
        _texts[row.Label] = typed;
        // Commas are accepted as decimal separators, so "12,5" reads as 12.5.
        if (float.TryParse(typed.Replace(',', '.'), System.Globalization.NumberStyles.Float,
          System.Globalization.CultureInfo.InvariantCulture, out var cm)
            && Mathf.Abs(cm - row.Value) > 0.0001f)
        {
          // Values are clamped to -5..30 cm, so typing 40 applies 30.
          Edit(row, Mathf.Clamp(cm, -5f, 30f), row.Ignore);
        }
      }
      if (ignore != row.Ignore) Edit(row, row.Value, ignore);
    }
  }

  /// <summary>
  /// The first edit snapshots every current row into a new adjustment, so untouched points keep
  /// their shown values.
  /// </summary>
  private void Edit(BagFit.PointRow row, float cm, bool ignore)
  {
    _editing ??= FromRows();
    _forceAuto = false;
    var list = _editing.Group(row.Group);
    while (list.Count <= row.Index) list.Add((0, false));
    list[row.Index] = (cm, ignore);
    _status = "";
    Reapply();
  }

  /// <summary>
  /// Rows are appended in Index order into their group's list, so list positions follow Index.
  /// </summary>
  private BagFit.Ajuste FromRows()
  {
    var a = new BagFit.Ajuste();
    foreach (var row in _fit.Rows.OrderBy(r => r.Index)) a.Group(row.Group).Add((row.Value, row.Ignore));
    return a;
  }

  /// <summary>
  /// Localized display name of the item prefab, or the given text when the hash is 0 or has no
  /// ItemDrop.
  /// </summary>
  private static string ItemName(int hash, string none)
  {
    var go = hash == 0 ? null : ObjectDB.instance?.GetItemPrefab(hash);
    var drop = go != null ? go.GetComponent<ItemDrop>() : null;
    return drop == null ? none : Localization.instance.Localize(drop.m_itemData.m_shared.m_name);
  }

  // (peitoral, calça, bioma) -- o primeiro é vazio: nenhuma armadura.
  private static List<(ItemDrop Chest, ItemDrop Legs, string Biome)> _sets;

  /// <summary>
  /// Fixed biome order for cycling chests; a name that matches no item prefab is skipped by Add.
  /// </summary>
  private static readonly (string, string[])[] Biomes =
  {
    ("Prado", new[] { "ArmorRagsChest", "ArmorLeatherChest" }),
    ("Floresta Negra", new[] { "ArmorTrollLeatherChest", "ArmorBronzeChest" }),
    ("Hildir", new[]
    {
      "ArmorDress1", "ArmorDress2", "ArmorDress3", "ArmorDress4", "ArmorDress5",
      "ArmorDress6", "ArmorDress7", "ArmorDress8", "ArmorDress9", "ArmorDress10",
      "ArmorTunic1", "ArmorTunic2", "ArmorTunic3", "ArmorTunic4", "ArmorTunic5",
      "ArmorTunic6", "ArmorTunic7", "ArmorTunic8", "ArmorTunic9", "ArmorTunic10",
      "ArmorHarvester1", "ArmorHarvester2"
    }),
    ("Pântano", new[] { "ArmorRootChest", "ArmorIronChest" }),
    ("Montanha", new[] { "ArmorWolfChest", "ArmorFenringChest" }),
    ("Planícies", new[] { "ArmorPaddedCuirass", "ArmorLoxChest" }),
    ("Névoas", new[] { "ArmorCarapaceChest", "ArmorMageChest" }),
    ("Ashlands", new[] { "ArmorFlametalChest", "ArmorAshlandsMediumChest", "ArmorMageChest_Ashlands", "ArmorBerserkerChest", "ArmorBerserkerUndeadChest" }),
    ("Norte Profundo", new[] { "ArmorDeepNorthMediumChest", "ArmorDeepNorthHeavyChest", "ArmorDeepNorthMageChest" })
  };

  /// <summary>
  /// Builds the list of armors to cycle through once and caches it in a static field. Entry 0 means
  /// no armor. Then come chests from Biomes, then enabled recipe results labeled "Outros", then the
  /// Hildir trader's items.
  /// </summary>
  private static List<(ItemDrop Chest, ItemDrop Legs, string Biome)> Sets()
  {
    if (_sets != null) return _sets;
    var db = ObjectDB.instance;
    // Montado uma vez só.
    var legs = db.m_items.Select(i => i == null ? null : i.GetComponent<ItemDrop>())
      .Where(d => d != null && d.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Legs).ToList();
    var sets = new List<(ItemDrop, ItemDrop, string)> { (null, null, "") };
    var seen = new HashSet<string>();
    void Add(ItemDrop d, string biome)
    {
      // Only chest items enter, and the seen set deduplicates by prefab name, so an armor keeps
      // the first biome it was added under.
      if (d == null || d.m_itemData.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Chest || !seen.Add(d.name)) return;
      sets.Add((d, LegsFor(d, legs), biome));
    }
    foreach (var (biome, chests) in Biomes)
      foreach (var n in chests) Add(db.GetItemPrefab(n)?.GetComponent<ItemDrop>(), biome);
    foreach (var recipe in db.m_recipes)
      if (recipe != null && recipe.m_enabled && recipe.m_item != null) Add(recipe.m_item, "Outros");
    var trader = ZNetScene.instance?.GetPrefab("Hildir")?.GetComponent<Trader>();
    if (trader != null) foreach (var ti in trader.m_items) Add(ti.m_prefab, "Hildir");
    return _sets = sets;
  }

  /// <summary>
  /// Pairs a chest with legs by swapping the first "Chest" for "Legs" or "Cuirass" for "Greaves",
  /// ignoring case; "ArmorPaddedCuirass" looks for "ArmorPaddedGreaves".
  /// </summary>
  private static ItemDrop LegsFor(ItemDrop chest, List<ItemDrop> legs)
  {
    var name = chest.name;
    foreach (var (a, b) in new[] { ("Chest", "Legs"), ("Cuirass", "Greaves") })
    {
      const System.StringComparison ic = System.StringComparison.OrdinalIgnoreCase;
      var i = name.IndexOf(a, ic);
      if (i < 0) continue;
      var want = name.Substring(0, i) + b + name.Substring(i + a.Length);
      var hit = legs.FirstOrDefault(x => string.Equals(x.name, want, ic));
      if (hit != null) return hit;
    }
    // Sem par no padrão de nome: a calça do mesmo conjunto com o nome mais parecido.
    var set = chest.m_itemData.m_shared.m_setName;
    // Without a set name there is nothing to match by, so the chest gets no legs.
    if (string.IsNullOrEmpty(set)) return null;
    return legs.Where(x => x.m_itemData.m_shared.m_setName == set)
      .OrderByDescending(x => CommonPrefix(x.name, name)).FirstOrDefault();
  }

  /// <summary>
  /// Case-insensitive length of the shared start; "ArmorRootChest" and "ArmorRootLegs" give 9.
  /// </summary>
  internal static int CommonPrefix(string a, string b)
  {
    int n = 0;
    while (n < a.Length && n < b.Length && char.ToLowerInvariant(a[n]) == char.ToLowerInvariant(b[n])) n++;
    return n;
  }

  // ---- Trocar: experimentar armaduras no personagem --------------------------
  private bool _closeWarned;

  /// <summary>
  /// While true, Update keeps forcing _tryChest and _tryLegs onto the visuals.
  /// </summary>
  private bool _trying;
  private int _tryChest;
  private int _tryLegs;
  private Vector3 _lastMouse;
  private bool _rotating;

  // Uma seta troca peitoral e calça juntos; sem calça do conjunto, fica sem calça.
  private void CycleArmor(int dir)
  {
    var vis = _player.m_visEquipment;
    var sets = Sets();
    var curName = vis.m_currentChestItemHash == 0 ? null :
      ObjectDB.instance?.GetItemPrefab(vis.m_currentChestItemHash)?.name;
    // The current chest is found by prefab name; when none matches, cycling starts from entry 0,
    // no armor.
    var i = sets.FindIndex(x => (x.Chest == null ? null : x.Chest.name) == curName);
    if (i < 0) i = 0;
    // Adding Count before the modulo keeps the index non-negative: from 0 with dir -1 it wraps to
    // the last entry.
    i = (i + dir + sets.Count) % sets.Count;
    var s = sets[i];
    _trying = true;
    // Stores stable name hashes, 0 for an empty slot.
    _tryChest = s.Chest != null ? s.Chest.name.GetStableHashCode() : 0;
    _tryLegs = s.Legs != null ? s.Legs.name.GetStableHashCode() : 0;
    _closeWarned = false;
    _status = "";
    KeepTryOn();
  }

  /// <summary>
  /// Applies the try-on hashes, calling a setter only when the visual differs.
  /// </summary>
  private void KeepTryOn()
  {
    if (!_trying) return;
    var vis = _player.m_visEquipment;
    if (vis.m_chestItem != _tryChest) vis.SetChestItem(_tryChest);
    if (vis.m_legItem != _tryLegs) vis.SetLegItem(_tryLegs);
  }

  // Ao fechar, devolve a armadura real.
  private void RestoreArmor()
  {
    // Rebuilds the visuals from the player's real equipment and ends the try-on.
    if (!_trying) return;
    _trying = false;
    _player.SetupVisEquipment(_player.m_visEquipment, false);
  }

  private void Awake()
  {
    _player = GetComponent<Player>();
    _nview = GetComponent<ZNetView>();
  }

  /// <summary>
  /// Postfix on Player.Awake that adds this component once to every player object, local or remote.
  /// </summary>
  [HarmonyPatch(typeof(Player), "Awake")]
  private static class AddToPlayer
  {
    private static void Postfix(Player __instance)
    {
      if (__instance.GetComponent<BagVisual>() == null)
        __instance.gameObject.AddComponent<BagVisual>();
    }
  }

  public static BagVisual Local => Player.m_localPlayer != null ? Player.m_localPlayer.GetComponent<BagVisual>() : null;

  /// <summary>
  /// Releases what the component created and unblocks input if it is destroyed with the window
  /// open.
  /// </summary>
  private void OnDestroy()
  {
    RemoveCapeCollider();
    if (_instance != null) Destroy(_instance);
    if (_markers != null) Destroy(_markers);
    if (_window) GUIManager.BlockInput(false);
    if (_light != null) Destroy(_light.gameObject);
  }

  // ---- Marcadores dos pontos da bolsa ------------------------------------------
  private GameObject _markers;
  private bool _showPoints;

  private static readonly Dictionary<char, Color> GroupColors = new()
  {
    ['O'] = Color.yellow,
    ['F'] = new Color(1f, 0.5f, 0f),
    ['T'] = new Color(0.7f, 0.2f, 1f),
  };

  /// <summary>
  /// Rebuilds every marker from scratch under the instance, so marker positions are instance-local
  /// like the fit's points.
  /// </summary>
  private void BuildMarkers()
  {
    if (_markers != null) Destroy(_markers);
    _markers = null;
    // Markers exist only while the window is open and a fit and instance exist.
    if (!_showPoints || _fit == null || _instance == null) return;

    _markers = new GameObject("RdY_PontosAlca");
    _markers.transform.SetParent(_instance.transform, false);
    var shader = Shader.Find("Sprites/Default") ?? Shader.Find("Unlit/Color");
    void Sphere(string name, Color color, float size)
    {
      var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
      // The primitive's collider is removed so markers never take part in physics.
      Destroy(go.GetComponent<Collider>());
      go.name = name;
      go.transform.SetParent(_markers.transform, false);
      go.transform.localScale = Vector3.one * size;
      var mr = go.GetComponent<MeshRenderer>();
      mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
      // Render queue 4000 draws markers after the body's geometry.
      if (shader != null) mr.material = new Material(shader) { color = color, renderQueue = 4000 };
    }
    // Argolas primeiro (índices fixos 0 e 1), depois uma esfera por ponto.
    Sphere("argola da frente", Color.red, 0.03f);
    // Child order is fixed: the two rings, then one sphere per row in Rows order; MoveMarkers
    // relies on it.
    Sphere("argola de trás", Color.red, 0.03f);
    foreach (var row in _fit.Rows)
    {
      // Cores por grupo; ponto ignorado fica cinza.
      Sphere(row.Label,
        row.Ignore ? Color.gray : GroupColors[row.Group],
        row.Group == 'O' ? 0.028f : 0.022f);
    }
    MoveMarkers();
  }

  /// <summary>
  /// Moves markers to the fit's current positions by child index, in the order BuildMarkers created
  /// them.
  /// </summary>
  private void MoveMarkers()
  {
    if (_markers == null || _fit == null) return;
    var t = _markers.transform;
    if (t.childCount < 2) return;
    t.GetChild(0).localPosition = _fit.RingFront;
    t.GetChild(1).localPosition = _fit.RingBack;
    // Both bounds are checked so a row count that differs from the marker count cannot index out
    // of range.
    for (int i = 0; i + 2 < t.childCount && i < _fit.Rows.Count; i++)
      t.GetChild(i + 2).localPosition = _fit.Rows[i].Pos;
  }

  /// <summary>
  /// Runs after animation, so the strap and markers follow the posed body each frame.
  /// </summary>
  private void LateUpdate()
  {
    if (_player == null || _nview == null || !_nview.IsValid()) return;
    var vis = _player.m_visEquipment;
    if (vis == null || vis.m_bodyModel == null) return;

    var bag = CurrentBag();
    var chestHash = vis.m_currentChestItemHash;
    var legsHash = vis.m_currentLegItemHash;
    var model = vis.GetModelIndex();
    var belt = vis.m_currentUtilityItemHash;
    // Nothing relevant changed: only the strap and markers are refreshed and no reshape happens.
    if (bag == _shownBag && chestHash == _shownChest && legsHash == _shownLegs && model == _shownModel && belt == _shownBelt)
    {
      // Alça e marcadores acompanham o corpo.
      if (_fit != null && _instance != null)
      {
        _fit.UpdateStrap(_instance.transform);
        MoveMarkers();
      }
      return;
    }

    // A different bag tears down the instance, fit and collider; an empty name leaves no bag
    // shown.
    if (bag != _shownBag)
    {
      RemoveCapeCollider();
      if (_instance != null) Destroy(_instance);
      _instance = null;
      _renderer = null;
      _fit = null;
      if (!string.IsNullOrEmpty(bag)) Attach(vis, bag);
    }
    // Shown values are recorded even when Attach fails, so a missing prefab is not retried every
    // frame.
    _shownBag = bag;
    _shownChest = chestHash;
    _shownLegs = legsHash;
    _shownModel = model;
    _shownBelt = belt;
    // Any change of armor, model or belt reshapes the current bag.
    if (_renderer != null) ApplyShape(bag, chestHash, legsHash, model);
  }

  /// <summary>
  /// Resolves the bag model name: the owner maps its BagStorage bag through Models, and others read
  /// the value the owner published.
  /// </summary>
  private string CurrentBag()
  {
    var zdo = _nview.GetZDO();
    if (_nview.IsOwner())
    {
      var bag = BagStorage.Bag(_player);
      var name = bag?.m_dropPrefab != null && Models.TryGetValue(bag.m_dropPrefab.name, out var model) ? model : "";
      // Writes only when the value differs, so the ZDO is not rewritten every frame.
      if (zdo.GetString(ZdoBag, "") != name) zdo.Set(ZdoBag, name);
      return name;
    }
    return zdo.GetString(ZdoBag, "");
  }

  private void Attach(VisEquipment vis, string bag)
  {
    // Prefab name built from the model, e.g. "RdY_Bolsa_Pantano_Equipada".
    var prefab = ModModels.Load("RdY_" + bag + "_Equipada");
    if (prefab == null) return;
    _instance = Instantiate(prefab, transform, false);
    _instance.name = "RdY_BolsaVisual";
    _renderer = _instance.GetComponentInChildren<SkinnedMeshRenderer>(true);
    if (_renderer == null)
    {
      Destroy(_instance);
      _instance = null;
      return;
    }

    var body = vis.m_bodyModel;
    var vanillaBones = body.bones;
    var vanillaBind = body.sharedMesh.bindposes;
    // Body bones indexed by name; the first occurrence of a name wins.
    var byName = new Dictionary<string, int>();
    for (int i = 0; i < vanillaBones.Length; i++)
    {
      if (vanillaBones[i] != null && !byName.ContainsKey(vanillaBones[i].name)) byName[vanillaBones[i].name] = i;
    }

    // Instance and body are both expressed in this object's local space, which lets bind poses
    // move between the two meshes.
    var meshToInstance = _instance.transform.worldToLocalMatrix * _renderer.transform.localToWorldMatrix;
    var meshToBody = transform.worldToLocalMatrix * body.transform.localToWorldMatrix;
    var bodyToMesh = meshToBody.inverse;
    var bones = _renderer.bones;
    var modelBind = _renderer.sharedMesh.bindposes;
    var bind = new Matrix4x4[bones.Length];
    for (int i = 0; i < bones.Length; i++)
    {
      if (bones[i] != null && byName.TryGetValue(bones[i].name, out var idx) && idx < vanillaBind.Length)
      {
        // A matching bone reuses the body's bone and bind pose, composed to map bag mesh space to
        // body mesh space first, so the bag deforms exactly like the body.
        bind[i] = vanillaBind[idx] * bodyToMesh * meshToInstance;
        bones[i] = vanillaBones[idx];
      }
      else
      {
        // Bones with no body match keep the model's own bind pose, or identity when it has none.
        bind[i] = i < modelBind.Length ? modelBind[i] : Matrix4x4.identity;
      }
    }

    // The mesh is copied so changing bind poses and vertices never touches the shared imported
    // asset.
    var mesh = Instantiate(_renderer.sharedMesh);
    mesh.bindposes = bind;
    _renderer.sharedMesh = mesh;

    _fit = BagFit.Create(bag, mesh, meshToInstance, bones);
    _meshToInstance = meshToInstance;
    var hipsIndex = System.Array.FindIndex(bones, x => x != null && x.name == "Hips");
    // Hips fallback: counts vertices whose first weight is over 0.99 per bone, and the bone with
    // the most becomes the hips.
    if (_fit == null)
    {
      // Sem ajuste por pontos: o osso que mais prende vértices por inteiro faz as vezes de quadril.
      var counts = new Dictionary<int, int>();
      foreach (var w in mesh.boneWeights)
      {
        if (w.weight0 <= 0.99f) continue;
        counts[w.boneIndex0] = counts.TryGetValue(w.boneIndex0, out var c) ? c + 1 : 1;
      }
      if (counts.Count > 0) hipsIndex = counts.OrderByDescending(kv => kv.Value).First().Key;
    }
    _hipsIndex = hipsIndex;
    _hipsBone = hipsIndex >= 0 ? bones[hipsIndex] : null;
    _hipsBind = hipsIndex >= 0 ? bind[hipsIndex] : Matrix4x4.identity;
    // Base vertices are only needed by FitBelt, which runs only without a fit.
    _baseVerts = _fit == null ? mesh.vertices : null;

    _renderer.bones = bones;
    _renderer.rootBone = body.rootBone;
    // Bounds are recomputed each frame so the rebound mesh is not culled by stale bounds.
    _renderer.updateWhenOffscreen = true;
    _renderer.gameObject.layer = body.gameObject.layer;
    // Removes every child except the renderer's own branch, leaving only the skinned bag.
    foreach (Transform child in _instance.transform)
    {
      if (child != _renderer.transform && !_renderer.transform.IsChildOf(child))
      {
        Destroy(child.gameObject);
      }
    }
    VanillaMaterials.Apply(_instance);
    // Materials not recognized as vanilla are replaced by game-material copies that keep only
    // their color.
    _renderer.sharedMaterials = _renderer.sharedMaterials.Select(m => m != null && VanillaMaterials.IsVanilla(m.name) ? m : GameMaterial(m)).ToArray();
    _fit?.BuildStrap(_instance.transform, _renderer.sharedMaterials, body.gameObject.layer);
  }

  /// <summary>
  /// Clears every blend shape first so a previous belt or body shape never lingers.
  /// </summary>
  private void ApplyShape(string bag, int chestHash, int legsHash, int model)
  {
    var mesh = _renderer.sharedMesh;
    for (int i = 0; i < mesh.blendShapeCount; i++) _renderer.SetBlendShapeWeight(i, 0f);
    // Model index 1 is handled as the female body.
    var fem = model == 1;
    if (_fit != null)
    {
      var sw = System.Diagnostics.Stopwatch.StartNew();
      var label = _fit.Apply(_instance.transform, _player.m_visEquipment, fem, CurrentAjuste());
      _fit.UpdateStrap(_instance.transform);
      if (_nview.IsOwner())
        Jotunn.Logger.LogInfo($"Bolsa no corpo: {bag} ajustada à armadura ({(fem ? "feminino" : "masculino")}): {label}, {sw.ElapsedMilliseconds} ms");
      BuildMarkers();
      UpdateCapeCollider();
      return;
    }
    // Sem pontos: blend shape do cinto atual (ou o feminino), depois o
    // encaixe no cinto.
    var belt = BeltVisual.CurrentBelt(_player.m_visEquipment);
    // Looks up "F_" or "M_" plus the current belt; a female body without such a shape falls back
    // to "Feminino".
    var close = belt.Length > 0 ? mesh.GetBlendShapeIndex((fem ? "F_" : "M_") + belt) : -1;
    if (close < 0 && fem) close = mesh.GetBlendShapeIndex("Feminino");
    if (close >= 0) _renderer.SetBlendShapeWeight(close, 100f);

    if (_baseVerts != null) FitBelt(bag, mesh, close);
    UpdateCapeCollider();
  }

  // Bolsa presa no cinto: os vértices do quadril são afastados para fora,
  // na horizontal, o quanto a armadura pede.
  private void FitBelt(string bag, Mesh mesh, int fem)
  {
    // Starts from the base vertices plus the chosen blend shape's full delta, only to measure
    // where the bag sits.
    var verts = (Vector3[])_baseVerts.Clone();
    if (fem >= 0)
    {
      var delta = new Vector3[verts.Length];
      mesh.GetBlendShapeFrameVertices(fem, mesh.GetBlendShapeFrameCount(fem) - 1, delta, null, null);
      for (int i = 0; i < verts.Length; i++) verts[i] += delta[i];
    }

    // Peso do quadril por vértice; sem pesos utilizáveis, todos contam inteiros.
    var hipsW = new float[verts.Length];
    var weights = mesh.boneWeights;
    for (int i = 0; i < verts.Length; i++)
    {
      // Mismatched weight data or no hips index gives every vertex full weight.
      if (weights.Length != verts.Length || _hipsIndex < 0)
      {
        hipsW[i] = 1f;
        continue;
      }
      var w = weights[i];
      hipsW[i] = (w.boneIndex0 == _hipsIndex ? w.weight0 : 0f)
        + (w.boneIndex1 == _hipsIndex ? w.weight1 : 0f)
        + (w.boneIndex2 == _hipsIndex ? w.weight2 : 0f)
        + (w.boneIndex3 == _hipsIndex ? w.weight3 : 0f);
    }

    // Only vertices bound almost fully to the hips define the bag's centroid.
    var pts = verts.Where((v, i) => hipsW[i] > 0.99f).Select(v => _meshToInstance.MultiplyPoint3x4(v)).ToList();
    if (pts.Count == 0) return;
    var c = pts.Aggregate(Vector3.zero, (a, v) => a + v) / pts.Count;
    var origin = _meshToInstance.MultiplyPoint3x4(_hipsBind.inverse.MultiplyPoint3x4(Vector3.zero));
    var away = c - origin;
    away.y = 0f;
    // A centroid directly over the hip gives no outward direction, so the mesh is left as it is.
    if (away.sqrMagnitude < 1e-6f) return;
    away.Normalize();

    var push = BagFit.BeltPush(_instance.transform, _player.m_visEquipment, pts, away);
    // The push is applied in mesh space, so the instance-space direction is mapped back through
    // the inverse matrix.
    var offset = _meshToInstance.inverse.MultiplyVector(away * push);
    // The offset goes onto the base vertices without the blend delta, since the renderer still
    // adds the blend shape on top.
    var moved = (Vector3[])_baseVerts.Clone();
    // Scaled by hip weight: a vertex at 0.5 moves half the push, and one with no hip weight stays
    // put.
    for (int i = 0; i < moved.Length; i++) moved[i] += offset * hipsW[i];
    mesh.vertices = moved;
    // Bounds are recalculated because the vertices moved.
    mesh.RecalculateBounds();
    if (_nview.IsOwner())
      Jotunn.Logger.LogInfo($"Bolsa no corpo: {bag} presa ao cinto, {push * 100f:0.0} cm para fora por causa da armadura");
  }

  private static Material _baseMaterial;

  // Material importado vira uma cópia de um material do jogo, só com a cor dele.
  internal static Material GameMaterial(Material imported)
  {
    // The base material is taken once from an item prefab's renderer and cached in a static field.
    if (_baseMaterial == null)
    {
      var prefab = ObjectDB.instance?.GetItemPrefab("BarleyFlour");
      _baseMaterial = prefab?.GetComponentInChildren<Renderer>(true)?.sharedMaterial;
    }
    // If the base can't be found, or there is no imported material, the imported one is returned
    // unchanged.
    if (_baseMaterial == null || imported == null) return imported;
    var mat = new Material(_baseMaterial) { name = imported.name };
    // A white texture and no normal map leave the imported color alone to decide the look.
    if (mat.HasProperty("_MainTex")) mat.SetTexture("_MainTex", Texture2D.whiteTexture);
    if (mat.HasProperty("_BumpMap")) mat.SetTexture("_BumpMap", null);
    if (mat.HasProperty("_Color")) mat.color = imported.HasProperty("_Color") ? imported.color : Color.white;
    return mat;
  }
}
