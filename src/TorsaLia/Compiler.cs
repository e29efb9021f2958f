/*
 * Turns a typed, folded AST into the byte code and constant tables of a Function. EmitCode walks
 * the tree recursively and appends ops to op, each followed by an operand byte where needed;
 * constants go into per-type pools that are deduplicated through lookup dictionaries and created
 * on first use. Control flow is emitted with placeholder operand bytes, which are patched once the
 * jump distance is known, and the jumps of break and continue are collected per loop. FromSource
 * drives the whole path: parse, fold with OptimizeFunction, then CompileFunction, which compiles
 * nested functions first and gives each function a Compiler of its own.
 */
using System;
using System.Collections.Generic;

namespace TorsaLia
{
    public class Compiler
    {
        /// <summary>
        /// Byte code of the function being compiled; offsets into this list are the positions that
        /// IF, ELSE and jump operands are patched at.
        /// </summary>
        public List<byte> op = new List<byte>();
        /// <summary>
        /// Constant pools. The matching lookup maps a value to its pool index, so each distinct
        /// value is stored only once.
        /// </summary>
        public List<int> iConst;
        public List<float> fConst;
        public List<string> sConst;
        public List<Function> dConst;
        public Dictionary<int, int> iLookup;
        public Dictionary<float, int> fLookup;
        public Dictionary<string, int> sLookup;
        /// <summary>
        /// Functions are keyed by name, so two functions with the same name share one slot.
        /// </summary>
        public Dictionary<string, int> dLookup;
        // Jumps of 'break' and 'continue' in the innermost loop, patched when its end is known.
        public List<int> breaks, continues;

        public void AddOp(Op opCode)
        {
            op.Add((byte)opCode);
        }
        /// <summary>
        /// The operand keeps only the low 8 bits of arg; EmitCode range-checks jump sizes before
        /// writing them.
        /// </summary>
        public void AddOpArg(Op opCode, int arg)
        {
            op.Add((byte)opCode);
            op.Add((byte)arg);
        }
        /// <summary>
        /// Two-byte operand, low byte first.
        /// </summary>
        public void AddOpArg2(Op opCode, int arg) {
            op.Add((byte)opCode);
            op.Add((byte)arg);
            op.Add((byte)(arg >> 8));
        }
        /// <summary>
        /// Returns the pool index for value, adding it on first use; for example, calling
        /// IntConst(300) twice returns the same index both times.
        /// </summary>
        public int IntConst( int value)
        {
            int i = -1;
            if (iConst == null)
            {
                iConst = new List<int>();
                iLookup = new Dictionary<int, int>();
            }
            if (!iLookup.TryGetValue(value, out i))
            {
                i = iConst.Count;
                iLookup.Add(value, i);
                iConst.Add(value);
            }
            return i;
        }
        public int FloatConst(float value)
        {
            int i = -1;
            if (fConst == null)
            {
                fConst = new List<float>();
                fLookup = new Dictionary<float, int>();
            }
            if (!fLookup.TryGetValue(value, out i))
            {
                i = fConst.Count;
                fLookup.Add(value, i);
                fConst.Add(value);
            }
            return i;
        }
        public int StringConst(string value)
        {
            int i = -1;
            if (sConst == null)
            {
                sConst = new List<string>();
                sLookup = new Dictionary<string, int>();
            }
            if (!sLookup.TryGetValue(value, out i))
            {
                i = sConst.Count;
                sLookup.Add(value, i);
                sConst.Add(value);
            }
            return i;
        }

        public int FunctionConst(Function func) {
            int i = -1;
            if (dConst == null) {
                dConst = new List<Function>();
                dLookup = new Dictionary<string, int>();
            }
            if (!dLookup.TryGetValue(func.name, out i)) {
                i = dConst.Count;
                dLookup.Add(func.name, i);
                dConst.Add(func);
            }
            return i;
        }

        /// <summary>
        /// Used where the value is not wanted: the typed pop keeps the stacks balanced after a
        /// statement.
        /// </summary>
        public void EmitCodePop(Scope scope, AstNode node) {
            EmitCode(scope, node);
            if (node.resultType != ValueType.Void) {
                AddOp(OpHelper.Op4Type(Op.B_POP, node.resultType));
            }
        }

