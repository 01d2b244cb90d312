// Works around the host runtime, not a library: under Mono 6.8, Transaction.Dispose() rolls the transaction
// back whenever its status is still Active. SqlClient disposes its clone of the ambient transaction while that
// transaction commits or rolls back, so every TransactionScope around a SqlConnection ends in
// TransactionAbortedException / ObjectDisposedException although the database did the right thing.
// On .NET Framework only a CommittableTransaction aborts on Dispose (TransactionScope rolls back by itself),
// so this patch (Lib.Harmony) makes Mono do the same. Registered as an IHttpModule in Web.config;
// Apply() may also be called directly. It does nothing outside Mono.
using System;
using System.Transactions;
using System.Web;
using HarmonyLib;

namespace MonoTransactions
{
    public class TransactionDisposeFix : IHttpModule
    {
        private static readonly object Gate = new object();
        private static bool applied;

        public static void Apply()
        {
            lock (Gate)
            {
                if (applied || Type.GetType("Mono.Runtime") == null)
                {
                    return;
                }
                new Harmony("TELVILIO.MonoTransactions").Patch(typeof(Transaction).GetMethod("Dispose", Type.EmptyTypes),
                    prefix: new HarmonyMethod(typeof(TransactionDisposeFix).GetMethod(nameof(DisposePrefix))));
                applied = true;
            }
        }

        public static bool DisposePrefix(Transaction __instance)
        {
            return __instance is CommittableTransaction;
        }

        public void Init(HttpApplication context)
        {
            Apply();
        }

        public void Dispose()
        {
        }
    }
}
