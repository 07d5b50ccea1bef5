namespace RunasDeYggdrasil.Sockets
{
    /// <summary>Grupo de sockets de um item (ItemClassifier.Classify); Excluido não recebe sockets.</summary>
    internal enum SocketGroup
    {
        Pequeno,
        Grande,
        Acessorio,
        Excluido
    }
}