        public void EmitCode(Scope scope, AstNode node)
        {
            // Pushes a value onto the stack
            if (node.op == Op.AST_SYMBOL)
            {
                Symbol symbol;
                if (!scope.symbols.TryGetValue(node.s, out symbol))
                {
                    throw new Exception("Unresolved symbol: '" + node.s + "'");
                }
                // The load op is chosen by the symbol's type, and its operand is the slot index
                // within that type's locals.
                AddOpArg(OpHelper.Op4Type(Op.B_LOAD, symbol.type), symbol.index);
            }
            // Multiple code segments, possibly returning the value of the last statement.
            else if (node.op == Op.AST_BLOCK)
            {
                // Every statement but the last is emitted with a pop.
                for (int i = 0; i < node.sub.Length; ++i)
                {
                    if (i < node.sub.Length - 1)
                    {
                        EmitCodePop(scope, node.sub[i]);
                    }
                    else
                    {
                        EmitCode(scope, node.sub[i]);
                    }
                }
                // A statement context then pops it, a function body keeps it.
                node.resultType = node.sub.Length > 0 ? node.sub[node.sub.Length - 1].resultType : ValueType.Void;
            }
            else if (node.op == Op.IF)
            {
                if (node.cond.resultType != ValueType.Bool)
                {
                    throw new Exception("'if' on a non bool value");
                }

                EmitCode(scope, node.cond);
                // The IF operand is a placeholder; a marks the offset just after it, where the
                // then-branch starts.
                AddOpArg(Op.IF, 0);
                int a = op.Count;
                EmitCodePop(scope, node.lhs);

                if (node.rhs != null)
                {
                    // ELSE sits at the end of the then-branch, so the IF size includes it and a
                    // false condition lands on the first byte of the else-branch. Example: a
                    // 5-byte then-branch plus the 2-byte ELSE gives an IF operand of 7.
                    AddOpArg(Op.ELSE, 0);
                }

                int b = op.Count;
                int size = b - a;
                if (size < 0 || size > 255)
                {
                    throw new Exception("'if' case size out of range.");
                }
                // a - 1 is the IF's operand byte.
                op[a - 1] = (byte)size;

                if (node.rhs != null)
                {
                    EmitCodePop(scope, node.rhs);
                    int c = op.Count;
                    size = c - b;
                    if (size < 0 || size > 255)
                    {
                        throw new Exception("'else' case size out of range.");
                    }
                    // b - 1 is the ELSE's operand byte; its value is the length of the
                    // else-branch.
                    op[b - 1] = (byte)size;
                }
            }
            else if (node.op == Op.AST_FOR)
            {
                // Children are init, condition, post and body at sub[0] to sub[3]; any of them may
                // be null.
                if (node.sub[1] != null && node.sub[1].resultType != ValueType.Bool)
                {
                    throw new Exception("'for' condition is a non bool value");
                }

                if (node.sub[0] != null)
                {
                    EmitCodePop(scope, node.sub[0]);
                }
                // j is the start of the condition, the point the loop's CONTINUE operand measures
                // back to.
                int j = op.Count;
                // No condition loops until a break or return.
                EmitCode(scope, node.sub[1] ?? AstNode.Bool(true));
                AddOpArg(Op.IF, 0);
                int a = op.Count;

                // generate the loop body
                List<int> outerBreaks = breaks, outerContinues = continues;
                breaks = new List<int>();
                continues = new List<int>();
                if (node.sub[3] != null)
                {
                    EmitCodePop(scope, node.sub[3]);
                }
                // A continue lands here, after the body and before the post expression.
                PatchJumps(continues);
                // and the post body expression
                if (node.sub[2] != null)
                {
                    EmitCodePop(scope, node.sub[2]);
                }
                if (op.Count - j + 2 > 255)
                {
                    throw new Exception("'for' block size out of range.");
                }
                // The operand is the distance from the end of this two-byte instruction back to j.
                // Example: with j = 10 and 40 bytes emitted so far the operand is 32, and 42 - 32
                // = 10.
                AddOpArg(Op.CONTINUE, op.Count - j + 2);
                int b = op.Count;
                int size = b - a;
                if (size < 0 || size > 255)
                {
                    throw new Exception("'for' block size out of range.");
                }
                // The IF skips the body, the post expression and the CONTINUE, so a false
                // condition leaves the loop.
                op[a - 1] = (byte)size;
                // A break jumps to the loop's end, the same place a false condition reaches.
                PatchJumps(breaks);
                breaks = outerBreaks;
                continues = outerContinues;
            }
            else if (node.op == Op.CALL)
            {
                // sub[0] names the callee and the remaining children are the arguments, each
                // converted to its declared parameter type.
                Symbol symbol = scope.symbols[node.lhs.s];
                if (symbol.func == null)
                {
                    throw new Exception("TypeError: '" + symbol.name + "' is not a function.");
                }

                ValueType[] argTypes = symbol.func.arguments;
                if (node.sub.Length != argTypes.Length + 1)
                {
                    throw new Exception("ArgumentError: '" + symbol.name + "' called with wrong number of arguments.");
                }

                for (int i = 0; i < argTypes.Length; ++i)
                {
                    EmitCode(scope, node.sub[i + 1]);
                    EmitTypeConversion(node.sub[i + 1], argTypes[i]);
                }
                // The operand is the callee's index in this function's function table, which
                // FillFunction stores.
                AddOpArg(Op.CALL, FunctionConst(symbol.func));
                node.resultType = symbol.func.resultType;
            }
            else if (node.op == Op.AST_AS)
            {
                EmitCode(scope, node.lhs);
                EmitTypeConversion(node.lhs, node.resultType);
            }
            else if (node.op == Op.AST_ELEMENT)
            {
                EmitElement(scope, node);
                // A string key reads an Object (a Var base was converted to one), any other an Array.
                AddOp(node.rhs.resultType == ValueType.String ? Op.O_GET : Op.A_GET);
            }
            else if (node.op == Op.AST_BREAK || node.op == Op.AST_CONTINUE)
            {
                // breaks is null unless a for body is being emitted, because each Compiler
                // compiles only one function.
                if (breaks == null)
                {
                    throw new Exception("'break' or 'continue' outside a loop.");
                }
                // The operand is patched by PatchJumps; the offset recorded is the one just past
                // it.
                AddOpArg(Op.JUMP, 0);
                (node.op == Op.AST_BREAK ? breaks : continues).Add(op.Count);
            }
            else if (node.op >= Op.V_TO_I)
            {
                // Any other op ordered at or after V_TO_I in the Op enum is rejected with an
                // exception.
                throw new Exception("Not yet implemented: " + node.op.ToString());
            }
            else if (node.op == Op.V_STORE)
            {
                // An element store pushes the base, the key and the value boxed to Var, then O_SET
                // or A_SET depending on the key type; a symbol store converts the value to the
                // symbol's type.
                if (node.lhs.op == Op.AST_ELEMENT)
                {
                    EmitElement(scope, node.lhs);
                    EmitCode(scope, node.rhs);
                    EmitTypeConversion(node.rhs, ValueType.Var);
                    AddOp(node.lhs.rhs.resultType == ValueType.String ? Op.O_SET : Op.A_SET);
                }
                else
                {
                    EmitCode(scope, node.rhs);
                    Symbol symbol;
                    if (!scope.symbols.TryGetValue(node.lhs.s, out symbol))
                    {
                        throw new Exception("Unresolved symbol: '" + node.lhs.s + "'");
                    }
                    EmitTypeConversion(node.rhs, symbol.type);
                    AddOpArg(OpHelper.Op4Type(Op.B_STORE, symbol.type), symbol.index);
                }
            }
            else if (node.op == Op.O_NEW)
            {
                if (node.sub == null)
                {
                    AddOpArg(Op.O_NEW, 0);
                }
                else
                {
                    // sub alternates key-name nodes and value nodes; each pair pushes the key as a
                    // string constant and the value as Var, and the operand is the pair count.
                    // Example: two pairs push four values and give an operand of 2.
                    for (int i = 0; i < node.sub.Length; i += 2)
                    {
                        AddOpArg(Op.S_CONST, StringConst(node.sub[i].s));
                        EmitCode(scope, node.sub[i + 1]);
                        EmitTypeConversion(node.sub[i + 1], ValueType.Var);
                    }
                    AddOpArg(Op.O_NEW, node.sub.Length / 2);
                }
            }
            else if (node.op == Op.A_NEW)
            {
                if (node.sub == null)
                {
                    AddOpArg(Op.A_NEW, 0);
                }
                else
                {
                    // Each element is boxed to Var; the operand is the element count.
                    for (int i = 0; i < node.sub.Length; i++)
                    {
                        EmitCode(scope, node.sub[i]);
                        EmitTypeConversion(node.sub[i], ValueType.Var);
                    }
                    AddOpArg(Op.A_NEW, node.sub.Length);
                }
            }
            else if (node.op != Op.NOP)
            {
                // Its a simple operation that only works on stack values.
                EmitCode(scope, node.lhs);
                // also work on the rhs if its valid.
                if (node.sub.Length == 2 && node.rhs != null)
                {
                    EmitCode(scope, node.rhs);
                }
                AddOp(node.op);
            }
            // unresolved constants, push onto the stack
            else
            {
                switch (node.resultType)
                {
                    case ValueType.Bool: AddOp(node.b ? Op.B_TRUE : Op.B_FALSE); break;
                    case ValueType.Int:
                        // Ints from 0 to 254 go inline as a one-byte operand, and all others use
                        // the pool. Example: 7 gives I_U8 7, while 255 and -1 each take an I_CONST
                        // pool index.
                        if (node.i >= 0 && node.i < 255)
                            AddOpArg(Op.I_U8, node.i);
                        else
                            AddOpArg(Op.I_CONST, IntConst(node.i));

                        break;
                    case ValueType.Float: AddOpArg(Op.F_CONST, FloatConst(node.f)); break;
                    case ValueType.String: AddOpArg(Op.S_CONST, StringConst(node.s)); break;
                    // A Void literal emits nothing.
                    case ValueType.Var: AddOp(Op.V_NULL); break;
                }
            }
        }

