namespace RunasDeYggdrasil.Runes
{
    /// <summary>
    /// Força da runa. Os valores 0..2 indexam os arrays de valores; o nome entra no prefab
    /// ("RdY_Runa_Bal_Comum") e no token "runas_tier_" + nome.
    /// </summary>
    internal enum RuneTier
    {
        Menor = 0,
        Comum = 1,
        Superior = 2
    }
}
