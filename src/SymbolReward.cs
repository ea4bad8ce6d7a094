/// <summary>
/// One reward a heart machine symbol converts into, as the server's symbol_conversion lists it.
/// </summary>
public class SymbolReward
{
    public string type;
    public string currency_name;
    public int amount;
}
