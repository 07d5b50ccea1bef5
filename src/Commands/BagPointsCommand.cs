/*
 * Toggles the bag strap points window on the local BagVisual and echoes the returned message to
 * both the console and the log, or asks the player to enter a world when there is no local
 * BagVisual.
 */
using Jotunn.Entities;
using RunasDeYggdrasil.Equipment;

namespace RunasDeYggdrasil.Commands;

internal class BagPointsCommand : ConsoleCommand
{
    public override string Name => "runas_pontos";
    public override string Help => "Abre/fecha a janela dos pontos da alça da bolsa (valores por armadura, Salvar).";

    public override void Run(string[] args)
    {
        BagVisual bag = BagVisual.Local;
        if (bag == null)
        {
            Console.instance.Print("Entre num mundo antes de usar este comando.");
            return;
        }
        string msg = bag.TogglePoints();
        Console.instance.Print(msg);
        Jotunn.Logger.LogInfo(msg);
    }
}
