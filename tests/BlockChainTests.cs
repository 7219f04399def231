/*
 * Tests Chain.GetBlockChain, which takes a first block, a final-optimization flag and a set of
 * waiting blocks, and returns the chain's statements merged into one list while rewiring the first
 * block's next. The helpers build blocks of compiled assignments and a two-block cycle, and Show
 * prints each statement as "name = expression" so results compare as text. The cases check that
 * unread assignments are dropped and that values are folded forward. They also check that merging
 * stops at a loop and that the loop's block is put in the waiting set.
 */
using System.Collections.Generic;
using System.Linq;
using ExprParser;
using StmParser;
using Xunit;
using static Program.Tests.Build;
using Chain = StmParser_implementation______.StmParser_implementation______;

namespace Program.Tests
{
    public class BlockChainTests
    {
        /// <summary>
        /// The expression goes through Compile first, so the stored statement already has its
        /// literals folded and untyped variables held as objects.
        /// </summary>
        static ExprStm Set(string name, Expr e) => new ExprStm(name, Compile(e));

        static StmBlock Block(params ExprStm[] stms) => new StmBlock { stms = stms.ToList<StmBase>() };

        /// <summary>
        /// Every statement is cast to ExprStm, so a result holding any other statement kind would
        /// throw InvalidCastException here.
        /// </summary>
        static string Show(List<StmBase> stms) => string.Join("; ", stms.Cast<ExprStm>().Select(s => s.vname + " = " + s.e));

        /// <summary>
        /// The two blocks point at each other: y = x+1, then x = y, then back to the first, so each
        /// statement's value is read around the cycle.
        /// </summary>
        static StmBlock Loop()
        {
            var b = Block(Set("y", Plus(V("x"), N(1))));
            b.next = Block(Set("x", V("y")));
            b.next.next = b;
            return b;
        }

        [Fact]
        public void AChainThatEnds_BecomesOneListWithoutWhatNothingReads()
        {
            var a = Block(Set("a", N(2)), Set("b", Plus(V("a"), N(1))));
            a.next = Block(Set("c", Mlt(V("b"), V("b"))));
            // Expected: a = 2 is folded into b, giving b = 3, c is not kept, and a.next becomes
            // null because the merged chain ends.
            Assert.Equal("b = 3", Show(Chain.GetBlockChain(a, false, new HashSet<StmBlock>())));
            Assert.Null(a.next);
        }

        [Fact]
        public void AChainThatRunsIntoALoop_StopsBeforeIt()
        {
            var b = Loop();
            var a = Block(Set("x", N(1)));
            a.next = b;
            var waiting = new HashSet<StmBlock>();
            // Only the block before the loop is merged: the result keeps x = 1, a.next still
            // points at the loop's block, and that block is added to waiting.
            Assert.Equal("x = 1", Show(Chain.GetBlockChain(a, false, waiting)));
            Assert.Same(b, a.next);
            Assert.Contains(b, waiting);
            // the blocks before the loop are joined into the first one
            var longer = Block(Set("x", N(1)));
            longer.next = Block(Set("z", V("x")));
            var loop = longer.next.next = Loop();
            // The waiting set from the first call is reused here; both blocks before the loop end
            // up in longer, whose next is the loop.
            Assert.Equal("x = 1; z = x", Show(Chain.GetBlockChain(longer, false, waiting)));
            Assert.Same(loop, longer.next);
        }

        [Fact]
        public void AChainThatIsALoop_KeepsEveryStatementAndLoopsToItself()
        {
            var b = Loop();
            // When the chain is itself the loop, both statements are kept unchanged and b.next
            // points back to b.
            Assert.Equal("y = (x+1); x = y", Show(Chain.GetBlockChain(b, false, new HashSet<StmBlock>())));
            Assert.Same(b, b.next);
        }

        [Fact]
        public void FinalOptimization_ReadsUnassignedVariablesAsDefaultsButNotInALoop()
        {
            var a = Block(Set("y", Plus(V("x"), N(1))), Set("z", Mlt(V("y"), V("y"))));
            // With the flag set, the unassigned x is read as its default, so y = 0+1 = 1, and the
            // unread z is dropped; inside the loop x is assigned, so nothing is folded there.
            Assert.Equal("y = 1", Show(Chain.GetBlockChain(a, true, new HashSet<StmBlock>())));
            var b = Loop();
            Assert.Equal("y = (x+1); x = y", Show(Chain.GetBlockChain(b, true, new HashSet<StmBlock>())));
            Assert.Same(b, b.next);
        }

        [Fact]
        public void AnAssignmentGoes_OnlyWhereItsValueCanMoveToItsOneReader()
        {
            // a's value would move on with b's to c, past q = 5
            var moved = Block(Set("a", V("q")), Set("b", Plus(V("a"), N(1))), Set("q", N(5)), Set("c", V("b")), Set("d", Plus(Mlt(V("c"), V("c")), Mlt(V("q"), V("q")))));
            // b = a+1 moves into its one reader as c = (a+1); a = q cannot move into c, since that
            // would carry the read of q past q = 5.
            Assert.Equal("a = q; q = 5; c = (a+1)", Show(Chain.GetBlockChain(moved, false, new HashSet<StmBlock>())));
            // reads are counted until the variable is assigned again
            var reassigned = Block(Set("x", N(1)), Set("x", Plus(V("x"), N(1))), Set("y", Mlt(V("x"), V("x"))));
            // x = 1 feeds x = x+1, giving x = 2; y reads x twice but is itself never read, so it
            // goes.
            Assert.Equal("x = 2", Show(Chain.GetBlockChain(reassigned, false, new HashSet<StmBlock>())));
            // one statement takes the value of one assignment
            var shared = Block(Set("a", N(1)), Set("b", N(2)), Set("c", Plus(V("a"), V("b"))), Set("d", Mlt(V("c"), V("c"))));
            // c reads both a and b; only b's value is moved in, making (a+2), while a = 1 stays.
            Assert.Equal("a = 1; c = (a+2)", Show(Chain.GetBlockChain(shared, false, new HashSet<StmBlock>())));
        }

        [Fact]
        public void AnAssignedVariableCarriesItsLatestTypeToTheNextStatements()
        {
            var str = Chain.GetBlockChain(Block(Set("x", N(1)), Set("x", S("s")), Set("y", Mlt(V("x"), N(2))), Set("z", Plus(V("y"), V("y"), V("x")))), false, new HashSet<StmBlock>());
            Assert.Equal("x = \"s\"; y = (x*2)", Show(str));
            Assert.IsType<OptSExprWrapper>(((ExprStm)str[1]).e);
            // Here x is last a number, so y = x^2 stays a numeric power.
            var num = Chain.GetBlockChain(Block(Set("x", S("s")), Set("x", N(1)), Set("y", Pow(V("x"), N(2))), Set("z", Plus(Mlt(V("y"), V("y")), V("x")))), false, new HashSet<StmBlock>());
            Assert.Equal("x = 1; y = (x^2)", Show(num));
        }
    }
}
