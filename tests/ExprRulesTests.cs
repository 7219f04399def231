/*
 * Tests the typing and arithmetic rules of compiled expressions: how a variable's type follows
 * from where it stands, and how strings repeat by numbers. It also checks how powers are taken,
 * and which node kinds appear when every variable is a number.
 */
using System;
using ExprParser;
using Xunit;
using static Program.Tests.Build;

namespace Program.Tests
{
    public class ExprRulesTests
    {
        [Fact]
        public void AVariableTakesItsTypeFromItsContext()
        {
            // in a power the variable is a number: a string for it is refused
            var pow = Compile(Pow(V("x"), N(2)));
            // Under a power x is a number, so 3^2 = 9.
            Assert.Equal(9.0, pow.Calc(Nums(("x", 3)), Strs()));
            Assert.Throws<ValueCannotBeStr>(() => pow.Calc(Nums(), Strs(("x", "a"))));
            // a variable known as a string cannot stand where a number must
            Assert.Throws<ConflictingExprTypesException>(() => pow.Optimize(Names(), Names("x")));
            // known as a string, x*2+1 becomes a string expression
            var str = Compile(Plus(Mlt(V("x"), N(2)), N(1))).Optimize(Names(), Names("x"));
            Assert.IsType<OptSExprWrapper>(str);
            // "ab"*2 = "abab", then +1 appends "1".
            Assert.Equal("abab1", str.Calc(Nums(), Strs(("x", "ab"))));
        }

        [Fact]
        public void AStringTimesANumber_RoundsTheNumberAndRefusesWhatCannotRepeat()
        {
            var rep = Compile(Mlt(S("ab"), V("n"))).Optimize(Names("n"), Names());
            // 2.4 is rounded to 2, giving "abab"; a negative count or NaN throws instead.
            Assert.Equal("abab", rep.Calc(Nums(("n", 2.4)), Strs()));
            Assert.Throws<CanNotMltNegStringException>(() => rep.Calc(Nums(("n", -2)), Strs()));
            Assert.Throws<CannotConvertToIntException>(() => rep.Calc(Nums(("n", double.NaN)), Strs()));
            // A product with two string factors fails already at Compile.
            Assert.Throws<CannotMltALotStringsException>(() => Compile(Mlt(S("a"), S("b"))));
            // Dividing by a variable that holds a string throws during Calc.
            Assert.Throws<CannotDivStringExprException>(() => Compile(Div(N(2), V("x"))).Calc(Nums(), Strs(("x", "a"))));
        }

        [Fact]
        public void APowerIsTakenLeftToRight_AndDropsUnitExponents()
        {
            var w = Compile(Pow(V("x"), N(3), N(2)));
            // (2^3)^2 = 64, and the base x stays a number variable node.
            Assert.Equal(64.0, w.Calc(Nums(("x", 2)), Strs()));
            Assert.IsType<OptNVarExpr>(((OptNPowExpr)w.GetMain()).Positive[0]);
            // An exponent of 1 is dropped, so x^1^2 prints as (x^2) and x^1 as x, but a base of 1
            // is kept.
            Assert.Equal("(x^2)", Compile(Pow(V("x"), N(1), N(2))).ToString());
            Assert.Equal("(1^x)", Compile(Pow(N(1), V("x"))).ToString());
            Assert.Equal("x", Compile(Pow(V("x"), N(1))).ToString());
        }

        [Fact]
        public void PartsAreComputedBeforeTheNodeThatReadsThem()
        {
            Assert.Equal("a3", Compile(Plus(S("a"), V("x"))).Calc(Nums(("x", 3)), Strs()));
            // ((x+1)*y)/z with all-number names becomes an OptNNMltExpr: (2+1)*4/3 = 4 and
            // (4+1)*3/3 = 5.
            var nums = Compile(Div(Mlt(Plus(V("x"), N(1)), V("y")), V("z"))).Optimize(Names("x", "y", "z"), Names());
            Assert.IsType<OptNNMltExpr>(nums.GetMain());
            Assert.Equal(4.0, nums.Calc(Nums(("x", 2), ("y", 4), ("z", 3)), Strs()));
            Assert.Equal(5.0, nums.Calc(Nums(("x", 4), ("y", 3), ("z", 3)), Strs()));
        }
    }
}
