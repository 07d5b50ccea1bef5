using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Logger = Jotunn.Logger;

namespace RunasDeYggdrasil.Altar;

/// <summary>
/// Armazém do Cofre Rúnico: prefab → quantidade, guardado no ZDO "RdY_Armazem" da peça do
/// Cofre. Cada item cabe até <see cref="Capacity"/> unidades. Quem abre o Armazém marca o Cofre
/// como em uso (e fica dono do ZDO) e renova a marca enquanto a janela está aberta.
/// </summary>
internal sealed class VaultStorage
{
    private const string ContentKey = "RdY_Armazem";
    /// <summary>Tempo de jogo (s) da última marca de uso; 0 = livre.</summary>
    private const string InUseKey = "RdY_ArmazemEmUso";
    /// <summary>
    /// The altar renews the mark every 2 s, so a mark older than this belongs to a window that
    /// was closed without releasing it (a crash or a lost connection).
    /// </summary>
    private const float InUseTimeout = 6f;

    private readonly ZNetView _view;

    private VaultStorage(ZNetView view)
    {
        _view = view;
    }

    /// <summary>Quantos de cada item cabem no Armazém.</summary>
    public static int Capacity => Plugin.Settings.ArmazemCapacidade.Value;

    /// <summary>
    /// Increases on every change made through any vault, so a view cached on it (AltarStore) is
    /// rebuilt.
    /// </summary>
    public static int Version { get; private set; }

    /// <summary>O Cofre ativado ligado a este Altar, ou null.</summary>
    public static VaultStorage Of(CraftingStation station)
    {
        StationExtension vault = AltarExtensions.Find(station, AltarExtensions.VaultPrefab);
        // A vault not yet activated does not count, like for the station's own extension list.
        if (vault == null || AltarExtensions.IsInactive(vault)) return null;
        ZNetView view = vault.GetComponent<ZNetView>();
        return view != null && view.IsValid() ? new VaultStorage(view) : null;
    }

    public bool Valid => _view != null && _view.IsValid();

    public Vector3 Position => _view.transform.position;

    private static double Now => ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : Time.time;

    /// <summary>Outro jogador está com o Armazém aberto.</summary>
    public bool InUseByOther()
    {
        if (!Valid || _view.IsOwner()) return false;
        float mark = _view.GetZDO().GetFloat(InUseKey, 0f);
        return mark > 0f && Now - mark < InUseTimeout;
    }

    public void MarkInUse()
    {
        if (!Valid) return;
        if (!_view.IsOwner()) _view.ClaimOwnership();
        _view.GetZDO().Set(InUseKey, (float)Now);
    }

    public void ReleaseUse()
    {
        // Only the holder clears the mark; another client's release would free a vault still open
        // elsewhere.
        if (!Valid || !_view.IsOwner()) return;
        _view.GetZDO().Set(InUseKey, 0f);
    }

    public int Get(string prefab)
    {
        return Valid && prefab != null && Read().TryGetValue(prefab, out int count) ? count : 0;
    }

    /// <summary>Guarda até <paramref name="amount"/>; devolve quantos couberam.</summary>
    public int Add(string prefab, int amount)
    {
        if (!Valid || string.IsNullOrEmpty(prefab) || amount <= 0) return 0;
        Dictionary<string, int> table = Read();
        table.TryGetValue(prefab, out int has);
        // Math.Min in long keeps int.MaxValue requests (Shift deposits) from overflowing.
        int taken = (int)Math.Max(0L, Math.Min((long)amount, (long)Capacity - has));
        if (taken == 0) return 0;
        table[prefab] = has + taken;
        Write(table);
        return taken;
    }

    /// <summary>Tira até <paramref name="amount"/>; devolve quantos saíram.</summary>
    public int Remove(string prefab, int amount)
    {
        if (!Valid || string.IsNullOrEmpty(prefab) || amount <= 0) return 0;
        Dictionary<string, int> table = Read();
        if (!table.TryGetValue(prefab, out int has) || has <= 0) return 0;
        int taken = Math.Min(amount, has);
        if (has - taken > 0) table[prefab] = has - taken;
        else table.Remove(prefab);
        Write(table);
        return taken;
    }

    /// <summary>O conteúdo, em ordem de prefab.</summary>
    public IEnumerable<KeyValuePair<string, int>> All()
    {
        return Valid ? Read().OrderBy(p => p.Key, StringComparer.Ordinal).ToList() : new List<KeyValuePair<string, int>>();
    }

    private Dictionary<string, int> Read()
    {
        return Decode(_view.GetZDO().GetByteArray(ContentKey));
    }

    private void Write(Dictionary<string, int> table)
    {
        // The writes go to the owner's copy of the ZDO, as for the sealed vault.
        if (!_view.IsOwner()) _view.ClaimOwnership();
        _view.GetZDO().Set(ContentKey, Encode(table));
        Version++;
    }

    /// <summary>
    /// Layout: the entry count, then per entry the prefab name and the amount (BinaryWriter,
    /// UTF-8). Entries of zero or less are left out.
    /// </summary>
    private static byte[] Encode(Dictionary<string, int> table)
    {
        List<KeyValuePair<string, int>> entries = table.Where(p => p.Value > 0).ToList();
        using MemoryStream stream = new();
        using (BinaryWriter writer = new(stream, Encoding.UTF8, true))
        {
            writer.Write(entries.Count);
            foreach (KeyValuePair<string, int> entry in entries)
            {
                writer.Write(entry.Key);
                writer.Write(entry.Value);
            }
        }
        return stream.ToArray();
    }

    /// <summary>
    /// Lê o conteúdo gravado em "RdY_Armazem". Null ou vazio é um Cofre vazio; dados cortados
    /// devolvem o que foi possível ler.
    /// </summary>
    public static Dictionary<string, int> Decode(byte[] data)
    {
        Dictionary<string, int> table = new();
        if (data == null || data.Length == 0) return table;
        try
        {
            using BinaryReader reader = new(new MemoryStream(data), Encoding.UTF8);
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string prefab = reader.ReadString();
                int amount = reader.ReadInt32();
                if (amount > 0) table[prefab] = amount;
            }
        }
        catch (Exception ex) when (ex is EndOfStreamException || ex is IOException || ex is ArgumentException)
        {
            Logger.LogWarning($"Armazém do Cofre: conteúdo incompleto ({table.Count} itens lidos). {ex.Message}");
        }
        return table;
    }
}
