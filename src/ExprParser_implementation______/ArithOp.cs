/*
 * Lists arithmetic operator kinds, with none standing for no operator.
 */
using System.Numerics;
using LocaleData;
using StmParser;
using ExprParser;
using PABCSystem;

namespace ExprParser_implementation______
{
  public enum ArithOp
  {
    none,
    plus,
    minus,
    mlt,
    divide,
    pow
  }
}
