/*
 * Interprets compiled byte code with seven typed stacks (bool, int, float, string, object, array,
 * var) and one frame of typed local slots. Execute reads each op and its argument of zero, one or
 * two bytes. It sends typed op families to Slot and Sp by the op's offset from the family's base
 * op, and handles the rest in a switch. Call swaps in a new locals frame, moves the arguments off
 * the shared stacks into it, runs the native delegate or a nested Execute, then restores the
 * caller's frame, so results pass back on the same stacks. StackPop and StackPopAs let native
 * functions take values off the stacks by ValueType.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace TorsaLia
{
	/// <summary>
	/// Runs Compiler byte code on typed stacks. A push pre-increments the type's stack pointer, so an
	/// empty stack is -1. Jump arguments count bytes from the end of the jump op.
	/// </summary>
	public class VM
	{
		/// <summary>
		/// Each typed stack holds this many values; pushing one more fails on the array index.
		/// </summary>
		const int StackSize = 256;

		public ValueSet stack = new ValueSet(new int[] { StackSize, StackSize, StackSize, StackSize, StackSize, StackSize, StackSize });
		public ValueSet locals;
		/// <summary>
		/// Same order as Slot; Sp hands these out by reference so Push and Pop move the right
		/// pointer.
		/// </summary>
		public int spb = -1, spi = -1, spf = -1, sps = -1, spo = -1, spa = -1, spv = -1;

		public VM(int[] localCounts)
		{
			locals = new ValueSet(localCounts);
		}

		public void Execute(byte[] code, ValueSet consts, Function[] functions)
		{
			bool b;
			int i;
			float f;
			string s;
			object v;
			List<object> a;
			Dictionary<string, object> o;
			for (int pc = 0; pc < code.Length; )
			{
				Op op = (Op)code[pc++];
				// Two-byte arguments are little-endian: bytes 0x10 then 0x02 give 0x0210, which is
				// 528.
				int arg = OpHelper.IsArgOp(op) ? code[pc++] : OpHelper.IsArg2Op(op) ? code[pc++] | code[pc++] << 8 : 0;
				// t is the op's offset from its family's base op, so I_POP gives 1, the int stack.
				if (op >= Op.B_POP && op <= Op.V_POP) Pop(op - Op.B_POP);
				else if (op >= Op.CONST && op <= Op.CONST_O) Push(op - Op.CONST, Slot(consts, op - Op.CONST).GetValue(arg));
				else if (op >= Op.B_LOAD && op <= Op.V_LOAD) Push(op - Op.B_LOAD, Slot(locals, op - Op.B_LOAD).GetValue(arg));
				else if (op >= Op.B_STORE && op <= Op.V_STORE) Slot(locals, op - Op.B_STORE).SetValue(Pop(op - Op.B_STORE), arg);
				else if (op >= Op.B_TO_V && op <= Op.A_TO_V) stack.v[++spv] = Pop(op - Op.B_TO_V);
				else if (op >= Op.V_TO_B && op <= Op.V_TO_V) Push(op - Op.V_TO_B, ToType(stack.v[spv--], op - Op.V_TO_B));
				else switch (op)
				{
					case Op.NOP: break;
					case Op.B_TRUE: stack.b[++spb] = true; break;
					case Op.B_FALSE: stack.b[++spb] = false; break;
					case Op.V_NULL: stack.v[++spv] = null; break;
					case Op.I_U8: stack.i[++spi] = arg; break;
					case Op.B_NOT: stack.b[spb] = !stack.b[spb]; break;
					case Op.B_AND: b = stack.b[spb--]; stack.b[spb] &= b; break;
					case Op.B_OR: b = stack.b[spb--]; stack.b[spb] |= b; break;
					case Op.B_XOR: b = stack.b[spb--]; stack.b[spb] ^= b; break;
					case Op.B_EQ: b = stack.b[spb--]; stack.b[spb] = stack.b[spb] == b; break;
					case Op.I_ADD: i = stack.i[spi--]; stack.i[spi] += i; break;
					case Op.I_SUB: i = stack.i[spi--]; stack.i[spi] -= i; break;
					case Op.I_MUL: i = stack.i[spi--]; stack.i[spi] *= i; break;
					case Op.I_DIV: i = stack.i[spi--]; stack.i[spi] /= i; break;
					case Op.I_NEG: stack.i[spi] = -stack.i[spi]; break;
					// Comparisons pop the right operand first, so pushing 3 then 5 before I_LT
					// leaves true (3 < 5) on the bool stack.
					case Op.I_EQ: i = stack.i[spi--]; stack.b[++spb] = stack.i[spi--] == i; break;
					case Op.I_LT: i = stack.i[spi--]; stack.b[++spb] = stack.i[spi--] < i; break;
					case Op.I_GT: i = stack.i[spi--]; stack.b[++spb] = stack.i[spi--] > i; break;
					case Op.F_ADD: f = stack.f[spf--]; stack.f[spf] += f; break;
					case Op.F_SUB: f = stack.f[spf--]; stack.f[spf] -= f; break;
					case Op.F_MUL: f = stack.f[spf--]; stack.f[spf] *= f; break;
					case Op.F_DIV: f = stack.f[spf--]; stack.f[spf] /= f; break;
					case Op.F_NEG: stack.f[spf] = -stack.f[spf]; break;
					case Op.F_EQ: f = stack.f[spf--]; stack.b[++spb] = stack.f[spf--] == f; break;
					case Op.F_LT: f = stack.f[spf--]; stack.b[++spb] = stack.f[spf--] < f; break;
					case Op.F_GT: f = stack.f[spf--]; stack.b[++spb] = stack.f[spf--] > f; break;
					case Op.S_ADD: s = stack.s[sps--]; stack.s[sps] += s; break;
					case Op.S_EQ: s = stack.s[sps--]; stack.b[++spb] = stack.s[sps--] == s; break;
					case Op.S_LEN: stack.i[++spi] = stack.s[sps--].Length; break;
					case Op.S_PARSE_JSON: stack.v[++spv] = FromJson(JsonSerializer.Deserialize<JsonElement>(stack.s[sps--])); break;
					case Op.V_TO_JSON: stack.s[++sps] = JsonSerializer.Serialize(stack.v[spv--]); break;
					case Op.O_GET: stack.o[spo--].TryGetValue(stack.s[sps--], out v); stack.v[++spv] = v; break;
					case Op.O_SET: v = stack.v[spv--]; stack.o[spo--][stack.s[sps--]] = v; break;
					case Op.O_NEW:
						// arg keys on the string stack pair up with arg values on the var stack.
						o = new Dictionary<string, object>();
						// For arg 2 this reads sps-1/spv-1 and then sps/spv, so the first pushed
						// pair goes in first and a repeated key keeps the later value.
						for (int k = 1 - arg; k <= 0; ++k) o[stack.s[sps + k]] = stack.v[spv + k];
						sps -= arg;
						spv -= arg;
						stack.o[++spo] = o;
						break;
					case Op.A_GET:
						i = stack.i[spi--];
						a = stack.a[spa--];
						// An index out of range reads as null instead of throwing.
						stack.v[++spv] = i >= 0 && i < a.Count ? a[i] : null;
						break;
					case Op.A_SET:
						// Storing past the end grows the array, so a[a.length] = x appends.
						v = stack.v[spv--];
						i = stack.i[spi--];
						a = stack.a[spa--];
						while (a.Count <= i) a.Add(null);
						a[i] = v;
						break;
					case Op.A_LEN: stack.i[++spi] = stack.a[spa--].Count; break;
					case Op.A_NEW:
						a = new List<object>();
						// Elements keep push order: the first value pushed becomes index 0.
						for (int k = 1 - arg; k <= 0; ++k) a.Add(stack.v[spv + k]);
						spv -= arg;
						stack.a[++spa] = a;
						break;
					// A false condition skips arg bytes forward; pc already stands after the
					// argument.
					case Op.IF: case Op.LONG_IF: if (!stack.b[spb--]) pc += arg; break;
					case Op.ELSE: case Op.JUMP: case Op.LONG_JUMP: pc += arg; break;
					// Backward jump, to a loop start.
					case Op.CONTINUE: pc -= arg; break;
					case Op.CALL: Call(functions[arg]); break;
					// Ends only this Execute; inside a Call, the caller's frame is restored next.
					case Op.RETURN: return;
					default: throw new Exception("Bad opcode: " + op.ToString());
				}
			}
		}

		/// <summary>
		/// Pops the arguments into a new frame of locals (each type's first slots, in order), then
		/// runs the native or the byte code. The result stays on the stack.
		/// </summary>
		void Call(Function func)
		{
			ValueSet saved = locals;
			locals = new ValueSet(func.localCounts);
			int[] next = new int[7];
			// After this, each type's count is one past the last slot its arguments fill.
			foreach (ValueType type in func.arguments) next[(int)type - 1]++;
			// Pops from the last argument back, e.g. (Int, Float, Int) puts the last Int in int
			// slot 1, the Float in float slot 0 and the first Int in int slot 0.
			for (int n = func.arguments.Length - 1; n >= 0; --n)
			{
				int t = (int)func.arguments[n] - 1;
				Slot(locals, t).SetValue(Pop(t), --next[t]);
			}
			if (func.execute != null)
				func.execute(func, this);
			else
				Execute(func.op, func.consts, func.functions);
			// Restored after either kind of function, so the caller's LOAD and STORE ops see its
			// own locals again.
			locals = saved;
		}

		public void StackPop(ValueType type)
		{
			// A Void function leaves nothing on the stacks to pop.
			if (type != ValueType.Void) Pop((int)type - 1);
		}

		public T StackPopAs<T>(ValueType type)
		{
			return type == ValueType.Void ? default(T) : (T)Pop((int)type - 1);
		}

		// t is (int)ValueType - 1 throughout, the index of a ValueSet slot.
		static Array Slot(ValueSet set, int t)
		{
			switch (t)
			{
				case 0: return set.b;
				case 1: return set.i;
				case 2: return set.f;
				case 3: return set.s;
				case 4: return set.o;
				case 5: return set.a;
				default: return set.v;
			}
		}

		ref int Sp(int t)
		{
			switch (t)
			{
				case 0: return ref spb;
				case 1: return ref spi;
				case 2: return ref spf;
				case 3: return ref sps;
				case 4: return ref spo;
				case 5: return ref spa;
				default: return ref spv;
			}
		}

		void Push(int t, object value)
		{
			Slot(stack, t).SetValue(value, ++Sp(t));
		}

		object Pop(int t)
		{
			// Post-decrement: reads the top value, then lowers the pointer.
			return Slot(stack, t).GetValue(Sp(t)--);
		}

		static object ToType(object value, int t)
		{
			switch (t)
			{
				// Invariant culture makes "1.5" become 1.5f in any locale, and a float becomes an
				// int by rounding, not truncating (2.7 gives 3). Object, array and var (t 4 and
				// up) pass through unconverted, so V_TO_V just pops and pushes the same value.
				case 0: return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
				case 1: return Convert.ToInt32(value, CultureInfo.InvariantCulture);
				case 2: return Convert.ToSingle(value, CultureInfo.InvariantCulture);
				case 3: return Convert.ToString(value, CultureInfo.InvariantCulture);
				default: return value;
			}
		}

		static object FromJson(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> o = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject()) o[p.Name] = FromJson(p.Value);
					return o;
				case JsonValueKind.Array:
					List<object> a = new List<object>();
					foreach (JsonElement x in e.EnumerateArray()) a.Add(FromJson(x));
					return a;
				case JsonValueKind.String: return e.GetString();
				// Whole numbers within Int32 become int; 3.5 or 3000000000 become float.
				case JsonValueKind.Number: int i; return e.TryGetInt32(out i) ? (object)i : e.GetSingle();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				// JSON null maps to null.
				default: return null;
			}
		}
	}
}
