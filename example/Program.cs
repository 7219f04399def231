// Runs each job of the library once on made-up input and prints what came back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExprParser;
using StmParser;
using Chain = StmParser_implementation______.StmParser_implementation______;

// Expression-building helpers; Plus and Mlt pass their operands as the first list and an empty
// list as the second.
static Expr N(double v) => new NLiteralExpr(v);
static Expr S(string v) => new SLiteralExpr(v);
static Expr V(string name) => new VarExpr(name);
static Expr Plus(params Expr[] p) => new PlusExpr(p.ToList(), new List<Expr>());
static Expr Mlt(params Expr[] p) => new MltExpr(p.ToList(), new List<Expr>());
// Passes null as the second argument of FromExpr, and every expression below goes through this
// before it is computed, optimized or stored.
static OptExprWrapper Compile(Expr e) => OptExprWrapper.FromExpr(e, null);
static Dictionary<string, double> Nums(params (string, double)[] v) => v.ToDictionary(a => a.Item1, a => a.Item2);
static Dictionary<string, string> Strs(params (string, string)[] v) => v.ToDictionary(a => a.Item1, a => a.Item2);
static ExprStm Set(string name, Expr e) => new ExprStm(name, Compile(e));
// Casts every statement to ExprStm, so a chain holding any other StmBase kind would throw
// InvalidCastException here.
static string Show(List<StmBase> stms) => string.Join("; ", stms.Cast<ExprStm>().Select(s => $"{s.vname} = {s.e}"));

// Built once and reused by the Calc, Optimize, FinalOptimize, ReplaceVar and Save steps below.
var expr = Compile(Plus(Mlt(V("x"), N(2)), N(1)));
Console.WriteLine($"compile x*2+1: {expr} ({expr.GetType().Name})");
Console.WriteLine($"compile 2^3^2: {Compile(new PowExpr(new List<Expr> { N(2), N(3), N(2) }))}");
Console.WriteLine($"compile \"ab\"+3: {Compile(Plus(S("ab"), N(3)))}, \"ab\"*3: {Compile(Mlt(S("ab"), N(3)))}");

// Calc takes numeric and string variables in separate dictionaries, so x is given first as the
// number 3 and then as the string "ab".
Console.WriteLine($"compute x*2+1, x=3: {expr.Calc(Nums(("x", 3)), Strs())}, x=\"ab\": {expr.Calc(Nums(), Strs(("x", "ab")))}");

// The first set names x as a number variable, and the second set is empty.
var num = expr.Optimize(new HashSet<string> { "x" }, new HashSet<string>());
Console.WriteLine($"re-optimize x*2+1, x a number: {num} ({num.GetType().Name}) = {num.Calc(Nums(("x", 3)), Strs())} for x=3");
var rep = Compile(Mlt(S("ab"), V("n")));
Console.WriteLine($"re-optimize \"ab\"*n, n a number: {rep.Optimize(new HashSet<string> { "n" }, new HashSet<string>()).Calc(Nums(("n", 2)), Strs())} for n=2");
// With both sets empty and n given only as the string "2", a ValueCannotBeStr thrown by Calc is
// caught and its message printed, while any other exception propagates.
try
{
    rep.Optimize(new HashSet<string>(), new HashSet<string>()).Calc(Nums(), Strs(("n", "2")));
}
catch (ValueCannotBeStr e)
{
    Console.WriteLine($"re-optimize \"ab\"*n, n given as a string: {e.Message}");
}

// FinalOptimize takes a third set of names, and all three are empty here.
Console.WriteLine($"final optimize x*2+1: {expr.FinalOptimize(new HashSet<string>(), new HashSet<string>(), new HashSet<string>())}");

var replaced = expr.ReplaceVar("x", Compile(Plus(V("y"), N(1))));
Console.WriteLine($"replace x by y+1: {replaced} = {replaced.Calc(Nums(("y", 2)), Strs())} for y=2");

var uses = Compile(Plus(Mlt(V("x"), V("x")), V("y")));
Console.WriteLine($"count uses in {uses}: x {uses.VarUseCount("x")}, y {uses.VarUseCount("y")}, z {uses.VarUseCount("z")}");

var stream = new MemoryStream();
expr.Save(new BinaryWriter(stream));
// Save left the stream at its end, so it must be rewound for Load to read from the first byte.
stream.Position = 0;
var loaded = OptExprWrapper.Load(new BinaryReader(stream));
Console.WriteLine($"save and load {expr}: {loaded}, same {loaded.IsSame(expr)}, {loaded.Calc(Nums(("x", 3)), Strs())} for x=3");

// The initializer adds to the existing stms list, and a.next is set afterwards to a second block
// whose next stays null.
var a = new StmBlock { stms = { Set("a", N(2)), Set("b", Plus(V("a"), N(1))) } };
a.next = new StmBlock { stms = { Set("c", Mlt(V("b"), V("b"))) } };
Console.WriteLine($"chain that ends: {Show(Chain.GetBlockChain(a, false, new HashSet<StmBlock>()))}");

// This set is shared by both calls below, so whatever the first call leaves in it is still there
// for the second.
var waiting = new HashSet<StmBlock>();
var loopStart = new StmBlock { stms = { Set("y", Plus(V("x"), N(1))) } };
// The second block points back to loopStart, making a two-block cycle that entry leads into.
loopStart.next = new StmBlock { stms = { Set("x", V("y")) }, next = loopStart };
var entry = new StmBlock { stms = { Set("x", N(1)) }, next = loopStart };
Console.WriteLine($"chain into a loop: {Show(Chain.GetBlockChain(entry, false, waiting))}, waiting for the loop: {waiting.Contains(loopStart)}");
// The check runs after the call, so it prints whether GetBlockChain made loopStart its own
// successor.
Console.WriteLine($"a loop: {Show(Chain.GetBlockChain(loopStart, true, waiting))}, loops to itself: {loopStart.next == loopStart}");

var final = new StmBlock { stms = { Set("y", Plus(V("x"), N(1))), Set("z", Mlt(V("y"), V("y"))) } };
Console.WriteLine($"final optimization: {Show(Chain.GetBlockChain(final, true, new HashSet<StmBlock>()))}");

Chain.LoadParsingLocale();
// The indexer throws KeyNotFoundException if the loaded locale has no ValueCannotBeStr entry.
Console.WriteLine($"locale: {LocaleData.LocaleData.Table.Count} entries, ValueCannotBeStr = {LocaleData.LocaleData.Table["ValueCannotBeStr"]}");
