/// <summary>
/// One symbol of a generation-rule production and how many times in a row it is produced: a
/// count drawn from min to max inclusive ("sym", "sym:n" or "sym:min-max").
/// </summary>
public struct SymbolRange
{
    public string symbol;
    public int min;
    public int max;
}
