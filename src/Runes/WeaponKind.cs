namespace RunasDeYggdrasil.Runes
{
    /// <summary>Tipo de arma; o nome forma o token "runas_kind_" + nome e é lido por Enum.TryParse.</summary>
    internal enum WeaponKind
    {
        None,
        EspadaUmaMao,
        EspadaDuasMaos,
        MachadoUmaMao,
        MachadoDuasMaos,
        MacaUmaMao,
        MacaDuasMaos,
        Faca,
        Lanca,
        Atgeir,
        Arco,
        Besta,
        CajadoElemental,
        CajadoSangue
    }
}
