namespace TorsaLia
{
	/// <summary>
	/// Byte code opcodes, also used as AST node kinds. Typed families follow their base op in
	/// ValueType order (OpHelper.Op4Type). JUMP..ASSIGN_O all read one argument byte. Ops after
	/// V_TO_I are never folded or emitted as simple ops.
	/// </summary>
	public enum Op : byte
	{
		NOP,
		B_TRUE, B_FALSE, V_NULL, I_U8,
		B_POP, I_POP, F_POP, S_POP, O_POP, A_POP, V_POP,
		B_NOT, B_AND, B_OR, B_XOR, B_EQ,
		I_ADD, I_SUB, I_MUL, I_DIV, I_NEG, I_EQ, I_LT, I_GT,
		F_ADD, F_SUB, F_MUL, F_DIV, F_NEG, F_EQ, F_LT, F_GT,
		S_ADD, S_EQ, S_LEN, S_PARSE_JSON,
		O_GET, O_SET, O_NEW,
		A_GET, A_SET, A_LEN, A_NEW,
		V_TO_JSON,
		IF, ELSE, CONTINUE, LONG_IF, LONG_JUMP, CALL, RETURN,
		JUMP,
		CONST, I_CONST, F_CONST, S_CONST, CONST_O,
		B_LOAD, I_LOAD, F_LOAD, S_LOAD, O_LOAD, A_LOAD, V_LOAD,
		B_STORE, I_STORE, F_STORE, S_STORE, O_STORE, A_STORE, V_STORE,
		ASSIGN_O,
		// The Var slot of the B_TO_V family is V_TO_B: a var is never converted to var.
		B_TO_V, I_TO_V, F_TO_V, S_TO_V, O_TO_V, A_TO_V,
		V_TO_B, V_TO_I, V_TO_F, V_TO_S, V_TO_O, V_TO_A, V_TO_V,
		AST_AS, AST_BLOCK, AST_BREAK, AST_CONTINUE, AST_ELEMENT, AST_FOR, AST_MEMBER, AST_SYMBOL
	}
}
