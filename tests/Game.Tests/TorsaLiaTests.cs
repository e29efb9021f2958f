/*
 * Checks that TorsaLia source compiles into a Function module and evaluates to the expected value.
 * Most cases go through Run, which compiles, sets the result type, lets a test bind native
 * functions, then evaluates. Other tests inspect the compiled bytecode and constants, or the
 * message thrown for bad source.
 */
using System;
using TorsaLia;
using Xunit;
using ValueType = TorsaLia.ValueType;

namespace Game.Tests
{
	public class TorsaLiaTests
	{
		// The module's value is what its last statement or return leaves on the stack of the given type.
		static object Run(string src, ValueType type, Action<Function> bind = null)
		{
			Function module = Compiler.FromSource(src);
			module.resultType = type;
			// Binding happens after compiling, so the module's imported functions already exist
			// and can be given an implementation before evaluation.
			if (bind != null) bind(module);
			return module.Eval<object>();
		}

		[Fact]
		public void CompilesAndRunsAScript()
		{
			string src = "int sq(int n) { return n * n; } int sum = 0; int i; "
				+ "for (i = 0; i < 5; i = i + 1) { int s = sq(i); if (i > 1) sum = sum + s; else sum = sum - 1; } sum;";
			// Trace: i=0 and i=1 each subtract 1, giving -2; then 4, 9 and 16 are added, giving
			// 27.
			Assert.Equal(27, Run(src, ValueType.Int));
		}

		/// <summary>
		/// In the break/continue case, i=2 is skipped and the loop stops at 5, so s = 0+1+3+4 = 8.
		/// </summary>
		[Theory]
		[InlineData("bool a = true; !(a & false) | a ^ a == false;", ValueType.Bool, true)]
		[InlineData("int a = 7; int b = 3; a * b - a / b + -a - 300;", ValueType.Int, -288)]
		[InlineData("float a = 1.5; a * 2.0 - a / 3.0 + -a;", ValueType.Float, 1f)]
		[InlineData("int a = 2; float f = 2.5; a < 3 & a > 1 & a == 2 & a <= 2 & a >= 2 & f < 3.0 & f > 2.0 & f != 1.0;", ValueType.Bool, true)]
		[InlineData("string s = \"ab\"; s = s + \"cd\"; int n = s.length; s == \"abcd\" & n == 4;", ValueType.Bool, true)]
		[InlineData("string s = \"12\"; float f = 2.7; bool b = true; var v = 5 as var; (s as int) + (f as int) + (b as int) + (v as int) + ((null as bool) as int);", ValueType.Int, 21)]
		[InlineData("object o = {a: 1}; o.b = [1.5, \"x\"]; array a = []; a[1] = true; o[\"c\"] = a; o.n = a.length; JsonStringify(o);", ValueType.String, "{\"a\":1,\"b\":[1.5,\"x\"],\"c\":[null,true],\"n\":2}")]
		[InlineData("var v = JsonParse(\"[{}]\"); v[0][\"k\"] = [2, 3]; v[0][\"k\"][1] as int;", ValueType.Int, 3)]
		[InlineData("int s = 0; int i; for (i = 0; ; i = i + 1) { if (i == 5) break; if (i == 2) continue; s = s + i; } s;", ValueType.Int, 8)]
		[InlineData("int one(int x) { return x; } int i; for (i = 0; i < 300; i = i + 1) { one(i); } i;", ValueType.Int, 300)]
		[InlineData("int x = 1; if (x > 0) {}", ValueType.Void, null)]
		public void RunsEachFamily(string src, ValueType type, object expected)
		{
			Assert.Equal(expected, Run(src, type));
		}

		[Fact]
		public void CallsScriptAndNativeFunctions()
		{
			string src = "import int twice(int); int add(int a, int b) { return a + b; } return add(twice(20), 2);";
			// The native twice reads its argument from int local 0, bumps the int stack pointer
			// and writes 40 there; add(40, 2) then returns 42.
			Action<Function> bind = m => Array.Find(m.functions, f => f.name == "twice").execute = (f, vm) => vm.stack.i[++vm.spi] = vm.locals.i[0] * 2;
			Assert.Equal(42, Run(src, ValueType.Int, bind));
		}

		[Fact]
		public void FoldsConstants()
		{
			Function module = Compiler.FromSource("const N = 2 + 3; int x = N * 100;");
			// N*100 folds to 500, so x's initializer is a single constant load of slot 0 followed
			// by a store to local 0, with no arithmetic ops.
			Assert.Equal(new byte[] { (byte)Op.I_CONST, 0, (byte)Op.I_STORE, 0 }, module.op);
			Assert.Equal(new int[] { 500 }, module.consts.i);
		}

		[Fact]
		public void ReportsASyntaxError()
		{
			Exception e = Assert.Throws<Exception>(() => Compiler.FromSource("int x = 1 + ;"));
			Assert.Contains("Unexpected terminator", e.Message);
		}
	}
}
