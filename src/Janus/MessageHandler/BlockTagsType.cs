namespace Janus.MessageHandler
{
    /// <summary>
    /// Where a message stands in a block of messages that share a tag. A new item is NONE, which
    /// AddMessage turns into SINGLE.
    /// </summary>
    internal enum BlockTagsType { NONE, SINGLE, BLOCKSTART, BLOCKEND }
}
