/*
 * Turns script source into an AST. Tokenize splits the text into string tokens, and a
 * recursive-descent parser walks them with the shared cursor tp, builds AstNode trees, checks
 * operand types and declares variables, constants and functions in scope. TokenizeSource must run
 * before ParseStatementList, which wraps the parsed statements in an AST_BLOCK node. Statement
 * methods call into each other and into ParseExpression, which uses precedence climbing. Every
 * syntax or type error throws an Exception and parsing stops.
 */
using System;
using System.Collections.Generic;

namespace TorsaLia
{
public class Parser
{
	/// <summary>
	/// Identifier lookups read this symbol table and declarations write to it. It is replaced by a
	/// fresh Scope while a function body is parsed.
	/// </summary>
	public Scope scope = new Scope();
	
	private string[] token;
	private int tp; // token pointer

// 	pemdas ordering
// 	GROUPING (DOT ~PREFIX ~SUFFIX)
// 	[ASSIGNMENT]
//  OR (||) [B_OR]
//  AND (&&) [B_AND]
// 	EQUALITY  (!=, ==) [B_EQ, F_EQ]
//  COMPARISON (>, <, >=, <=) [I_LT, F_LT]
//  ADDITIVE (-, +) [I_ADD, F_ADD]
//  MULTIPLICATIVE (/, *) [I_MUL, F_MUL]
// 	PREFIX (!, -) [I_NEG. F_NEG]

	public enum Precedence
	{
		/// <summary>
		/// Members go from loosest to tightest binding. ParseExpression compares them with &lt;=,
		/// so only a later member can extend an expression parsed at an earlier level.
		/// </summary>
		None,
		Grouping,
		Assignment,
		Or,
		And,
		Equality,
		Comparison,
		AddSub,
		MulDiv,
		Prefix
	}

	public Parser()
	{
	}
	
	public void TokenizeSource(string source)
	{
		token = Tokenize(source);
	}

	/// <summary>
	/// Each step takes one token and then skips the whitespace after it. A token is a run of digits
	/// with an optional '.' and more digits, a letter followed by letters, digits or '_', a quoted
	/// string kept with its quotes, a two-character operator ending in '=', or else one character.
	/// For example, x&gt;=10.5 gives x, &gt;= and 10.5.
	/// </summary>
	public static string[] Tokenize(string statement)
	{
		var tokens = new List<string>();
		
		statement = statement.Trim();
		
		int i = 0;
		while(i < statement.Length) {
			int j = i + 1;

			if(Char.IsDigit(statement, i)) {
				// keep reading digits until not a digit
				while(j < statement.Length && Char.IsDigit(statement, j)) {
					j++;
				}
				// with decimal point
				if(j < statement.Length && statement [j] == '.') {
					// The do-while always consumes the '.', so 3. becomes one token, and the
					// parser reads it as a float.
					do {
						j++;
					} while(j < statement.Length && Char.IsDigit(statement, j));
				}
			} else if(Char.IsLetter(statement, i)) {
				while(j < statement.Length && (Char.IsLetterOrDigit(statement, j) || statement [j] == '_')) {
					j++;
				}
			} else if(statement [i] == '"') { // start of string
				while(j < statement.Length && statement [j] != '"') {
					j++;
				}
				// If no closing quote is found, this throws. Otherwise j steps past the quote so
				// the quote is kept in the token.
				if(j == statement.Length) {
					throw new Exception("mis-matched string quotes");
				}
				j++;
			} else if(j < statement.Length && statement [j] == '=') { // comparison operator
				string compare = "<>=!";
				for(int y = 0; y < compare.Length; y++) {
					var c = compare [y];
					if(statement [i] == c) {
						j++;
						break;
					}
				}
			}
			
			string sub = statement.Substring(i, j - i);
			tokens.Add(sub);
			i = j;
			
			// find next start
			while(i < statement.Length && Char.IsWhiteSpace(statement, i)) {
				i++;
			}	
		}
		
		return tokens.ToArray();
	}

	void Expect(string expectedToken)
	{
		if(tp >= token.Length || token[tp] != expectedToken) {
			throw new Exception(string.Format("Expected '{0}'", expectedToken));
		}
		tp++;
	}
	
