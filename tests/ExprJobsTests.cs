/*
 * Tests what a compiled expression wrapper can do: compile with literal folding, Calc against
 * number and string dictionaries, and Optimize and FinalOptimize with sets of known number and
 * string names. It also covers variable replacement, use counts, saving to and loading from binary
 * streams, and printing. Reload is the shared helper that round-trips a wrapper through memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ExprParser;
using Xunit;
using static Program.Tests.Build;

namespace Program.Tests
{
    public class ExprJobsTests
    {
        static readonly Expr XTimes2Plus1 = Plus(Mlt(V("x"), N(2)), N(1));

        [Fact]
        public void Compile_FoldsLiteralsAndKeepsUntypedVariablesAsObjects()
        {
            var w = Compile(XTimes2Plus1);
            Assert.IsType<OptOExprWrapper>(w);
            Assert.Equal("((x*2)+1)", w.ToString());
            // A power is taken left to right: (2^3)^2 = 8^2 = 64.
            Assert.Equal("64", Compile(Pow(N(2), N(3), N(2))).ToString());
            // Adding a number to a string appends the number's text, and multiplying a string by 3
            // repeats it three times.
            Assert.Equal("\"ab3\"", Compile(Plus(S("ab"), N(3))).ToString());
            Assert.Equal("\"ababab\"", Compile(Mlt(S("ab"), N(3))).ToString());
        }

        [Fact]
        public void Calc_TakesTheTypeOfTheGivenValue()
        {
            var w = Compile(XTimes2Plus1);
            // With x = 3 as a number, 3*2+1 = 7; with x = "ab" as a string, "ab"*2 = "abab" and +1
            // appends "1".
            Assert.Equal(7.0, w.Calc(Nums(("x", 3)), Strs()));
            Assert.Equal("abab1", w.Calc(Nums(), Strs(("x", "ab"))));
        }

        [Fact]
        public void Optimize_UsesTheKnownTypes()
        {
            // The first set names number variables and the second names string variables; knowing
            // x is a number gives a numeric wrapper.
            var w = Compile(XTimes2Plus1).Optimize(Names("x"), Names());
            Assert.IsType<OptNExprWrapper>(w);
            Assert.Equal(7.0, w.Calc(Nums(("x", 3)), Strs()));

            var rep = Compile(Mlt(S("ab"), V("n")));
            Assert.Equal("abab", rep.Optimize(Names("n"), Names()).Calc(Nums(("n", 2)), Strs()));
            // With no known types, n in a string product is checked as a number, so a string value
            // for it throws ValueCannotBeStr.
            var numChecked = rep.Optimize(Names(), Names());
            Assert.Throws<ValueCannotBeStr>(() => numChecked.Calc(Nums(), Strs(("n", "2"))));
        }

        [Fact]
        public void FinalOptimize_ReadsUnassignedVariablesAsTheirDefaults()
        {
            var w = Compile(XTimes2Plus1);
            // With no assigned names, x reads as its default and x*2+1 folds to the literal 1.
            var final = w.FinalOptimize(Names(), Names(), Names());
            Assert.IsType<OptNLiteralExpr>(final.GetMain());
            Assert.Equal("1", final.ToString());
            Assert.Equal(7.0, w.FinalOptimize(Names("x"), Names(), Names()).Calc(Nums(("x", 3)), Strs()));
            // The same way, "ab" times a defaulted n gives the empty string.
            Assert.Equal("", Compile(Mlt(S("ab"), V("n"))).FinalOptimize(Names(), Names(), Names()).Calc(Nums(), Strs()));
        }

        [Fact]
        public void ReplaceVar_PutsTheExpressionInPlaceOfTheVariable()
        {
            var yPlus1 = Compile(Plus(V("y"), N(1)));
            // x is replaced by y+1: with y = 2, x is 3, so 3*2+1 = 7.
            Assert.Equal(7.0, Compile(XTimes2Plus1).ReplaceVar("x", yPlus1).Calc(Nums(("y", 2)), Strs()));
            // a number variable takes the expression as a number
            var numVar = Compile(Mlt(S("ab"), V("n"))).Optimize(Names("n"), Names());
            // n is known as a number, so y+1 with y = 1 gives 2 and "ab" repeats twice.
            Assert.Equal("abab", numVar.ReplaceVar("n", yPlus1).Calc(Nums(("y", 1)), Strs()));
        }

        [Fact]
        public void VarUseCount_CountsEachUseOfEveryKind()
        {
            var w = Compile(Plus(Mlt(V("x"), V("x")), V("y")));
            // Every occurrence counts, so x*x gives 2, and a name that does not occur gives 0.
            Assert.Equal(2, w.VarUseCount("x"));
            Assert.Equal(1, w.VarUseCount("y"));
            Assert.Equal(0, w.VarUseCount("z"));
            // The counts hold after Optimize types x as a number and y as a string.
            var typed = Compile(Plus(Mlt(V("x"), V("x")), V("y"))).Optimize(Names("x"), Names("y"));
            Assert.Equal(2, typed.VarUseCount("x"));
            Assert.Equal(1, typed.VarUseCount("y"));
        }

        [Fact]
        public void SaveAndLoad_GiveTheSameExpression()
        {
            var cases = new[]
            {
                Compile(XTimes2Plus1),
                Compile(Mlt(S("ab"), V("n"))).Optimize(Names(), Names()),
                Compile(Plus(S("a"), V("s"), Pow(V("x"), N(2)))).Optimize(Names(), Names("s")),
            };
            foreach (var w in cases)
            {
                var loaded = Reload(w);
                Assert.True(loaded.IsSame(w), w.ToString());
                Assert.Equal(w.Calc(Nums(("x", 3), ("n", 2)), Strs(("s", "b"))), loaded.Calc(Nums(("x", 3), ("n", 2)), Strs(("s", "b"))));
            }
            // The loaded wrapper keeps the number check on n.
            Assert.Throws<ValueCannotBeStr>(() => Reload(cases[1]).Calc(Nums(), Strs(("n", "2"))));

            // Five zero ints followed by two bytes do not form a saved expression, so Load must
            // throw InvalidExprTException.
            var bad = new MemoryStream();
            var bw = new BinaryWriter(bad);
            for (int i = 0; i < 5; i++)
                bw.Write(0);
            bw.Write((byte)9);
            bw.Write((byte)9);
            bad.Position = 0;
            Assert.Throws<InvalidExprTException>(() => OptExprWrapper.Load(new BinaryReader(bad)));
        }

        /// <summary>
        /// The stream is rewound to 0 before loading, because Save leaves the position at the end.
        /// </summary>
        static OptExprWrapper Reload(OptExprWrapper w)
        {
            var stream = new MemoryStream();
            w.Save(new BinaryWriter(stream));
            stream.Position = 0;
            return OptExprWrapper.Load(new BinaryReader(stream));
        }

        [Fact]
        public void ToString_PrintsEveryKindOfNode()
        {
            var w = Compile(XTimes2Plus1);
            Assert.Equal("((x*2)+1)", w.ToString());
            Assert.Equal("((x*2)+1)", w.Optimize(Names("x"), Names()).ToString());
            Assert.Equal("(x*2)", ((OptOPlusExpr)w.GetMain()).Positive[0].ToString());
            Assert.Equal("(x^y)", Compile(Pow(V("x"), V("y"))).ToString());
            // A quote or backslash inside a string literal is printed with a backslash before it.
            Assert.Equal("\"a\\\"b\\\\\"", Compile(S("a\"b\\")).ToString());
            // a node that no wrapper holds, and the main of a loaded wrapper
            Assert.Equal("(x+1)", new OptOPlusExpr(new List<OptExprBase> { new OptOVarExpr("x"), new OptNLiteralExpr(1) }, new List<OptExprBase>()).ToString());
            Assert.Equal("((x*2)+1)", Reload(w).GetMain().ToString());
        }
    }
}
