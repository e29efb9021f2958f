/*
 * Represents a typed expression tree and folds its constant parts in place. Literals carry their
 * value in b, i, f or s and have no children; other nodes keep operands in sub, with an if's
 * condition stored at sub[2] behind lhs and rhs. Optimize runs Eval against a scratch VM: Eval
 * returns true only after pushing the node's constant value onto the VM's typed stacks, and
 * PopFold then pops that value back into the node, turning it into a literal. Subtrees that are
 * not constant keep their shape, but their constant children still fold.
 */
using System;

namespace TorsaLia
{
    public class AstNode
    {
        /// <summary>
        /// Children, or null for literals. lhs, rhs and cond index it at 0, 1 and 2 without a
        /// length check, so callers test sub.Length before reading rhs, as Eval does.
        /// </summary>
        public AstNode[] sub;
        public AstNode lhs {
            get { return sub[0]; }
        }
        public AstNode rhs {
            get { return sub[1]; }
        }
        public AstNode cond {
            get { return sub[2]; }
        }
        public ValueType resultType;
        public Op op;
        public bool b;
        public int i;
        public float f;
        public string s;

        /// <summary>
        /// Only a symbol or an element access may be the target of V_STORE; Eval throws for
        /// anything else.
        /// </summary>
        public bool IsReference() { return op == Op.AST_SYMBOL || op == Op.AST_ELEMENT; }

        /// <summary>
        /// Shallow copy: the sub array is shared with that, not cloned. Eval uses it to replace an
        /// if with the branch it takes.
        /// </summary>
        public void Copy(AstNode that) {
            resultType = that.resultType;
            op = that.op;
            b = that.b;
            i = that.i;
            f = that.f;
            s = that.s;
            sub = that.sub;
        }

        /// <summary>
        /// Turns the node into a Void literal with no children; b, i and f keep their old values,
        /// which Eval does not read for Void.
        /// </summary>
        public void Clear() {
            resultType = ValueType.Void;
            op = Op.NOP;
            s = null;
            sub = null;
        }

        /// <summary>
        /// The literal factories set only the type and the value field, leaving op and sub at their
        /// defaults.
        /// </summary>
        public static AstNode Bool(bool value) {
            AstNode node = new AstNode();
            node.resultType = ValueType.Bool;
            node.b = value;
            return node;
        }

        public static AstNode Int(int value) {
            AstNode node = new AstNode();
            node.resultType = ValueType.Int;
            node.i = value;
            return node;
        }

        public static AstNode Float(float value) {
            AstNode node = new AstNode();
            node.resultType = ValueType.Float;
            node.f = value;
            return node;
        }

        public static AstNode String(string value) {
            AstNode node = new AstNode();
            node.resultType = ValueType.String;
            node.s = value;
            return node;
        }
		
		public static AstNode Simple(Op op) {
			AstNode node = new AstNode();
			node.resultType = ValueType.Void;
			node.op = op;
			node.sub = null;
			return node;
		}
		
		public static AstNode Unary(ValueType resultType, Op op, AstNode arg) {
			AstNode node = new AstNode();
			node.resultType = resultType;
			node.op = op;
			node.sub = new AstNode[] { arg };
			return node;
		}
		
		public static AstNode Binary(ValueType resultType, Op op, AstNode lhs, AstNode rhs) {
			AstNode node = new AstNode();
			node.resultType = resultType;
			node.op = op;
			node.sub = new AstNode[] { lhs, rhs };
			return node;
		}

        /// <summary>
        /// cond goes last, at sub[2], so lhs and rhs keep indexes 0 and 1 as in a binary node.
        /// </summary>
        public static AstNode Ternary(ValueType resultType, Op op, AstNode cond, AstNode lhs, AstNode rhs) {
            AstNode node = new AstNode();
            node.resultType = resultType;
            node.op = op;
            node.sub = new AstNode[] { lhs, rhs, cond };
            return node;
        }

        /// <summary>
        /// The name in s is resolved against Scope.symbols during Eval and EmitCode.
        /// </summary>
        public static AstNode SymbolRef(ValueType resultType, string name)
        {
            AstNode node = new AstNode();
            node.op = Op.AST_SYMBOL;
            node.resultType = resultType;
            node.s = name;
            return node;
        }

