/*
 * Dresses a stripped-down clone of the Player prefab with each chest, legs and cape item (or only
 * belts) and writes the resulting meshes as JSON files. Run parses the arguments, builds the
 * mannequin with SpawnMannequin and starts the Export coroutine on the player. Export first writes
 * the base body for both models. Then, for each item, it equips the item, waits so VisEquipment
 * can build the instances, serializes them through BodyExporter and unequips the item. It then
 * adds an entry to indice.json. Warnings collect into avisos.txt, and the mannequin is destroyed
 * when the export finishes or throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using Jotunn.Entities;
using UnityEngine;

namespace RunasDeYggdrasil.Commands;

// Console command "runas_exportar_armaduras" (desenvolvimento): veste num manequim
// temporário cada peitoral, calça e capa do jogo (ou só os cintos), espera o VisEquipment
// montar as malhas e grava tudo em JSON para o Blender, além do corpo base.
internal class DumpArmorsCommand : ConsoleCommand
{
    /// <summary>
    /// Static, so it spans command calls. StartCoroutine runs Export up to its first yield
    /// immediately, so the flag is already set when Run returns.
    /// </summary>
    private static bool _running;

    public override string Name => "runas_exportar_armaduras";
    public override string Help => "Veste num manequim temporário cada armadura e capa do jogo e grava todas para o Blender (desenvolvimento). [cintos] [segundos] [pasta] (\"cintos\": só os cintos, em rdy_cintos)";

    public override void Run(string[] args)
    {
        Player player = Player.m_localPlayer;
        if (player == null || ObjectDB.instance == null || ZNetScene.instance == null)
        {
            Console.instance.Print("Entre num mundo antes de usar este comando.");
            return;
        }

        if (_running)
        {
            Console.instance.Print("A exportação já está em andamento.");
            return;
        }

        // Argumentos: "cintos" opcional (só os cintos), depois quanto tempo cada item fica
        // vestido (padrão 1 s, entre 0,1 e 10) e por fim a pasta.
        bool belts = args.Length > 0 && args[0].Equals("cintos", StringComparison.OrdinalIgnoreCase);
        // Dropping "cintos" lets the delay and folder be read from the same positions in both
        // modes.
        if (belts) args = args.Skip(1).ToArray();

        float seconds = 1f;
        // The invariant culture makes "0.5" parse with a dot on any system locale, and the clamp
        // turns "30" into 10. An unparsable first argument keeps 1 s but still occupies that
        // position.
        if (args.Length > 0 && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float parsed))
            seconds = Mathf.Clamp(parsed, 0.1f, 10f);

        // Everything after the delay is rejoined with single spaces, so "2 my dir" gives a 2 s
        // delay and the folder "my dir".
        string dir = args.Length > 1
            ? string.Join(" ", args.Skip(1))
            : Path.Combine(Paths.BepInExRootPath, belts ? "rdy_cintos" : "rdy_armaduras");

        VisEquipment manikin = SpawnMannequin(player);
        if (manikin == null)
        {
            Console.instance.Print("Não foi possível criar o manequim.");
            return;
        }

        // The coroutine runs on the player object, which hosts the timed waits.
        player.StartCoroutine(Export(manikin, seconds, dir, belts));
    }

    // Manequim: um clone do prefab Player 2,5 m à frente do jogador, voltado para ele. Na raiz
    // ficam só Transform, VisEquipment e ZNetView; nos filhos saem scripts, colisores, corpos
    // rígidos e juntas, exceto os da MagicaCloth. As varreduras rodam quatro vezes cada.
    private static VisEquipment SpawnMannequin(Player player)
    {
        GameObject prefab = ZNetScene.instance.GetPrefab("Player");
        // With no Player prefab, Run reports that the mannequin could not be created.
        if (prefab == null) return null;

        Vector3 forward = player.transform.forward;
        forward.y = 0f;
        forward = forward.sqrMagnitude > 0.01f ? forward.normalized : Vector3.forward;
        Vector3 position = player.transform.position + forward * 2.5f;
        Quaternion rotation = Quaternion.LookRotation(-forward);

        // O prefab fica desativado durante o Instantiate, para que o clone nasça inativo
        // e nenhum Awake rode antes da limpeza.
        bool previous = prefab.activeSelf;
        // The try/finally restores the shared prefab's active state even if Instantiate throws, so
        // later spawns from it are unaffected.
        prefab.SetActive(false);
        GameObject manikin;
        try { manikin = UnityEngine.Object.Instantiate(prefab, position, rotation); }
        finally { prefab.SetActive(previous); }
        manikin.name = "RdY_Manequim";

        // Unity refuses to DestroyImmediate a component that another component requires. Repeating
        // the sweep removes the dependents first and then what they required.
        for (int pass = 0; pass < 4; pass++)
            foreach (Component comp in manikin.GetComponents<Component>())
                if (comp is not Transform and not VisEquipment and not ZNetView)
                    UnityEngine.Object.DestroyImmediate(comp);

        for (int pass = 0; pass < 4; pass++)
            foreach (Component comp in manikin.GetComponentsInChildren<Component>(true))
            {
                // Entries already destroyed earlier in the same array compare equal to null. The
                // root is skipped because the previous loop already cleaned it.
                if (comp == null || comp.gameObject == manikin) continue;
                string ns = comp.GetType().Namespace ?? "";
                // MagicaCloth components are kept even when they are MonoBehaviours.
                if (ns.StartsWith("MagicaCloth")) continue;
                if (comp is MonoBehaviour or Collider or Rigidbody or Joint)
                    UnityEngine.Object.DestroyImmediate(comp);
            }

        // Ativa o clone sem deixar o ZNetView dele se inicializar na rede.
        ZNetView.m_forceDisableInit = true;
        try { manikin.SetActive(true); }
        finally { ZNetView.m_forceDisableInit = false; }

        VisEquipment vis = manikin.GetComponent<VisEquipment>();
        // Hash 0 empties every slot, so from here on only the slot being exported is filled.
        vis.SetChestItem(0);
        vis.SetLegItem(0);
        vis.SetHelmetItem(0);
        vis.SetShoulderItem(0, 0, 0);
        vis.SetUtilityItem(0);
        vis.SetHairItem(0);
        vis.SetBeardItem(0);
        return vis;
    }

    private static IEnumerator Export(VisEquipment vis, float delay, string dir, bool belts)
    {
        _running = true;
        List<string> log = new List<string>();
        // The index is built incrementally. firstIndex controls the commas between entries, which
        // are added only for items actually written.
        StringBuilder index = new StringBuilder("{\"format\":2,\"items\":[");
        int done = 0;

        try
        {
            Directory.CreateDirectory(dir);
            Dictionary<ItemDrop.ItemData.ItemType, string> types = new Dictionary<ItemDrop.ItemData.ItemType, string>
            {
                [ItemDrop.ItemData.ItemType.Chest] = "peitoral",
                [ItemDrop.ItemData.ItemType.Legs] = "calcas",
                [ItemDrop.ItemData.ItemType.Shoulder] = "capa",
                [ItemDrop.ItemData.ItemType.Utility] = "cinto"
            };

            // `==` binds left to right, so the second filter is "(type is Utility) equals belts".
            // In belt mode only Utility items that also pass IsBelt survive; otherwise Utility
            // items are excluded. Items are then ordered by the enum's integer value and then by
            // name.
            List<ItemDrop> items = ObjectDB.instance.m_items
                .Select(go => go != null ? go.GetComponent<ItemDrop>() : null)
                .Where(dr => dr != null && types.ContainsKey(dr.m_itemData.m_shared.m_itemType))
                // com "cintos", só os cintos; sem, só peitorais, calças e capas
                .Where(dr => dr.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Utility == belts &&
                             (!belts || IsBelt(dr)))
                .OrderBy(dr => (int)dr.m_itemData.m_shared.m_itemType)
                .ThenBy(dr => dr.name)
                .ToList();

            // O corpo base uma vez em cada um dos dois modelos.
            for (int model = 0; model < 2; model++)
            {
                vis.SetModel(model);
                // Body exports wait at most 0.5 s whatever delay was requested.
                yield return new WaitForSeconds(Mathf.Min(delay, 0.5f));

                BodyExporter body = new BodyExporter(vis);
                // Initial capacity of 1,048,576 characters for a body file, against 524,288 (512
                // << 10) for an item file.
                StringBuilder json = new StringBuilder(1 << 20);
                json.Append("{\"format\":2,\"model\":").Append(model).Append(',');
                body.WriteBones(json);
                json.Append(",\"meshes\":[");
                bool first = true;
                body.WriteMeshes(json, new[] { vis.m_bodyModel.gameObject }, "Corpo", true, ref first);
                json.Append("]}");
                // This produces corpo_0.json and corpo_1.json, and their warnings are prefixed
                // with the file name.
                File.WriteAllText(Path.Combine(dir, $"corpo_{model}.json"), json.ToString());
                log.AddRange(body.Log.Select(l => $"corpo_{model}: {l}"));
            }

            Console.instance.Print($"Exportando {items.Count} peças, {delay:0.#} s cada, em {dir}");
            bool firstIndex = true;

            foreach (ItemDrop drop in items)
            {
                ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
                ItemDrop.ItemData.ItemType type = shared.m_itemType;
                // The Set*Item calls take the stable hash of the prefab name, with 0 meaning an
                // empty slot.
                int hash = drop.name.GetStableHashCode();

                // Alterna o modelo entre as peças exportadas.
                vis.SetModel(done % 2);
                if (type == ItemDrop.ItemData.ItemType.Chest) vis.SetChestItem(hash);
                else if (type == ItemDrop.ItemData.ItemType.Legs) vis.SetLegItem(hash);
                else if (type == ItemDrop.ItemData.ItemType.Utility) vis.SetUtilityItem(hash);
                else vis.SetShoulderItem(hash, 0, 1);
                // The wait gives VisEquipment frames to instantiate the item's meshes before they
                // are read below.
                yield return new WaitForSeconds(delay);

                List<GameObject> meshes = type == ItemDrop.ItemData.ItemType.Chest ? vis.m_chestItemInstances
                    : type == ItemDrop.ItemData.ItemType.Legs ? vis.m_legItemInstances
                    : type == ItemDrop.ItemData.ItemType.Utility ? vis.m_utilityItemInstances
                    : vis.m_shoulderItemInstances;

                BodyExporter body = new BodyExporter(vis);
                StringBuilder json = new StringBuilder(512 << 10);
                json.Append("{\"format\":2,\"item\":").Append(BodyExporter.Str(drop.name));
                json.Append(",\"type\":").Append(BodyExporter.Str(types[type]));
                json.Append(",\"meshes\":[");
                bool first = true;
                // A null instance list counts as zero meshes.
                int count = meshes != null ? body.WriteMeshes(json, meshes, drop.name, false, ref first) : 0;
                json.Append("]}");
                log.AddRange(body.Log);

                // Despe o manequim antes da próxima peça.
                if (type == ItemDrop.ItemData.ItemType.Chest) vis.SetChestItem(0);
                else if (type == ItemDrop.ItemData.ItemType.Legs) vis.SetLegItem(0);
                else if (type == ItemDrop.ItemData.ItemType.Utility) vis.SetUtilityItem(0);
                else vis.SetShoulderItem(0, 0, 0);

                // An item that produces no mesh is only logged: it gets no file and no index
                // entry, and done does not advance.
                if (count == 0)
                {
                    log.Add($"{drop.name}: nenhuma malha no corpo");
                    continue;
                }

                string file = drop.name + ".json";
                File.WriteAllText(Path.Combine(dir, file), json.ToString());

                if (!firstIndex) index.Append(',');
                firstIndex = false;
                index.Append("{\"item\":").Append(BodyExporter.Str(drop.name));
                // The index stores the localized display name beside the prefab name.
                index.Append(",\"name\":").Append(BodyExporter.Str(Localization.instance.Localize(shared.m_name)));
                index.Append(",\"type\":").Append(BodyExporter.Str(types[type]));
                index.Append(",\"file\":").Append(BodyExporter.Str(file));
                index.Append(",\"meshes\":").Append(count).Append('}');

                // Progress is printed every 10 written items.
                if (++done % 10 == 0) Console.instance.Print($"{done}/{items.Count}...");
            }

            index.Append("]}");
            // The index and warnings are written only after the loop completes. An exception
            // leaves the per-item files already written without them.
            File.WriteAllText(Path.Combine(dir, "indice.json"), index.ToString());
            File.WriteAllLines(Path.Combine(dir, "avisos.txt"), log);
            Console.instance.Print($"Pronto: {done} peças em {dir} ({log.Count} avisos em avisos.txt).");
        }
        finally
        {
            // Runs both after the loop and on an exception, so the mannequin never outlives the
            // export and the flag allows a new run.
            if (vis != null) UnityEngine.Object.Destroy(vis.gameObject);
            _running = false;
        }
    }

    // Cintos: itens com "Belt" no nome ou os cintos do mod (RdY_Cinto*).
    internal static bool IsBelt(ItemDrop dr)
    {
        // "Belt" is matched with its exact capitalization, so BeltStrength qualifies but a
        // lowercase "belt" does not.
        return dr.name.Contains("Belt") || dr.name.StartsWith("RdY_Cinto");
    }
}