        /// <summary>
        /// Every conversion between two different types passes through Var: a non-Var source is
        /// boxed, then unboxed to the target unless the target is Var. Example: Int to Float emits
        /// two ops. Object and Array convert only to or from Var.
        /// </summary>
        private void EmitTypeConversion(AstNode source, ValueType targetType) {
            ValueType fromType = source.resultType;
            if( fromType == targetType ) return;

            if (fromType == ValueType.Void) {
                throw new Exception("Can't convert a void expression to type " + targetType.ToString());
            }
            if (targetType == ValueType.Void) {
                throw new Exception("Can't convert a non-void expression to void.");
            }
            if ((fromType == ValueType.Object || fromType == ValueType.Array) && targetType != ValueType.Var || (targetType == ValueType.Object || targetType == ValueType.Array) && fromType != ValueType.Var) {
                throw new Exception(string.Format("Can't convert type from {0} to {1}.", fromType.ToString(), targetType.ToString()));
            }
            // convert to variant type first if it isn't already
            if (fromType != ValueType.Var) {
                AddOp(OpHelper.Op4Type(Op.B_TO_V, fromType));
            }
            if (targetType != ValueType.Var) {
                AddOp(OpHelper.Op4Type(Op.V_TO_B, targetType));
            }
        }

        /// <summary>
        /// Points each JUMP at the current end of code.
        /// </summary>
        private void PatchJumps(List<int> jumps) {
            // p is the offset just past a JUMP's operand byte, and the operand becomes the forward
            // distance from there to the current end. Example: p = 20 with 35 bytes emitted stores
            // 15.
            foreach (int p in jumps) {
                if (op.Count - p > 255) {
                    throw new Exception("'break' or 'continue' jump out of range.");
                }
                op[p - 1] = (byte)(op.Count - p);
            }
        }

