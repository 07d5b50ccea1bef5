namespace RunasDeYggdrasil.Runes
{
    /// <summary>Elemento da runa; o nome forma o token "runas_el_" + nome.</summary>
    internal enum RuneElement
    {
        None,
        Fire,
        Frost,
        Lightning,
        Poison,
        Earth,
        Spirit
    }
}
