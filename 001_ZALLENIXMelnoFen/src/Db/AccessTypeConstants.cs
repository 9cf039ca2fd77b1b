/*
 * Fixed string keys for six access operations (command, count, delete, insert, read and update),
 * each ending in "Op".
 */
namespace ZALLENIX.MelnoFen.Db
{
    public static class AccessTypeConstants
    {
        public const string CommandOperation = @"CommandOp";
        public const string CountOperation = @"CountOp";
        public const string DeleteOperation = @"DeleteOp";
        public const string InsertOperation = @"InsertOp";
        public const string ReadOperation = @"ReadOp";
        public const string UpdateOperation = @"UpdateOp";
    }
}
