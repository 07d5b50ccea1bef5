using System;

namespace RunasDeYggdrasil.Runes
{
    /// <summary>Categorias de item que uma runa aceita; basta uma em comum (RuneTargets.Allows).</summary>
    [Flags]
    internal enum RuneTarget
    {
        None = 0,
        Armas = 1 << 0,
        Escudos = 1 << 1,
        Armaduras = 1 << 2,
        Capacetes = 1 << 3,
        Calcas = 1 << 4,
        Acessorios = 1 << 5,
        Lancas = 1 << 6,
        Atgeirs = 1 << 7,
        Qualquer = Armas | Escudos | Armaduras | Capacetes | Calcas | Acessorios | Lancas | Atgeirs
    }
}
