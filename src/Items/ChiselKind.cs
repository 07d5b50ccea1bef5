namespace RunasDeYggdrasil.Items
{
    /// <summary>Qual cinzel é um item (ModItems.KindOf); Nenhum quando não é cinzel.</summary>
    internal enum ChiselKind
    {
        Nenhum,
        Entalhador,
        Dvalin
    }
}
