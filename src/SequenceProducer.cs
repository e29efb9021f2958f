/*
 * Expands a grammar lazily into a stream of terminal symbols using a stack of production contexts,
 * one per rule being expanded. Each context walks its chosen production, emitting each symbol a
 * random count between its range's min and max. A non-terminal pushes a new context with a freshly
 * chosen production and its mode bits OR'd with the parent's; a terminal is returned with the
 * current mode. Null marks the end of the sequence.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProductionContext
{
    public SymbolRange[] production;
    public int current;
    public int toProduce;
    public int produced;
    public int mode;

    public ProductionContext(SymbolRange[] prod, int mode)
    {
        this.production = prod;
        this.current = 0;
        this.produced = 0;
        this.toProduce = 0;
        this.mode = mode;
    }

    /// <summary>
    /// The count for a range is drawn when its first emission is due; Next's upper bound is
    /// exclusive, hence max + 1, so min 2 and max 4 yield 2, 3 or 4, and a count of 0 skips the
    /// symbol.
    /// </summary>
    public string GetNextSymbol(System.Random rng, out bool out_isTail)
    {
        while (current < production.Length)
        {
            if (produced == 0)
            {
                toProduce = rng.Next(production[current].min, production[current].max + 1);
            }
            if (produced >= toProduce)
            {
                current++;
                produced = 0;
            }
            else
            {
                produced++;
                // Tail means this is the last emission of the last range, letting the caller pop
                // this context before expanding the symbol.
                out_isTail = produced >= toProduce && !(current + 1 < production.Length);
                return production[current].symbol;
            }
        }
        out_isTail = true;
        return null;
    }
}

public class SequenceProducer
{
    private System.Random rng;
    private int state;
    private Stack<ProductionContext> contextStack;
    private GenerationRules rules;

    /// <summary>
    /// An axiom with no rule leaves the stack empty, so the first request returns null.
    /// </summary>
    public SequenceProducer(GenerationRules rules, string axiom, System.Random nrng = null, int state = 0)
    {
        if (null == nrng)
        {
            this.rng = new System.Random();
        }
        else
        {
            this.rng = nrng;
        }
        this.rules = rules;
        this.state = state;
        this.contextStack = new Stack<ProductionContext>();

        ProductionRule rootRule;
        if (rules.TryGetRule(axiom, out rootRule))
        {
            contextStack.Push(new ProductionContext(rootRule.GetProduction((float)rng.NextDouble(), this.state), rootRule.mode));
        }
    }

    /// <summary>
    /// Restarts from a new axiom and generator, keeping the rules and state.
    /// </summary>
    public void Reset(string axiom, System.Random nrng)
    {
        this.rng = nrng;
        this.contextStack.Clear();

        ProductionRule rootRule;
        if (rules.TryGetRule(axiom, out rootRule))
        {
            contextStack.Push(new ProductionContext(rootRule.GetProduction((float)rng.NextDouble(), state), rootRule.mode));
        }
    }

    public string GetNextSymbol()
    {
        int dummy;
        return GetNextSymbol(out dummy);
    }

    public string GetNextSymbol(out int mode)
    {
        while (true)
        {
            if (contextStack.Count == 0)
            {
                mode = 0;
                return null;
            }

            var curContext = contextStack.Peek();
            bool isTail;
            var nextSymbol = curContext.GetNextSymbol(rng, out isTail);

            // Popping a finished context before pushing its last symbol's expansion keeps chained
            // tail expansions from deepening the stack; a null symbol means the context had
            // nothing left.
            if (isTail)
            {
                contextStack.Pop();
                if (null == nextSymbol)
                {
                    continue;
                }
            }

            ProductionRule curRule;
            if (rules.TryGetRule(nextSymbol, out curRule))
            {
                // The child's mode carries the parent's bits plus the rule's own.
                contextStack.Push(new ProductionContext(curRule.GetProduction((float)rng.NextDouble(), state), curContext.mode | curRule.mode));
            }
            else
            {
                mode = curContext.mode;
                return nextSymbol;
            }
        }
    }
}