	/// <summary>
	/// Parses one prefix operand, then folds in binary and postfix operators while each one binds
	/// tighter than pcd. An operator at or below pcd is left for the caller, which makes operators
	/// left-associative. For 1 - 2 - 3, the right side of the first '-' is parsed at AddSub and
	/// stops at the second '-', giving 1 - 2. The outer loop then adds - 3.
	/// </summary>
	AstNode ParseExpression(Precedence pcd)
	{
		// A terminator here means an empty operand, as in () or f(1,).
		if(tp >= token.Length || token[tp] == ")" || token[tp] == "}" || token[tp] == "," || token[tp] == ";") {
			throw new Exception("Unexpected terminator (mismatched braces?)");
		}
		
		AstNode node = null;
		
		// grouping
		if(token[tp] == "(") {
			tp++;
			node = ParseExpression(Precedence.None);
			if(token[tp] != ")") {
				throw new Exception("Mismatched brackets");
			}
			tp++;
		} else if(token[tp][0] == '"') {
			// Strips the quotes that Tokenize kept.
			node = AstNode.String(token[tp].Substring(1, token[tp].Length-2));
			tp++;
		} else if(token[tp] == "{") {
			node = ParseObjectExpression();
		} else if(token[tp] == "[") {
			node = ParseArrayExpression();
		} else if(Char.IsLetter(token[tp], 0)) {
			
			if(token[tp] == "true") {
				node = AstNode.Bool(true);
			} else if(token[tp] == "false") {
				node = AstNode.Bool(false);
			} else if(token[tp] == "null") {
				node = AstNode.Simple(Op.NOP);
				node.resultType = ValueType.Var;
			} else if(TryParseIntrinsic(out node)) {
				// ignore, node already defined
				tp--;
			} else {
				Symbol sym;
					// An identifier must already be declared when it is parsed, so using a name
					// before its declaration throws.
					if(!scope.symbols.TryGetValue(token[tp], out sym)) {
					throw new Exception("Reference error: " + token[tp] + " is not defined");
				}
				node = AstNode.SymbolRef(sym.type, sym.name);
			}
				
			tp++;
		} else if(char.IsDigit(token[tp], 0)) {
			// A literal is Float only if its token contains '.', so 2 is Int and 2.0 is Float.
			if(token[tp].Contains(".")) {
				node = AstNode.Float(Single.Parse(token[tp]));
			} else {
				node = AstNode.Int(Int32.Parse(token[tp]));
			}
			tp++;
		} else if(token[tp] == "!") {
			tp++;
			// The operand is parsed at Prefix, the tightest level, so in !a == b only a is
			// negated.
			var rhs = ParseExpression(Precedence.Prefix);
			if(rhs.resultType != ValueType.Bool) {
				throw new Exception("'!' operator used on " + rhs.resultType);
			}
			node = AstNode.Unary(ValueType.Bool, Op.B_NOT, rhs);
		} else if(token[tp] == "-") {
			tp++;
			var rhs = ParseExpression(Precedence.Prefix);
			if(rhs.resultType != ValueType.Int && rhs.resultType != ValueType.Float) {
				throw new Exception("'-' operator used on " + rhs.resultType);
			}
			var op = rhs.resultType == ValueType.Int ? Op.I_NEG : Op.F_NEG;
			node = AstNode.Unary(rhs.resultType, op, rhs);
		} else {
			throw new Exception("Unexpected token: " + token[tp]);
		}
		
		while(true) {
			// Any closing token ends the expression, and the enclosing construct consumes it.
			if(tp >= token.Length || token[tp] == ")" || token[tp] == "}" || token[tp] == "]" || token[tp] == "," || token[tp] == ";") {
				return node;
			}
			var op = Op.NOP;
			bool exprNot = false;
			Precedence opPcd = Parser.Precedence.None;
			ValueType resultType = ValueType.Void;
			// BINARY OPERATORS 
			if(token[tp] == "&") {  // AND
				op = Op.B_AND;
				opPcd = Precedence.And;
				resultType = ValueType.Bool;
			} else if(token[tp] == "|") { // OR
				op = Op.B_OR;
				opPcd = Precedence.Or;
				resultType = ValueType.Bool;
			} else if(token[tp] == "^") { // XOR;
				op = Op.B_XOR;
				opPcd = Precedence.Or;
				resultType = ValueType.Bool;
			} else if(token[tp] == "as") {
				// Conversion is postfix. The inner call for b in a + b as float stops here, so the
				// whole sum is converted.
				if(Precedence.Comparison <= pcd) {
					break;
				}
				tp++;
				var kind = TryParseType();
				// -1 means there is no type keyword and 0 is void, so both are rejected. The list
				// index is cast straight to ValueType.
				if(kind <= 0) {
					throw new Exception("Bad type for conversion: " + token[tp]);
				}
				tp++;
				resultType = (ValueType)kind;
				node = AstNode.Unary(resultType, Op.AST_AS, node);
				continue; 
			} else if(token[tp].Length == 2 && token[tp][1] == '=') { // EQUALITY
				// The op is chosen from the left operand's type. Any type other than String, Bool
				// or Int gets the float form.
				if(token[tp][0] == '=') { // EQUALS
					op = 	node.resultType == ValueType.String ? Op.S_EQ 
						: 	node.resultType == ValueType.Bool ? Op.B_EQ
						: 	node.resultType == ValueType.Int ? Op.I_EQ
						: 	Op.F_EQ;
					opPcd = Precedence.Equality;
				} else if(token[tp][0] == '!') { // NOT EQUALS
					op = 	node.resultType == ValueType.String ? Op.S_EQ 
						: 	node.resultType == ValueType.Bool ? Op.B_EQ
						: 	node.resultType == ValueType.Int ? Op.I_EQ
						: 	Op.F_EQ;
					exprNot = true;
					opPcd = Precedence.Equality;
				} else if(token[tp][0] == '<') { // LTEQ
					if(node.resultType != ValueType.Int && node.resultType != ValueType.Float) {
						throw new Exception("Bad LHS type for operator: " + token[tp]);
					}
					op = node.resultType == ValueType.Int ? Op.I_GT : Op.F_GT;
					exprNot = true;
					opPcd = Precedence.Comparison;
				} else if(token[tp][0] == '>') { // GTEQ
					if(node.resultType != ValueType.Int && node.resultType != ValueType.Float) {
						throw new Exception("Bad LHS type for operator: " + token[tp]);
					}
					op = node.resultType == ValueType.Int ? Op.I_LT : Op.F_LT;
					exprNot = true;
					opPcd = Precedence.Comparison;
				} else {
					throw new Exception("Unexpected token: " + token[tp]);
				}
				resultType = ValueType.Bool;
			} else if(token[tp].Length == 1) {
				// Assignment returns as soon as its right side is parsed, without a precedence
				// check. So a = b = c nests as a = (b = c), and the result is Void.
				if(token[tp][0] == '=') {
					op = Op.V_STORE;
					opPcd = Precedence.Assignment;
					resultType = ValueType.Void;
					tp++;
					var rhs = ParseExpression(opPcd);
					return AstNode.Binary(resultType, op, node, rhs);
				} else if(token[tp][0] == '(') {
					node = ParseCallExpression(node);
					continue;
				} else if(token[tp][0] == '[') {
					node = ParseElementExpression(node);
					continue;
				} else if(token[tp][0] == '.') {
					node = ParseMemberExpression(node);
					continue;
				} else if(token[tp][0] == '<') { // LT
					if(node.resultType != ValueType.Int && node.resultType != ValueType.Float) {
						throw new Exception("Bad LHS type for operator: " + token[tp]);
					}
					op = node.resultType == ValueType.Int ? Op.I_LT : Op.F_LT;
					opPcd = Precedence.Comparison;
					resultType = ValueType.Bool;
				} else if(token[tp][0] == '>') { // GT
					if(node.resultType != ValueType.Int && node.resultType != ValueType.Float) {
						throw new Exception("Bad LHS type for operator: " + token[tp]);
					}
					op = node.resultType == ValueType.Int ? Op.I_GT : Op.F_GT;
					opPcd = Precedence.Comparison;
					resultType = ValueType.Bool;
				} else if(token[tp][0] == '*') { // MULTIPLY
					if(node.resultType != ValueType.Int && node.resultType != ValueType.Float) {
						throw new Exception("Bad LHS type for operator: " + token[tp]);
					}
					op = node.resultType == ValueType.Int ? Op.I_MUL : Op.F_MUL;
					opPcd = Precedence.MulDiv;
					resultType  = node.resultType;
				} else if(token[tp][0] == '/') { // DIVIDE
					if(node.resultType != ValueType.Int && node.resultType != ValueType.Float) {
						throw new Exception("Bad LHS type for operator: " + token[tp]);
					}
					op = node.resultType == ValueType.Int ? Op.I_DIV : Op.F_DIV;
					opPcd = Precedence.MulDiv;
					resultType  = node.resultType;
				} else if(token[tp][0] == '+') { // ADD
					// Only '+' accepts String, and it gives S_ADD.
					if(node.resultType != ValueType.Int && node.resultType != ValueType.Float && node.resultType != ValueType.String) {
						throw new Exception("Bad LHS type for operator: " + token[tp]);
					}
					op = node.resultType == ValueType.String ? Op.S_ADD : node.resultType == ValueType.Int ? Op.I_ADD : Op.F_ADD;
					opPcd = Precedence.AddSub;
					resultType  = node.resultType;
				} else if(token[tp][0] == '-') { // SUBTRACT
					if(node.resultType != ValueType.Int && node.resultType != ValueType.Float) {
						throw new Exception("Bad LHS type for operator: " + token[tp]);
					}
					op = node.resultType == ValueType.Int ? Op.I_SUB : Op.F_SUB;
					opPcd = Precedence.AddSub;
					resultType = node.resultType;
				} else {
					throw new Exception("Unexpected token: " + token[tp]);
				}
			} else {
				throw new Exception("Unexpected token: " + token[tp]);
			}
			
			// Leaves the operator unconsumed for an outer call that has a lower pcd.
			if(opPcd <= pcd) {
				break;
			}
			
			var opToken = token[tp];
			tp++;
			
			var rightNode = ParseExpression(opPcd);
			// There is no implicit conversion, so 1 + 2.0 throws, while 1 as float + 2.0 passes.
			if(node.resultType != rightNode.resultType) {
				throw new Exception(string.Format("Mismatched types to operator: {0} {1} {2}", node.resultType, opToken, rightNode.resultType));
			}
			
			node = AstNode.Binary(resultType, op, node, rightNode);
			if(exprNot) {
				node = AstNode.Unary(ValueType.Bool, Op.B_NOT, node);
			}
		}
		
		return node;
	}
	
