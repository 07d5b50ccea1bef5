/*
 * Console command that writes the local player's skeleton, body and equipped items to one JSON
 * file. It needs a loaded player with a body model, and it takes the joined arguments as the
 * output path or defaults to a file under the BepInEx root. BodyExporter writes the bones first,
 * then the body mesh, then the equipment, sharing one first flag so the meshes array stays
 * comma-separated. Finally it prints the counts and replays the exporter's log.
 */
using BepInEx;
using Jotunn.Entities;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace RunasDeYggdrasil.Commands
{
    // Grava a pose atual dos ossos, o corpo e as armaduras equipadas num JSON que abre no
    // Blender como distribuição de pesos
    internal class DumpBodyCommand : ConsoleCommand
    {
        public override string Name => "runas_exportar_corpo";
        public override string Help => "Grava o esqueleto, o corpo e as armaduras equipadas num JSON para o Blender (desenvolvimento).";

        public override void Run(string[] args)
        {
            var p = Player.m_localPlayer;
            if (p?.m_visEquipment?.m_bodyModel == null) { Console.instance.Print("Entre num mundo antes de usar este comando."); return; }
            string path = args.Length > 0 ? string.Join(" ", args) : Path.Combine(Paths.BepInExRootPath, "rdy_corpo.json");

            var ex = new BodyExporter(p.m_visEquipment);
            // A starting capacity of 1 MiB keeps the builder from regrowing repeatedly on large
            // meshes.
            var sb = new StringBuilder(1 << 20);
            sb.Append("{\"format\":2,");
            ex.WriteBones(sb);
            sb.Append(",\"meshes\":[");

            bool first = true;
            var vis = p.m_visEquipment;
            int count = ex.WriteMeshes(sb, new[] { vis.m_bodyModel.gameObject }, "Corpo", true, ref first);
            // The single helmet instance is wrapped in an array so it joins the sequence; nulls
            // are dropped here and root nulls again inside WriteMeshes.
            count += ex.WriteMeshes(sb, vis.m_chestItemInstances.Concat(vis.m_legItemInstances)
                .Concat(vis.m_shoulderItemInstances).Concat(vis.m_utilityItemInstances)
                .Concat(new[] { vis.m_helmetItemInstance }).Where(i => i != null), "Equipado", false, ref first);
            sb.Append("]}");

            File.WriteAllText(path, sb.ToString());
            Console.instance.Print(string.Format("{0} malhas e {1} ossos gravados em {2}", count, ex.Bones.Length, path));
            foreach (string l in ex.Log) Console.instance.Print(l);
        }
    }
}
