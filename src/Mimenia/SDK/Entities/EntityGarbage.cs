/*
 * Non-draggable collectable whose idle and harvest animations are named by remaining lives;
 * default instances save only id and lives.
 */
namespace Mimenia.SDK.Entities
{
	public class EntityGarbage : EntityCollectable
	{
		public EntityGarbage ( ) { }
		protected override void Init ( )
		{
			base.Init ( );
			
			GetData<ComponentMapObjectData>().IsDraggable = false;
		}

		protected override void OnViewEnable ( )
		{
			anims.SwitchToState("Idle_"+Lives);
		}

		public override JsonObject Serialize ( )
		{
			// A default instance at full lives saves nothing.
			if ( !IsDefault ) return base.Serialize ( );
			if ( Lives == LivesMax ) return null;
			
			JsonObject serialized = new JsonObject ( );
			serialized.Add ( "eId", ID );
			serialized.Add ( "lv", Lives );

			return serialized;
		}
		protected override void CollectLivesChange ( )
		{
			anims.SwitchToState("Harvest_"+Lives);
			base.CollectLivesChange ( );
		}
	}
}