	/// <summary>
	/// Builds an O_NEW node whose sub alternates key and value, and every key becomes a String
	/// node. For example, {a: 1, "b": x} gives a, 1, b, x. An empty object leaves sub unassigned,
	/// and a comma must be followed by another property.
	/// </summary>
	AstNode ParseObjectExpression()
	{
		var node = new AstNode();
		node.op = Op.O_NEW;
		node.resultType = ValueType.Object;
		Expect("{");

		if(token[tp] != "}") {
			var subNodes = new List<AstNode>();
			while(true) {
				if(token[tp][0] == '"') {
					subNodes.Add(AstNode.String(token[tp].Substring(1, token[tp].Length-2)));
				} else if(Char.IsLetter(token[tp], 0)) {
					subNodes.Add(AstNode.String(token[tp]));
				} else {
					throw new Exception("Expected property name.");
				}
				tp++;
				Expect(":");
				subNodes.Add(ParseExpression(Precedence.None));

				if(token[tp] != ",") {
					break;
				}
				tp++;
			}
			node.sub = subNodes.ToArray();
		}

		Expect("}");
		return node;
	}
	
	/// <summary>
	/// Builds an A_NEW node with one sub per element in source order. An empty literal leaves sub
	/// unassigned, and a trailing comma throws.
	/// </summary>
	AstNode ParseArrayExpression()
	{
		var node = new AstNode();
		node.op = Op.A_NEW;
		node.resultType = ValueType.Array;
		
		Expect("[");
		if(token[tp] != "]") {
			var elements = new List<AstNode>();
			while(true) {
				elements.Add(ParseExpression(Precedence.None));
				if(token[tp] != ",") {
					break;
				}
				tp++;
			}
			node.sub = elements.ToArray();
		}
		Expect("]");
		return node;
	}
	