        public void ExpectResult(ValueType expected)
        {
            if (expected != resultType)
            {
                throw new Exception(string.Format("TypeError: expected {0}, not {1}", expected.ToString(), resultType.ToString()));
            }
        }

        /// <summary>
        /// A root that folds becomes a literal itself; otherwise only constant subtrees inside it
        /// are rewritten.
        /// </summary>
        public void Optimize(Scope scope) {
            VM vm = new VM(null);
            if( Eval(vm, scope, true)){
                PopFold(vm);
            }
        }

        /// <summary>
        /// Returns true only when this node's value was left on top of the matching typed stack;
        /// the caller must then PopFold it or pop it to keep the stacks balanced. foldChildren
        /// chooses between folding operand subtrees and just popping their values.
        /// </summary>
        private bool Eval(VM vm, Scope scope, bool foldChildren) {
            if (op == Op.NOP) {
                if (resultType == ValueType.Bool) {
                    // The stack pointers are pre-incremented, so each one indexes the top element.
                    // A Var literal stands for null.
                    vm.stack.b[++vm.spb] = b;
                }
                else if (resultType == ValueType.Int) {
                    vm.stack.i[++vm.spi] = i;
                }
                else if (resultType == ValueType.Float) {
                    vm.stack.f[++vm.spf] = f;
                }
                else if (resultType == ValueType.String) {
                    vm.stack.s[++vm.sps] = s;
                }
                else if (resultType == ValueType.Var) {
                    vm.stack.v[++vm.spv] = null;
                }
                return true;
            }
            // The condition is folded first so that a constant condition can choose a branch
            // below.
            if (op == Op.IF && cond.Eval(vm, scope, foldChildren)) {
                cond.PopFold(vm);
            }
            // With a literal condition the if is replaced by the branch it takes, or by a Void
            // literal when the condition is false and there is no else, and the result is
            // evaluated again.
            if (op == Op.IF && cond.op == Op.NOP) {
                if (cond.resultType != ValueType.Bool)
                    throw new Exception("can't branch on non boolean value");
                if (cond.b) {
                    Copy(lhs);
                }
                else if (rhs != null) {
                    Copy(rhs);
                }
                else {
                    Clear();
                }
                return Eval(vm, scope, foldChildren);
            }
            // Statements and containers are never constants themselves: each non-null child is
            // folded on its own and false is returned.
            if (op == Op.AST_BLOCK || op == Op.AST_FOR || op == Op.IF || op == Op.CALL || op == Op.O_NEW || op == Op.A_NEW || op == Op.AST_ELEMENT) {
                for (int i = 0, c = sub == null ? 0 : sub.Length; i < c; ++i) {
                    if (sub[i] != null && sub[i].Eval(vm, scope, foldChildren)) {
                        sub[i].PopFold(vm);
                    }
                }
                return false;
            }
            if (op == Op.AST_SYMBOL) {
                // The indexer throws KeyNotFoundException for an unknown name. A constant symbol
                // evaluates its stored AST, so the caller's PopFold turns this reference into a
                // copy of the literal.
                Symbol symbol = scope.symbols[s];
                if (symbol.isConst) {
                    return symbol.ast.Eval(vm, scope, foldChildren);
                }
                if (symbol.func != null) {
                    // A reference to a function takes the function's result type.
                    resultType = symbol.func.resultType;
                }
                return false;
            }
            if (op == Op.AST_MEMBER) {
                if (lhs.Eval(vm, scope, foldChildren)) {
                    lhs.PopFold(vm);
                }
                // A member access on an Object becomes an element lookup with a Var result; rhs
                // still holds the name node.
                if (lhs.resultType == ValueType.Object) {
                    op = Op.AST_ELEMENT;
                    resultType = ValueType.Var;
                    return false;
                }
                else if (lhs.resultType == ValueType.Array && rhs.s == "length") {
                    op = Op.A_LEN;
                    resultType = ValueType.Int;
                    sub = new AstNode[] { lhs };
                    return false;
                }
                else if (lhs.resultType == ValueType.String && rhs.s == "length") {
                    op = Op.S_LEN;
                    resultType = ValueType.Int;
                    sub = new AstNode[] { lhs };
                }
                else {
                    return false;
                }
            }
            if (op == Op.AST_AS) {
                if (!lhs.Eval(vm, scope, foldChildren)) return false;
                // A Var, Object or Array has no literal form, so only the operand folds.
                if (resultType > ValueType.String) { lhs.PopFold(vm); return false; }
                
                // Scratch program of at most two conversion ops; c counts how many slots are
                // overwritten. Unused slots stay NOP.
                byte[] code = new byte[2];
                int c = 0;
                if (lhs.resultType != ValueType.Var) {
                    code[c++] = (byte)OpHelper.Op4Type(Op.B_TO_V, lhs.resultType);
                }
                if (resultType != ValueType.Var) {
                    code[c++] = (byte)OpHelper.Op4Type(Op.V_TO_B, resultType);
                }
                vm.Execute(code, null, null);
                return true;
            }
			// Ops ordered after V_TO_I in the Op enum are never folded.
			if (op > Op.V_TO_I) {
				return false;
			}
            // An assignment has an effect and is never constant; its operands fold only when
            // foldChildren is set.
            if (op == Op.V_STORE) {
                if (foldChildren) {
                    if (lhs.Eval(vm, scope, true)) {
                        lhs.PopFold(vm);
                    }
                    if (rhs.Eval(vm, scope, true)) {
                        rhs.PopFold(vm);
                    }
                }
                if (!lhs.IsReference()) {
                    throw new Exception("Bad LHS type for assignment operation.");
                }
                return false;
            } else {
                // Operands are evaluated left to right, leaving lhs and then rhs on the stacks for
                // the op to consume. If lhs is not constant, rhs can still fold on its own.
                if (!lhs.Eval(vm, scope, foldChildren)) {
                    if (foldChildren && sub.Length > 1 && rhs != null && rhs.Eval(vm, scope, true)) {
                        rhs.PopFold(vm);
                    }
                    return false;
                }
                // When rhs is not constant, the lhs value already pushed must be removed, either
                // by folding it into lhs or by simply popping it.
                if (sub.Length > 1 && rhs != null && !rhs.Eval(vm, scope, foldChildren)) {
                    if (foldChildren) {
                        lhs.PopFold(vm);
                    } else {
                        vm.StackPop(lhs.resultType);
                    }
                    return false;
                }
            }
            // A return stays in the tree, but its constant operand is folded in place.
            if (op == Op.RETURN) {
                if (foldChildren) {
                    lhs.PopFold(vm);
                } else {
                    vm.StackPop(lhs.resultType);
                }
                return false;
            }
            // A Var result (JsonParse) has no literal form, so only its operand folds.
            if (resultType > ValueType.String) { lhs.PopFold(vm); return false; }
            // Both operand values are on the stacks, so running this single opcode leaves the op's
            // result there for the caller's PopFold.
            byte[] dataLeft = new byte[] { (byte)op };
            vm.Execute(dataLeft, null, null);
            return true;
        }

        /// <summary>
        /// Pops the top value of the node's type into the matching field and makes the node a
        /// literal. A node that was already a literal keeps its stored value, and the copy it
        /// pushed is discarded. The local i shadows the field, which is why the Int case writes
        /// this.i.
        /// </summary>
        private void PopFold(VM vm) {
            if (op == Op.NOP) {
                vm.StackPop(resultType);
                return;
            }
            sub = null;
            op = Op.NOP;
            int i;
            if (resultType == ValueType.Bool) {
                b = vm.stack.b[i = vm.spb--];
            }
            else if (resultType == ValueType.Int) {
                this.i = vm.stack.i[i = vm.spi--];
            }
            else if (resultType == ValueType.Float) {
                f = vm.stack.f[i = vm.spf--];
            }
            else if (resultType == ValueType.String) {
                s = vm.stack.s[i = vm.sps--];
            }
        }
    }
}
