/*
 * Parses a text grammar in which a rule line names a symbol, optionally followed by bracketed mode
 * labels, and the indented lines after it up to a blank line are its alternatives. An alternative
 * is picked either by weight (%n prefix) or as the first whose parenthesised logic condition holds
 * for a state bitmask. State and mode labels each get one bit, in order of first appearance.
 * FromResource hashes the resource text with MD5 and can instead parse older text from the Rules
 * resources that matches a requested hash. The parsed rules then answer queries for terminals,
 * axioms, reachable terminals and determinism.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public struct ConditionFlags
{
    public int requirements;
    public int exclusions;

    /// <summary>
    /// True when every requirement bit is set and no exclusion bit is: requirements 01 and
    /// exclusions 10 accept state 01 but reject 11.
    /// </summary>
    public bool SatisfiedBy(int state)
    {
        return (requirements == (requirements & state)) && 0 == (exclusions & state);
    }

    /// <summary>
    /// Sets the requirement bits and clears the exclusion bits, so a state of 10 becomes 01 under
    /// the same flags.
    /// </summary>
    public int Apply(int state)
    {
        return (state | requirements) & ~exclusions;
    }
}

public class ProductionRule
{
    private static SymbolRange[] emptyProduction = new SymbolRange[0];

    public string symbol;
    public float probabilityTotal;
    public float[] probabilities;
    public ConditionFlags[] conditions;
    public SymbolRange[][] productions;
    public int mode;

    /// <summary>
    /// Takes a value in [0,1) and a state bitmask; conditional rules ignore the value.
    /// </summary>
    public SymbolRange[] GetProduction(float value, int state)
    {
        value *= probabilityTotal;
        int i = 0;
        if (conditions != null)
        {
            // Returns the first alternative whose condition holds; the alternative after the last
            // conditional one, if any, serves as the default, otherwise the production is empty.
            while (i < conditions.Length)
            {
                if (conditions[i].SatisfiedBy(state))
                {
                    return productions[i];
                }
                ++i;
            }
            if (i < productions.Length)
            {
                return productions[i];
            }
            return emptyProduction;
        }
        // Walks the weights after scaling by their total: weights 2,1,1 and value 0.6 give 2.4,
        // which exceeds 2, leaving 0.4, so alternative 1 is chosen; the last alternative is the
        // fallback.
        while (i < probabilities.Length - 1 && probabilities[i] < value)
        {
            value -= probabilities[i++];
        }
        return productions[i];
    }
}

public class GenerationRules
{
    /// <summary>
    /// Built once on first use; maps the MD5 hash of each rules text asset to its text.
    /// </summary>
    private static Dictionary<string, string> oldRulesCache;

    private Dictionary<string, ProductionRule> rules;
    private Dictionary<string, int> states;
    private Dictionary<string, int> modes;

    public string hash;

    public static GenerationRules FromResource(string path, string hash = null)
    {
        string contents, hashFromContents;
        GetContentsAndHashOfFile(path, out contents, out hashFromContents);

        string cachedContents;
        // Only when a hash is given, the comparison with the current file's hash fails, and cached
        // text exists for it does the older text replace the current one, keeping the given hash.
        if (!string.IsNullOrEmpty(hash) && !DraranorString.Compare(hash, hashFromContents) && GetContentsOfCachedRules(out cachedContents, hash))
        {
            contents = cachedContents;
            hashFromContents = hash;
        }

        var result = new GenerationRules();
        result.Parse(contents, path);
        result.hash = hashFromContents;
        return result;
    }

    private static void LoadRulesCache()
    {
        if (ReferenceEquals(null, oldRulesCache))
        {
            var path = Global.ResourceRoot + "/Rules";
            var allRules = Resources.LoadAll<TextAsset>(path);
            oldRulesCache = new Dictionary<string, string>(allRules.Length);

            foreach(var r in allRules)
            {
                var thisHash = GetHashFromText(r.text);
                // Texts with identical content hash alike; the first one loaded is kept.
                if (oldRulesCache.ContainsKey(thisHash))
                {
                    continue;
                }
                oldRulesCache.Add(thisHash, r.text);
            }
        }
    }

    public static void GetContentsAndHashOfFile(string path, out string contents, out string hash)
    {
        var rulesAsset = Resources.Load<TextAsset>(path);
        contents = rulesAsset.text;
        hash = GetHashFromText(contents);
    }

    public static bool GetContentsOfCachedRules(out string contents, string hash)
    {
        LoadRulesCache();
        if (oldRulesCache.TryGetValue(hash, out contents))
        {
            return true;
        }
        contents = null;
        return false;
    }

    /// <summary>
    /// Produces 32 lowercase hex characters from the MD5 of the UTF-8 bytes.
    /// </summary>
    private static string GetHashFromText(string fileContents)
    {
        using (MD5 md5 = MD5.Create())
        {
            var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(fileContents));
            var sb = new StringBuilder();

            for (int i = 0; i < hash.Length; ++i)
            {
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Hands each new label the next bit (1, 2, 4, ...) and returns the existing bit for a repeat
    /// label; an int gives distinct bits to at most 32 labels.
    /// </summary>
    private int CreateLogicState(string label)
    {
        if (null == states)
        {
            states = new Dictionary<string, int>();
        }
        else if (states.ContainsKey(label))
        {
            return states[label];
        }

        int result = (1 << states.Count);
        states.Add(label, result);

        return result;
    }

    /// <summary>
    /// Builds a state mask from labels; labels never seen in the rules are ignored, and a grammar
    /// without conditions always yields 0.
    /// </summary>
    public int GetLogicState(string[] flags)
    {
        if (null == states)
        {
            return 0;
        }

        int result = 0;
        foreach (var flag in flags)
        {
            int rflag;
            if (states.TryGetValue(flag, out rflag))
            {
                result |= rflag;
            }
        }
        return result;
    }

    /// <summary>
    /// Reads a condition from the start of the token array up to the token ending in ')', stripping
    /// parentheses and '!' in place. For "(wet !cold) A" it requires wet, excludes cold, and
    /// returns 2, the number of tokens consumed.
    /// </summary>
    private int ParseLogic(string[] symbols ,out ConditionFlags condition)
    {
        condition.requirements = 0;
        condition.exclusions = 0;

        int index = 0;
        int offset = 0;

        if (symbols[index][offset] == '(')
        {
            offset++;
        }

        bool end = false;
        do
        {
            int endIndex = symbols[index].Length;
            bool exclude = false;
            if (symbols[index][endIndex-1] == ')')
            {
                end = true;
                endIndex--;
            }
            if (symbols[index][offset] == '!')
            {
                exclude = true;
                offset++;
            }

            if (((offset > 0) || (endIndex < symbols[index].Length)))
            {
                symbols[index] = symbols[index].Substring(offset, endIndex - offset);
            }
            // A token reduced to nothing, such as "()", adds no label.
            if (endIndex - offset > 0)
            {
                var state = CreateLogicState(symbols[index]);
                if (!exclude)
                {
                    condition.requirements |= state;
                }
                else
                {
                    condition.exclusions |= state;
                }
            }

            index++;
            offset = 0;
        } while (!end);

        return index;
    }

    /// <summary>
    /// Assigns mode bits in the same first-seen order as the logic states, but from a separate
    /// table.
    /// </summary>
    private int CreateModeFlag(string label)
    {
        if (null == modes)
        {
            modes = new Dictionary<string, int>();
        }
        else if (modes.ContainsKey(label))
        {
            return modes[label];
        }

        int result = (1 << modes.Count);
        modes.Add(label, result);

        return result;
    }

    /// <summary>
    /// A leading '!' puts a mode in the exclusions; labels not defined by any rule header are
    /// ignored.
    /// </summary>
    public ConditionFlags GetModeFlags(string[] flags)
    {
        ConditionFlags result;
        result.requirements = 0;
        result.exclusions = 0;
        for (int i = 0; i < flags.Length; ++i)
        {
            var flag = flags[i];
            bool exclude = false;
            if (flag[0] == '!')
            {
                flag = flag.Substring(1);
                exclude = true;
            }

            int rflag;
            if (modes.TryGetValue(flag, out rflag))
            {
                if (exclude)
                {
                    result.exclusions |= rflag;
                }
                else
                {
                    result.requirements |= rflag;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Reads the bracketed mode list starting at startIndex, accepting brackets attached or
    /// standalone: "[big old]" and "[ big old ]" both yield the bits for big and old, and the
    /// bit-OR is returned.
    /// </summary>
    private int ParseModeSetFlags(string[] symbols, int startIndex)
    {
        int result = 0;
        var sI = startIndex;
        if (symbols[sI].Length > 1)
        {
            symbols[sI] = symbols[sI].Substring(1);
        }
        else
        {
            sI++;
        }

        var eI = sI;
        while (true)
        {
            if (symbols[eI][symbols[eI].Length - 1] == ']')
            {
                if (symbols[eI].Length == 1)
                {
                    eI--;
                }
                else
                {
                    symbols[eI] = symbols[eI].Substring(0, symbols[eI].Length - 1);
                }
                break;
            }
            eI++;
        }
        for (int i = sI; i <= eI; ++i)
        {
            result |= CreateModeFlag(symbols[i]);
        }
        return result;
    }

    /// <summary>
    /// Each header line starts a rule, and the lines after it are its alternatives until a blank
    /// line; the outer loop then reads the next header.
    /// </summary>
    public void Parse(string input, string fileName)
    {
        var parsedRules = new List<ProductionRule>();
        var reader = new System.IO.StringReader(input);
        int lineNum = 0;

        for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
        {
            lineNum++;
            if (line.Length == 0 || line[0] == '#')
            {
                // Comment or empty, skip line
                continue;
            }

            var rule = new ProductionRule();
            // Tokens are split on single spaces, so repeated spaces would yield empty tokens.
            var parsedStrings = line.Trim().Split(' ');
            rule.symbol = parsedStrings[0];
            if (parsedStrings.Length > 1)
            {
                rule.mode = ParseModeSetFlags(parsedStrings, 1);
            }

            var parsedSymbols = new List<SymbolRange[]>();
            var parsedProbZ = new List<float>();
            var parsedConditions = new List<ConditionFlags>();
            for (line = reader.ReadLine(), lineNum++;
                !string.IsNullOrEmpty(line);
                line = reader.ReadLine(), lineNum++)
            {
                var offset = 0;
                // One leading tab is allowed before a '#' comment marker.
                if (line[0] == '\t')
                {
                    offset++;
                }
                if (line[offset] == '#')
                {
                    // Comment, skip line
                    continue;
                }

                {
                    float probability = 1;
                    ConditionFlags newCondition;
                    parsedStrings = line.Trim().Split(' ');
                    int i = 0;
                    // An alternative has either a %weight prefix or a condition prefix, never
                    // both; without a weight it counts as 1.
                    if (parsedStrings[i][0] == '%')
                    {
                        probability = float.Parse(parsedStrings[i++].Substring(1));
                    }
                    else if (parsedStrings[i][0] == '(')
                    {
                        newCondition = new ConditionFlags();
                        i += ParseLogic(parsedStrings, out newCondition);
                        // Conditions are inserted at the index of the alternative they guard, so
                        // conditional alternatives must come before any unconditioned default
                        // line.
                        parsedConditions.Insert(parsedSymbols.Count, newCondition);
                    }

                    var prodSymbols = new SymbolRange[parsedStrings.Length - i];
                    for (int j = 0; j < prodSymbols.Length; ++j)
                    {
                        int stringIndex = i + j;
                        prodSymbols[j].min = 1;
                        prodSymbols[j].max = 1;
                        prodSymbols[j].symbol = parsedStrings[stringIndex];
                        int parseIndex = parsedStrings[stringIndex].IndexOf(':');
                        // "Leaf:3" produces exactly 3 Leaf, "Leaf:2-4" between 2 and 4, and a bare
                        // "Leaf" exactly 1.
                        if (parseIndex > 0)
                        {
                            prodSymbols[j].symbol = parsedStrings[stringIndex].Substring(0, parseIndex);
                            var dashIndex = parsedStrings[stringIndex].IndexOf('-', parseIndex);
                            if (dashIndex < 0)
                            {
                                prodSymbols[j].min = prodSymbols[j].max
                                    = int.Parse(parsedStrings[stringIndex].Substring(parseIndex + 1));
                            }
                            else
                            {
                                prodSymbols[j].min = int.Parse(
                                    parsedStrings[stringIndex].Substring(parseIndex + 1, dashIndex - parseIndex - 1)
                                    );
                                prodSymbols[j].max = int.Parse(
                                    parsedStrings[stringIndex].Substring(dashIndex + 1)
                                    );
                            }
                        }
                    }
                    parsedSymbols.Add(prodSymbols);
                    parsedProbZ.Add(probability);
                }
            }
            rule.productions = parsedSymbols.ToArray();
            // A rule with any condition is selected only by conditions and keeps no probabilities;
            // otherwise the weights and their sum drive GetProduction.
            if (parsedConditions.Count > 0)
            {
                rule.conditions = parsedConditions.ToArray();
            }
            else
            {
                rule.probabilities = parsedProbZ.ToArray();
                rule.probabilityTotal = 0;
                foreach (var p in rule.probabilities)
                {
                    var fp = (float)p;
                    rule.probabilityTotal += fp;
                }
            }
            parsedRules.Add(rule);
        }

        rules = new Dictionary<string, ProductionRule>(parsedRules.Count);
        foreach (var rule in parsedRules)
        {
            // A symbol defined twice makes Add throw.
            rules.Add(rule.symbol, rule);
        }
    }

    public bool TryGetRule(string symbol, out ProductionRule rule)
    {
        return rules.TryGetValue(symbol, out rule);

    }

    /// <summary>
    /// Terminals are symbols that appear in some production but have no rule of their own.
    /// </summary>
    public HashSet<string> GetTerminalSymbolsSet()
    {
        var result = new HashSet<string>();
        foreach (var r in rules)
        {
            foreach (var pd in r.Value.productions)
            {
                foreach (var p in pd)
                {
                    if (!rules.ContainsKey(p.symbol))
                    {
                        result.Add(p.symbol);
                    }
                }
            }
        }
        return result;
    }

    public string[] GetTerminalSymbols()
    {
        var set = GetTerminalSymbolsSet();
        var result = new string[set.Count];
        set.CopyTo(result);
        return result;
    }

    public string[] GetReachableTerminals(string[] axioms, int state = 0)
    {
        var working = GetReachableTerminalSet(axioms, state);
        var result = new string[working.Count];
        working.CopyTo(result);
        return result;
    }

    /// <summary>
    /// Depth-first from each axiom; ruleSet marks rules already expanded, so shared or cyclic rules
    /// are visited once.
    /// </summary>
    public HashSet<string> GetReachableTerminalSet(string[] axioms, int state = 0)
    {
        var terminalSet = new HashSet<string>();
        var ruleSet = new HashSet<string>();
        foreach (var axiom in axioms)
        {
            ProcessReachability(axiom, state, ruleSet, terminalSet);
        }
        return terminalSet;
    }

    private void ProcessReachability(string symbol, int state, HashSet<string> ruleSet, HashSet<string> terminalSet)
    {
        if (ruleSet.Contains(symbol))
        {
            return;
        }

        ProductionRule thisRule;
        if (!TryGetRule(symbol, out thisRule))
        {
            terminalSet.Add(symbol);
            return;
        }
        ruleSet.Add(symbol);

        // Conditional rules follow only the alternative the given state selects; weighted rules
        // follow every alternative, since any may be drawn.
        if (thisRule.conditions != null)
        {
            var production = thisRule.GetProduction(0, state);
            foreach (var p in production)
            {
                ProcessReachability(p.symbol, state, ruleSet, terminalSet);
            }
        }
        else
        {
            foreach (var pl in thisRule.productions)
            {
                foreach (var p in pl)
                {
                    ProcessReachability(p.symbol, state, ruleSet, terminalSet);
                }
            }
        }
    }

    /// <summary>
    /// Axioms are rule symbols never referenced by any production.
    /// </summary>
    public HashSet<string> GetAxiomSymbolsSet()
    {
        var result = new HashSet<string>(rules.Keys);
        foreach (var pair in rules)
        {
            foreach (var pl in pair.Value.productions)
            {
                foreach (var p in pl)
                {
                    if (result.Contains(p.symbol))
                    {
                        result.Remove(p.symbol);
                    }
                }
            }
        }
        return result;
    }

    public HashSet<string> GetRuleSymbolsSet()
    {
        var result = new HashSet<string>(rules.Keys);
        return result;
    }

    public string[] GetAxiomSymbols()
    {
        var set = GetAxiomSymbolsSet();
        var result = new string[set.Count];
        set.CopyTo(result);
        return result;
    }

    /// <summary>
    /// False once any reachable rule has more than one weighted alternative; conditional rules hold
    /// no probabilities and are judged only by what they reference.
    /// </summary>
    public bool RuleIsDeterministic(string symbol)
    {
        ProductionRule thisRule;
        if (!TryGetRule(symbol, out thisRule))
        {
            return true;
        }

        if (thisRule.probabilities != null && thisRule.probabilities.Length > 1)
        {
            return false;
        }

        foreach (var pl in thisRule.productions)
        {
            foreach (var p in pl)
            {
                if (!RuleIsDeterministic(p.symbol))
                {
                    return false;
                }
            }
        }
        
        return true;
    }
}
