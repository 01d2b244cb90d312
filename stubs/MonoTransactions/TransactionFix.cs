// Works around the host runtime, not a library: two faults of Mono 6.8's System.Transactions that make every
// TransactionScope around a SqlConnection fail, although the database did the right thing.
// 1. Transaction.Dispose() rolls the transaction back whenever its status is still Active. SqlClient disposes
//    its clone of the ambient transaction while that transaction commits or rolls back, so the scope ends in
//    TransactionAbortedException / ObjectDisposedException. On .NET Framework only a CommittableTransaction
//    aborts on Dispose (TransactionScope rolls back by itself): Dispose of any other Transaction does nothing.
// 2. TransactionScopeAsyncFlowOption.Enabled is accepted, but the ambient transaction stays in a [ThreadStatic]
//    field: after an await resumes on another thread the scope's Dispose throws NullReferenceException and
//    the work inside Task.Run never enlists. The ambient transaction is kept in an AsyncLocal instead, so it
//    flows with the execution context as on .NET Framework. (Mono's async-flow Dispose then commits the
//    ambient and the scope's transaction, which are now the same one: a second commit of a committed
//    transaction is skipped.)
// Applied with Lib.Harmony; registered as an IHttpModule in Web.config; Apply() may also be called directly.
// It does nothing outside Mono.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Transactions;
using System.Web;
using HarmonyLib;

namespace MonoTransactions
{
    public class TransactionFix : IHttpModule
    {
        private static readonly object Gate = new object();
        private static readonly AsyncLocal<Transaction> Ambient = new AsyncLocal<Transaction>();
        private static bool applied;
        private static MethodInfo getInternal, setInternal;
        private static FieldInfo ambientField;

        public static void Apply()
        {
            lock (Gate)
            {
                if (applied || Type.GetType("Mono.Runtime") == null)
                {
                    return;
                }
                var harmony = new Harmony("TELVILIO.MonoTransactions");
                const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                harmony.Patch(typeof(Transaction).GetMethod("Dispose", Type.EmptyTypes), prefix: new HarmonyMethod(typeof(TransactionFix), nameof(DisposePrefix)));
                harmony.Patch(typeof(Transaction).GetMethod("CommitInternal", all), prefix: new HarmonyMethod(typeof(TransactionFix), nameof(CommitPrefix)));

                getInternal = typeof(Transaction).GetMethod("get_CurrentInternal", all);
                setInternal = typeof(Transaction).GetMethod("set_CurrentInternal", all);
                ambientField = typeof(Transaction).GetField("ambient", all);
                if (getInternal == null || setInternal == null || ambientField == null)
                {
                    throw new InvalidOperationException("MonoTransactions: unexpected System.Transactions");
                }
                var transpiler = new HarmonyMethod(typeof(TransactionFix), nameof(Transpiler));
                foreach (var method in typeof(Transaction).GetMethods(all).Concat(typeof(TransactionScope).GetMethods(all))
                    .Where(m => m.GetMethodBody() != null && UsesAmbient(m)))
                {
                    harmony.Patch(method, transpiler: transpiler);
                }
                applied = true;
            }
        }

        public static bool DisposePrefix(Transaction __instance)
        {
            return __instance is CommittableTransaction;
        }

        public static bool CommitPrefix(Transaction __instance)
        {
            return __instance.TransactionInformation.Status != TransactionStatus.Committed;
        }

        public static Transaction GetAmbient()
        {
            return Ambient.Value;
        }

        public static void SetAmbient(Transaction value)
        {
            Ambient.Value = value;
        }

        private static bool UsesAmbient(MethodBase method)
        {
            return PatchProcessor.GetOriginalInstructions(method).Any(i =>
                (i.operand as MethodInfo) == getInternal || (i.operand as MethodInfo) == setInternal || (i.operand as FieldInfo) == ambientField);
        }

        public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var get = typeof(TransactionFix).GetMethod(nameof(GetAmbient));
            var set = typeof(TransactionFix).GetMethod(nameof(SetAmbient));
            foreach (var instruction in instructions)
            {
                if ((instruction.operand as MethodInfo) == getInternal || (instruction.opcode == OpCodes.Ldsfld && (instruction.operand as FieldInfo) == ambientField))
                {
                    yield return new CodeInstruction(OpCodes.Call, get).MoveLabelsFrom(instruction);
                }
                else if ((instruction.operand as MethodInfo) == setInternal || (instruction.opcode == OpCodes.Stsfld && (instruction.operand as FieldInfo) == ambientField))
                {
                    yield return new CodeInstruction(OpCodes.Call, set).MoveLabelsFrom(instruction);
                }
                else
                {
                    yield return instruction;
                }
            }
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
