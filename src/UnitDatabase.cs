/// <summary>
/// Unit database: a linear lookup by id that returns null when absent, with every category named
/// Main.
/// </summary>
public class UnitDatabase : Database
{
    public UnitData this[int id]
    {
        get { return entries.Find(e => e.id == id) as UnitData; }
    }
    public static UnitDatabase instance
    {
        get { return DataManager.units; }
    }

	public override string GetCategory(byte _index)
	{
		return "Main";
	}
}