	/// <summary>
	/// Entered with tp on '('. sub[0] holds the callee symbol, and the arguments follow in order.
	/// No result type is set on the CALL node.
	/// </summary>
	AstNode ParseCallExpression(AstNode lhs)
	{
		tp++; // skip past '('
		if(lhs.op != Op.AST_SYMBOL) {
			throw new Exception("Can only (currently) invoke function symbols.");
		}

		var subNodes = new List<AstNode>();
		subNodes.Add(lhs);	// push first sub node as the function symbol
		while(token[tp] != ")") {
			subNodes.Add(ParseExpression(Precedence.None));
			if(token[tp] != ",") {
				break;
			}
			tp++;
		}
		Expect(")");

		var node = new AstNode();
		node.op = Op.CALL;
		node.sub = subNodes.ToArray();

		return node;
	}
	
	AstNode ParseElementExpression(AstNode lhs)
	{
		Expect("[");
		
		// Grouping is the loosest operator level, so the index may be a full expression,
		// comparisons and 'as' included.
		var rhs = ParseExpression(Precedence.Grouping);
		
		Expect("]");
		return AstNode.Binary(ValueType.Var, Op.AST_ELEMENT, lhs, rhs);
	}
	
	AstNode ParseMemberExpression(AstNode lhs)
	{
		Expect("."); // skip past '.'
		
		var ident = token[tp++];
		if(!Char.IsLetter(ident, 0)) {
			throw new Exception("Expected an identifier");
		}
		// The member name is stored as a String node on the right side. The result is typed Var.
		var rhs = AstNode.String(ident);
		return AstNode.Binary(ValueType.Var, Op.AST_MEMBER, lhs, rhs);
	}

