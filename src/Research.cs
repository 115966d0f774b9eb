/*
 * Pairs one of the player's ancient entities with a mob entry and saves both to JSON by id: m_id
 * for the mob, a_id for the ancient.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class Research
{
	public EntityData Mob;
	public EntityBase Ancient;

	public Research(EntityBase ancient, EntityData mob)
	{
		this.Ancient = ancient;
		this.Mob = mob;
	}

	public Research(Player player, JsonObject _data)
	{
		// Missing keys default to -1 and 0 before the lookup in the entity database and in the
		// player's entities.
		var mobId = JSONHelper.Get<int>(_data, "m_id", -1);
		var ancientID = JSONHelper.Get<ushort>(_data, "a_id", 0);
		this.Mob = EntityDatabase.instance[mobId];
		this.Ancient = player.Entities.GetEntityByID(ancientID);
	}


	public JsonObject Serialize()
	{
		var data = new JsonObject();
		data["m_id"] = Mob.id;
		data["a_id"] = Ancient.ID;

		return data;
	}
}
