namespace RunasDeYggdrasil.Items
{
    /// <summary>Os aprimoramentos, na ordem da tabela de Enhancements.</summary>
    internal enum EnhancementKind
    {
        Volund,
        Brokkr,
        Hraesvelgr,
        Mimir,
        Hugin,
        Yggdrasil
    }
}
