using PELLERIX.Common;
using Xunit;

namespace PELLERIX.Tests.Common
{
    public class ConditionTermTests
    {
        public enum Kind { Zero, One }

        static bool Eval(string condition)
        {
            var t = new Template2("");
            t.Assign("a", 1);
            t.Assign("b", 2);
            t.Assign("s", "x");
            t.Assign("d", 2.5);
            t.Assign("l", 5L);
            t.Assign("flag", true);
            t.Assign("big", 3000000000u);
            t.Assign("e", Kind.One);
            return ConditionTerm.FromString(condition).Eval(t);
        }

        [Theory]
        [InlineData("{a} == 1", true)]
        [InlineData("{a} != 1", false)]
        [InlineData("{a} > 0", true)]
        [InlineData("{a} < 1", false)]
        [InlineData("{a} >= 1", true)]
        [InlineData("{a} <= 0", false)]
        [InlineData("{d} > 2.4", true)]
        [InlineData("{d} == 2.5", true)]
        [InlineData("{l} > 4", true)]
        [InlineData("{s} == 'x'", true)]
        [InlineData("{s} > 'a'", false)]
        [InlineData("'5' == 5", true)]
        [InlineData("{flag} == false", false)]
        [InlineData("{flag}", true)]
        [InlineData("{missing}", false)]
        [InlineData("0", false)]
        [InlineData("'0'", true)]
        [InlineData("{a}==2 && {b}==2", false)]
        [InlineData("{a}==2 || {b}==2", true)]
        [InlineData("{a}==1 && ({b}==3 || {s}=='x')", true)]
        // the last operand is trimmed like the others
        [InlineData("{s} == \"x\"", true)]
        [InlineData("{missing} == null", true)]
        // outer parentheses are stripped only when they belong together
        [InlineData("({a}==1) && ({b}==2)", true)]
        [InlineData("({a}==1)", true)]
        // UInt32 of 2^31 and more stays positive in the Int64 and double comparisons
        [InlineData("2147483648 < {big}", true)]
        [InlineData("2147483648.0 < {big}", true)]
        // enums compare by value in == and !=
        [InlineData("{e} == 1", true)]
        [InlineData("{e} != 1", false)]
        [InlineData("{e} != 0", true)]
        // text before a placeholder stays part of the operand
        [InlineData("x{s} == 'xx'", true)]
        [InlineData("x({a}) == 'x(1)'", true)]
        public void Operators_types_and_grouping(string condition, bool expected)
        {
            Assert.Equal(expected, Eval(condition));
        }
    }
}
