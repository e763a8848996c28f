/*
 * Saves one game object as a flat run of message values. The run holds fixed identity and
 * placement fields, a counted list of stat modifiers, and eight optional component states, each
 * preceded by a presence flag. It ends with counted cooldowns, shield and score values, and a
 * counted list of projectiles. Serialize writes this run, and ParseFromMessage reads it back
 * through one shared offset that the nested child parsers advance. The two methods mirror each
 * other value for value, so any field that is added, removed or retyped must change in both at the
 * same position.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// Saved object: identity, position and the state of each component it has. Field order in Serialize is the wire format.
    /// </summary>
    public class GameObjectState
    {
        /// <summary>
        /// Lists must be non-null here, because their Count is read unconditionally. A component
        /// state may be null, and is then written as a single false flag with nothing after it.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(this.id);
            message.Add(this.name);
            message.Add(this.playerId);
            // Enums travel as their int values, and ParseFromMessage casts each int back without
            // checking that it names a defined member.
            message.Add((int)this.type);
            message.Add((int)this.team);
            message.Add(this.owner);
            message.Add(this.lane);
            message.Add(this.posx);
            message.Add((int)this.unitType);
            message.Add(this.groupId);
            // Each list is written as its element count followed by the elements, so the reader
            // knows how many items to consume before the next field.
            message.Add(this.modifiers.Count);
            foreach (StatModifier v in this.modifiers) v.Serialize(message);
            // The presence flag comes first so the reader can decide whether to create a
            // LivingComponentState before reading its values; the other seven component states
            // repeat this pattern.
            message.Add(this.livingState != null);
            if (this.livingState != null) this.livingState.Serialize(message);
            message.Add(this.manaState != null);
            if (this.manaState != null) this.manaState.Serialize(message);
            message.Add(this.attackState != null);
            if (this.attackState != null) this.attackState.Serialize(message);
            message.Add(this.moveState != null);
            if (this.moveState != null) this.moveState.Serialize(message);
            message.Add(this.powerupState != null);
            if (this.powerupState != null) this.powerupState.Serialize(message);
            message.Add(this.automaticState != null);
            if (this.automaticState != null) this.automaticState.Serialize(message);
            message.Add(this.minionSpawnerState != null);
            if (this.minionSpawnerState != null) this.minionSpawnerState.Serialize(message);
            message.Add(this.bonusState != null);
            if (this.bonusState != null) this.bonusState.Serialize(message);
            message.Add(this.summonerCooldowns.Count);
            foreach (float v in this.summonerCooldowns) message.Add(v);
            message.Add(this.shield);
            message.Add(this.shieldIdle);
            message.Add(this.score);
            message.Add(this.tier);
            message.Add(this.projectiles.Count);
            foreach (ProjectileState v in this.projectiles) v.Serialize(message);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Every field is overwritten and each list is replaced by a new one, so a reused instance
        /// keeps nothing from before. Example: an object with no modifiers, cooldowns or
        /// projectiles and only a living state uses 10 fixed slots, 1 modifier count, 1 flag plus 3
        /// living values, 7 false flags, 1 cooldown count, 4 shield-to-tier values and 1 projectile
        /// count, leaving offset 28 past its start.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.id = message.GetInt(offset++);
            this.name = message.GetString(offset++);
            this.playerId = message.GetInt(offset++);
            this.type = (Common.GameObjectType)message.GetInt(offset++);
            this.team = (Common.PlayerTeam)message.GetInt(offset++);
            this.owner = message.GetString(offset++);
            this.lane = message.GetInt(offset++);
            this.posx = message.GetFloat(offset++);
            this.unitType = (Common.UnitType)message.GetInt(offset++);
            this.groupId = message.GetInt(offset++);
            this.modifiers = new List<StatModifier>();
            // A count of zero or below skips the loop and leaves an empty list; each modifier's
            // own parser moves offset past its values.
            for (int n = message.GetInt(offset++); n > 0; n--) { StatModifier v = new StatModifier(); v.ParseFromMessage(message, ref offset); this.modifiers.Add(v); }
            // A false flag sets the field to null, dropping any state the instance held, and
            // nothing more is read for it.
            this.livingState = message.GetBoolean(offset++) ? new LivingComponentState() : null;
            if (this.livingState != null) this.livingState.ParseFromMessage(message, ref offset);
            this.manaState = message.GetBoolean(offset++) ? new ManaComponentState() : null;
            if (this.manaState != null) this.manaState.ParseFromMessage(message, ref offset);
            this.attackState = message.GetBoolean(offset++) ? new AttackComponentState() : null;
            if (this.attackState != null) this.attackState.ParseFromMessage(message, ref offset);
            this.moveState = message.GetBoolean(offset++) ? new MoveComponentState() : null;
            if (this.moveState != null) this.moveState.ParseFromMessage(message, ref offset);
            this.powerupState = message.GetBoolean(offset++) ? new PowerupComponentState() : null;
            if (this.powerupState != null) this.powerupState.ParseFromMessage(message, ref offset);
            this.automaticState = message.GetBoolean(offset++) ? new AutomaticComponentState() : null;
            if (this.automaticState != null) this.automaticState.ParseFromMessage(message, ref offset);
            this.minionSpawnerState = message.GetBoolean(offset++) ? new MinionSpawnerState() : null;
            if (this.minionSpawnerState != null) this.minionSpawnerState.ParseFromMessage(message, ref offset);
            this.bonusState = message.GetBoolean(offset++) ? new BonusComponentState() : null;
            if (this.bonusState != null) this.bonusState.ParseFromMessage(message, ref offset);
            this.summonerCooldowns = new List<float>();
            // Cooldowns are plain floats, one slot each, read directly rather than through a
            // nested parser.
            for (int n = message.GetInt(offset++); n > 0; n--) this.summonerCooldowns.Add(message.GetFloat(offset++));
            this.shield = message.GetFloat(offset++);
            this.shieldIdle = message.GetFloat(offset++);
            this.score = message.GetFloat(offset++);
            this.tier = message.GetInt(offset++);
            this.projectiles = new List<ProjectileState>();
            for (int n = message.GetInt(offset++); n > 0; n--) { ProjectileState v = new ProjectileState(); v.ParseFromMessage(message, ref offset); this.projectiles.Add(v); }
        }
        public int id = 0;
        public string name = string.Empty;
        public int playerId = -1;
        public Common.GameObjectType type = 0;
        public Common.PlayerTeam team = 0;
        public string owner = string.Empty;
        public int lane = 0;
        public float posx = 0f;
        public Common.UnitType unitType = (Common.UnitType)(-1);
        public int groupId = -1;
        /// <summary>
        /// The initializers give a fresh instance empty lists and null components, so Serialize can
        /// run on it immediately.
        /// </summary>
        public List<StatModifier> modifiers = new List<StatModifier>();
        public LivingComponentState livingState = null;
        public ManaComponentState manaState = null;
        public AttackComponentState attackState = null;
        public MoveComponentState moveState = null;
        public PowerupComponentState powerupState = null;
        public AutomaticComponentState automaticState = null;
        public MinionSpawnerState minionSpawnerState = null;
        public BonusComponentState bonusState = null;
        public List<float> summonerCooldowns = new List<float>();
        public float shield = 0f;
        public float shieldIdle = 0f;
        public float score = 0f;
        public int tier = 0;
        public List<ProjectileState> projectiles = new List<ProjectileState>();
    }
}
