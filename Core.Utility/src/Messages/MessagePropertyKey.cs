/*
 * Fixed key strings "uuid" and "name", kept here so that senders and readers spell them the same
 * way.
 */
namespace Core.Utility.Messages
{
    public static class MessagePropertyKey
    {
        public const string UUID = "uuid";
        public const string Name = "name";
    }
}
