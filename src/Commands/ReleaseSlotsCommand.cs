using Jotunn.Entities;
using RunasDeYggdrasil.Equipment;

namespace RunasDeYggdrasil.Commands
{
    // Última saída de emergência: leva os itens dos espaços de equipamento para o
    // inventário, para desinstalar o mod sem perder nada
    internal class ReleaseSlotsCommand : ConsoleCommand
    {
        public override string Name => "runas_liberar_espacos";
        public override string Help => "Leva os itens dos espaços de equipamento para o inventário (use antes de desinstalar o mod).";

        public override void Run(string[] args)
        {
            var p = Player.m_localPlayer;
            if (p == null) { Console.instance.Print("Entre num mundo antes de usar este comando."); return; }
            // Returns how many items stayed in the slots. `released` counts the ones moved.
            int stuck = EquipLogic.ReleaseAll(p, false, out int released);
            Console.instance.Print(string.Format("{0} itens levados para o inventário.", released));
            // Stuck items remain in place, so the command can be run again once the inventory has
            // room.
            if (stuck > 0)
                Console.instance.Print(string.Format("{0} itens ficaram nos espaços por falta de lugar no inventário. Libere espaço e use o comando de novo.", stuck));
        }
    }
}