	/// <summary>
	/// Parses the built-in calls by name, through their closing ')'. For any other token it returns
	/// false without moving tp. JsonParse needs a String and yields Var. JsonStringify wraps a
	/// non-Var argument in AST_AS to Var and yields String.
	/// </summary>
	bool TryParseIntrinsic(out AstNode node)
	{
		switch(token[tp]) {
		case "JsonParse":
			{
				tp++; // skip past
				Expect("(");
				node = AstNode.Unary(ValueType.Var, Op.S_PARSE_JSON, ParseExpression(Precedence.None));
				node.lhs.ExpectResult(ValueType.String);
				Expect(")");
			}
			return true;
		case "JsonStringify":
			{
				tp++; // skip past
				Expect("(");
				var lhs = ParseExpression(Precedence.None);
				if(lhs.resultType != ValueType.Var) { // implicitly try convert toObject to var
					lhs = AstNode.Unary(ValueType.Var, Op.AST_AS, lhs);
				}
				node = AstNode.Unary(ValueType.String, Op.V_TO_JSON, lhs);
				node.lhs.ExpectResult(ValueType.Var);
				Expect(")");
			}
			return true;
		}
		
		node = null;
		return false;
	}
	
	/// <summary>
	/// Entered on 'if'. The else branch is optional and stays null when absent.
	/// </summary>
	AstNode ParseIfStatement()
	{
		tp++;
		Expect("(");
		var condition = ParseExpression(Precedence.None);
		Expect(")");
		var thenNode = ParseStatement();
		AstNode elseNode = null;
		if(tp < token.Length && token[tp] == "else") {
			tp++;
			elseNode = ParseStatement();
		}
		return AstNode.Ternary(ValueType.Void, Op.IF, condition, thenNode, elseNode);
	}
	
	/// <summary>
	/// Any of the three header clauses may be empty and is then stored as null. sub holds init,
	/// condition, increment and body in that order.
	/// </summary>
	AstNode ParseForStatement()
	{
		AstNode init = null;
		AstNode condition = null;
		AstNode increment = null;
		
		tp++;
		Expect("(");
		if(token[tp] != ";") {
			init = ParseExpression(Precedence.None);
		}
		Expect(";");
		if(token[tp] != ";") {
			condition = ParseExpression(Precedence.None);
		}
		Expect(";");
		if(token[tp] != ")") {
			increment = ParseExpression(Precedence.None);
		}
		Expect(")");
		AstNode bodyNode = ParseStatement();

		var node = new AstNode();
		node.op = Op.AST_FOR;
		node.sub = new AstNode[] {init, condition, increment, bodyNode};
		return node;
	}
	
	AstNode ParseBlockStatement()
	{
		Expect("{");
		var node = ParseStatementList();
		Expect("}");
		return node;
	}
	
	/// <summary>
	/// Entered on the type keyword. The arguments become symbols in a fresh Scope used for the
	/// body. The function is registered in the outer scope only after its body is parsed, and then
	/// the outer scope is restored.
	/// </summary>
	void ParseFunctionStatement(int returnType)
	{
		tp++;

		var name = token[tp++];
		var argList = new List<ValueType>();
		var save = scope;
		scope = new Scope();
		Expect("(");
		while(token[tp] != ")") {
			var kind = ParseType();
			var argName = token[tp++];
			scope.NewSymbol(kind, argName, null);
			argList.Add(kind);
			if(token[tp] != ",") break;
			tp++;
		}
		Expect(")");
		var bodyNode = ParseBlockStatement();
		
		var func = new Function {
			name = name,
			resultType = (ValueType)returnType,
			arguments = argList.ToArray()
		};
		save.NewFunction(func, scope, bodyNode);
		scope = save;
	}
	
