/*
 * Supplies opcode helpers, a typed value store and a function record for the TorsaLia VM. OpHelper
 * derives typed opcodes from a base opcode and groups opcodes by ranges and explicit lists.
 * Function.Eval builds a fresh VM sized by localCounts, runs its bytecode with its constants and
 * nested functions, then pops the result by resultType.
 */
using System;
using System.Collections.Generic;


namespace TorsaLia
{
	public static class OpHelper
	{
		/// <summary>
		/// Relies on typed variants following baseOp consecutively, with type value 1 mapping to
		/// baseOp itself; type value 3 gives baseOp + 2.
		/// </summary>
		static public Op Op4Type(Op baseOp, ValueType type)
		{
			return (Op)((byte)baseOp + (int)type - 1);
		}
		
		static public bool IsConstOp(Op op)
		{
			return (byte)op >= (byte)Op.CONST && (byte)op <= (byte)Op.CONST_O;
		}

		static public bool IsArgOp(Op op)
		{
			return (byte)op >= (byte)Op.JUMP && (byte)op <= (byte)Op.ASSIGN_O ||
					op == Op.I_U8 || op == Op.IF ||
					op == Op.ELSE || op == Op.CONTINUE || op == Op.CALL ||
					op == Op.O_NEW || op == Op.A_NEW ;
		}

		static public bool IsArg2Op(Op op)
		{
			return op == Op.LONG_IF || op == Op.LONG_JUMP;
		}
	}

	public class ValueSet
	{
		public bool[] 	            b;
		public int[]	            i;
		public float[]	            f;
		public string[]	            s;
		public Dictionary<string, object>[]	o;
		public List<object>[]		a;
		public object[]             v;

		public ValueSet()			{}

        /// <summary>
        /// Expects at least seven sizes in the order b, i, f, s, o, a, v; zero sizes leave that
        /// array null, so {0,2,0,0,0,0,0} creates only i of length 2.
        /// </summary>
        public ValueSet(int[] sizes)
		{
            if (sizes == null) return;
			if (sizes[0] > 0) b = new bool[sizes[0]];
			if (sizes[1] > 0) i = new int[sizes[1]];
			if (sizes[2] > 0) f = new float[sizes[2]];
			if (sizes[3] > 0) s = new string[sizes[3]];
			if (sizes[4] > 0) o = new Dictionary<string, object>[sizes[4]];
			if (sizes[5] > 0) a = new List<object>[sizes[5]];
			if (sizes[6] > 0) v = new object[sizes[6]];
        }
	}

	public class Function
	{
		public string				name;
        public ValueType            resultType;
		public ValueType[]          arguments;
        public Action<Function, VM> execute;
        
        public Function[]           functions;
        public ValueSet				consts;
		public byte[]               op;
		public int[]                localCounts;
        
		public Function()			{}

		/// <summary>
		/// Each call uses a new VM, so no locals or stack survive between evaluations.
		/// </summary>
		public T Eval<T>()
		{
			VM vm = new VM(localCounts);
			vm.Execute(op, consts, functions);
            return vm.StackPopAs<T>(resultType);
		}

        public void Eval()
        {
            VM vm = new VM(localCounts);
			vm.Execute(op, consts, functions);
            vm.StackPop(resultType);
        }
	}
}
