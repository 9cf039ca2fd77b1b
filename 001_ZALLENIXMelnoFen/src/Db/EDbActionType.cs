/*
 * Action codes numbered from 100. BeginTransaction, CommitTransaction and RollbackTransaction take
 * the implicit values 109, 110 and 111.
 */
namespace ZALLENIX.MelnoFen.Db
{
    public enum EDbActionType
    {
        None = 0,
        ReadDb = 100,
        InsertDb = 101,
        UpdateDb = 102,
        DeleteDb = 103,
        OpenDb = 104,
        LoadDbPlugin = 105,
        ExecProc = 106,
        ExecuteScalar = 107,
        DbClosed = 108,
        BeginTransaction,
        CommitTransaction,
        RollbackTransaction
    }
}