        /// <summary>
        /// Pushes the base and then the key. A Var base is unboxed to Object for a String key or to
        /// Array for an Int key; a typed base must match its key type.
        /// </summary>
        private void EmitElement(Scope scope, AstNode node) {
            EmitCode(scope, node.lhs);
            EmitCode(scope, node.rhs);
            if (node.lhs.resultType == ValueType.Var) {
                if (node.rhs.resultType == ValueType.String) {
                    EmitTypeConversion(node.lhs, ValueType.Object);
                } else if( node.rhs.resultType == ValueType.Int) {
                    EmitTypeConversion(node.lhs, ValueType.Array);
                }
            } else if (node.lhs.resultType == ValueType.Object) {
                if (node.rhs.resultType != ValueType.String) {
                    throw new Exception("TypeError: An expression of type 'object' can only be indexed with a string.");
                }
            } else if (node.lhs.resultType == ValueType.Array) {
                if (node.rhs.resultType != ValueType.Int) {
                    throw new Exception("TypeError: An expression of type 'array' can only be indexed with an int.");
                }
            } else {
                throw new Exception(string.Format("TypeError: Cannot index an expression of type {0} with an expression of type {1}",node.lhs.resultType.ToString(), node.rhs.resultType.ToString()));
            }
        }

        /// <summary>
        /// Copies the finished code and pools into func, so it is called after EmitCode.
        /// </summary>
        private void FillFunction(Function func) {
            func.op = op.ToArray();
            if( dConst != null && dConst.Count > 0 ) func.functions = dConst.ToArray();
            // The consts set is created only when an int, float or string constant exists.
            if( (iConst != null && iConst.Count > 0) || (fConst != null && fConst.Count > 0) || (sConst != null && sConst.Count > 0) ){
                func.consts = new ValueSet();
                if( iConst != null && iConst.Count > 0 ) func.consts.i = iConst.ToArray();
                if( fConst != null && fConst.Count > 0 ) func.consts.f = fConst.ToArray();
                if( sConst != null && sConst.Count > 0 ) func.consts.s = sConst.ToArray();
            }
        }

