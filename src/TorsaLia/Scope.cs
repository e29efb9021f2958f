/*
 * Tracks the names declared in one function body: variables and constants in symbols, and nested
 * functions in three parallel lists that share one index per function. Non-constant variables get
 * a slot index counted separately for each value type.
 */
using System;
using System.Collections.Generic;

namespace TorsaLia
{
    public class Symbol
    {
        public string name;
        public bool isConst;
        // Is this a function?
        public Function func;
        public ValueType type;
        public int index;
        public AstNode ast;
    }

    public class Scope
    {
        public Dictionary<string, Symbol> symbols = new Dictionary<string, Symbol>();
        /// <summary>
        /// One counter per value type, indexed by (int)type - 1; for example, the third Int
        /// variable declared gets index 2.
        /// </summary>
        public int[] localCounts = new int[7];
        // functions are the functions that were defined in this scope...
        public List<Function> functions = new List<Function>();
        public List<Scope> functionScopes = new List<Scope>();
        public List<AstNode> functionAsts = new List<AstNode>();

        public Symbol NewSymbol(ValueType type, string name, AstNode constAst = null) {
            if (symbols.ContainsKey(name)) {
                throw new Exception(string.Format("A variable named '{0}' already exists in this scope.", name));
            }
            Symbol symbol = new Symbol();
            symbol.name = name;
            symbol.type = type;
            symbol.isConst = constAst != null;
            // Constants take no slot; Eval inlines them from ast during folding.
            symbol.index = symbol.isConst ? -1 : localCounts[(int)type-1]++;
            symbol.ast = constAst;
            symbols.Add(name, symbol);
            return symbol;
        }

        /// <summary>
        /// Dictionary.Add throws if the name is already in symbols; the function symbol has no
        /// slot.
        /// </summary>
        public Symbol NewFunction(Function func, Scope scope, AstNode ast) {
            functions.Add(func);
            functionScopes.Add(scope);
            functionAsts.Add(ast);
            Symbol symbol = new Symbol();
            symbol.name = func.name;
            symbol.index = -1;
            symbol.func = func;
            symbols.Add(symbol.name, symbol);
            return symbol;
        }
    }
}