	/// <summary>
	/// Declares a function signature with no body: a return type, a name and argument types without
	/// names.
	/// </summary>
	void ParseImportStatement()
	{
		tp++;
		var type = ParseType();
		var name = token[tp++];
		
		var argList = new List<ValueType>();
		Expect("(");
		while(token[tp] != ")") {
			var kind = ParseType();
			argList.Add(kind);
			if(token[tp] != ",") break;
			tp++;
		}
		Expect(")");
			
		var func = new Function {
			name = name,
			resultType = type,
			arguments = argList.ToArray()
		};
		// Counts arguments by type: a type with list index k is counted in slot k-1, so (int, int)
		// counts 2 in int's slot.
		func.localCounts = new int[7];
		foreach(var a in argList) {
			func.localCounts[(int)a - 1]++;
		}
		scope.NewFunction(func, null, null);
	}
	
	ValueType ParseType()
	{
		var kind = TryParseType();
		if(kind < 0) {
			throw new Exception("Expected type, got: " + token[tp]);
		}
		tp++;
		return (ValueType)kind;
	}
	
	/// <summary>
	/// Returns the current token's index in the type list, or -1 if it is not a type keyword. It
	/// never moves tp.
	/// </summary>
	int TryParseType()
	{
		string[] types = {"void", "bool", "int", "float", "string", "object", "array", "var"};
		int idx = Array.FindIndex(types, tok => tok == token[tp]);
		return idx;
	}
	
	AstNode ParseStatement()
	{
		if(tp >= token.Length) {
			throw new Exception("unexpected end of file");
		}
		
		AstNode node = null;
		
		var kind = TryParseType();
		if(kind >= 0) {
			// The token two ahead tells a function (int f() apart from a variable (int x). A
			// function adds no node and needs no ';'.
			if(token[tp+2] == "(") { // declaring a function
				ParseFunctionStatement(kind);
				return null;
			} else { // variable declaration
				if(kind == (int)ValueType.Void) {
					throw new Exception("can't use 'void' as a variable type");
				}
				// The name is declared before its initializer is parsed.
				var name = token[++tp];
				scope.NewSymbol((ValueType)kind, name, null);
				// With an initializer, tp stays on the name so that ParseExpression reads name =
				// expr as a V_STORE. Without one, no node is produced.
				if(token[tp+1] == "=") {
					node = ParseExpression(Precedence.None);
				} else { // variable declaration
					++tp;
				}
			}
		} else if(token[tp] == "const") {
			tp++;
			var name = token[tp++];
			Expect("=");
			var constNode = ParseExpression(Precedence.None);
			// The constant is accepted only if Optimize leaves its op as NOP. That node is kept as
			// the symbol's value, and no statement node is emitted.
			constNode.Optimize(scope);
			if(constNode.op != Op.NOP) {
				throw new Exception("couldn't statically evaluate constant value for " + name);
			}
			scope.NewSymbol(constNode.resultType, name, constNode);
		} else if(token[tp] == "import") {
			ParseImportStatement();
		} else if(token[tp] == "return") {
			tp++;
			// An expression is required, so a bare return; throws.
			node = ParseExpression(Precedence.None);
			node = AstNode.Unary(ValueType.Void, Op.RETURN, node);
		} else if(token[tp] == "{") {
			// Blocks, if and for return directly because they do not end with ';'.
			return ParseBlockStatement();
		} else if(token[tp] == "if") { 
			return ParseIfStatement();
		} else if(token[tp] == "for") {
			return ParseForStatement();
		} else if(token[tp] == "break") {
			tp++;
			node = AstNode.Simple(Op.AST_BREAK);
		} else if(token[tp] == "continue") {
			tp++;
			node = AstNode.Simple(Op.AST_CONTINUE);
		} else { // treat as expression node
			node = ParseExpression(Precedence.None);
		}
		
		Expect(";");
		return node;
	}
	
	public AstNode ParseStatementList()
	{
		var nodes = new List<AstNode>();
		// Stops before a '}' and leaves it for ParseBlockStatement. Null results from declarations
		// are dropped.
		while(tp < token.Length && token[tp] != "}") {
			var node = ParseStatement();
			if(node != null) {
				nodes.Add(node);
			}
		}

		var blockNode = new AstNode();
		blockNode.op = Op.AST_BLOCK;
		blockNode.sub = nodes.ToArray();
		return blockNode;
	}
}
}