        /// <summary>
        /// Computes an optimized version of the AST and stores that back into the given AST node.
        /// </summary>
        public static void OptimizeFunction(Function func, Scope scope, AstNode body) {
            // Nested functions are folded first, each against its own scope; entries with no AST
            // are skipped.
            if (scope.functions != null) {
                for (int i = 0, c = scope.functions.Count; i < c; ++i) {
                    if (scope.functionAsts[i] == null)
                        continue;
                    OptimizeFunction(scope.functions[i], scope.functionScopes[i], scope.functionAsts[i]);
                }
            }
            body.Optimize(scope);
        }

        /// <summary>
        /// Convert the given function to byte code.
        /// 
        /// Recursively iterates child functions
        /// </summary>
        public static void CompileFunction(Function func, Scope scope, AstNode body) {
            if (scope.functions != null) {
                for (int i = 0, c = scope.functions.Count; i < c; ++i) {
                    if (scope.functionAsts[i] == null)
                        continue;
                    CompileFunction(scope.functions[i], scope.functionScopes[i], scope.functionAsts[i]);
                }
            }
            // A fresh Compiler per function keeps code, pools and loop jump lists separate.
            Compiler c2 = new Compiler();
            c2.EmitCode(scope, body);
            c2.FillFunction(func);
            // Copies the per-type local slot counts from the scope into the function.
            func.localCounts = scope.localCounts;
        }

        /// <summary>
        /// Converts a string of source code into the bytecode for a new Function.
        /// 
        /// Recursively optimizes and compiles all child functions.
        /// </summary>
        public static Function FromSource(string src) {
            Parser p = new Parser();
            p.TokenizeSource(src);
            AstNode body = p.ParseStatementList();
            Scope scope = p.scope;
            Function func = new Function();
            func.name = "__module";
            func.resultType = ValueType.Void;
            func.arguments = new ValueType[0];
            func.localCounts = scope.localCounts;
            // Folding must run before compiling: only Eval rewrites AST_MEMBER nodes into
            // AST_ELEMENT, A_LEN or S_LEN, and EmitCode has no branch for AST_MEMBER.
            Compiler.OptimizeFunction(func, scope, body);
            Compiler.CompileFunction(func, scope, body);
            return func;
        }
    }
}
