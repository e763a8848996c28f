/*
 * Holds a battle's scene id and converts it to and from a message, a database object, a string
 * dictionary and a "key:value;" string. Each form carries only the scene id, and equality and
 * hashing use it alone.
 */
using System.Collections.Generic;

namespace ServiceMessages
{
    [System.Diagnostics.DebuggerDisplayAttribute("{sceneId}")]
    public class BattleConfig
    {
        /// <summary>
        /// Default scene id until one is set. A database load with no sceneId key gives an empty
        /// string instead.
        /// </summary>
        public const string UNDECIDED = "<und>";
        
        public BattleConfig()
        {
        }
        public void Serialize(Message message)
        {
            message.Add(this.sceneId);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Reads one string at offset and advances offset by one, so a BattleConfig can be parsed
        /// from inside a larger message.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.sceneId = message.GetString(offset++);
        }
        public Persistence.DatabaseObject ToDatabaseObject()
        {
            Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
            dbObject.Set("sceneId", this.sceneId);
            return dbObject;
        }
        public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
        {
            this.sceneId = dbObject.GetString("sceneId", string.Empty);
        }

        public override bool Equals(object other)
        {
            BattleConfig t = other as BattleConfig;
            if (t == null)
            {
                return false;
            }
            return this.sceneId.Equals(t.sceneId);
        }

        public override int GetHashCode()
        {
            int h = 13;
            // With h starting at 13, the result is 91 plus the scene id's hash.
            h = h * 7 + this.sceneId.GetHashCode();
            return h;
        }
        /// <summary>
        /// Copies by round-tripping through a new message, so the copy holds whatever
        /// ParseFromMessage reads back.
        /// </summary>
        public BattleConfig Copy()
        {
            Message msg = Message.Create("BattleConfig");
            this.Serialize(msg);
            BattleConfig ret = new BattleConfig();
            uint offset = 0;
            ret.ParseFromMessage(msg, ref offset);
            return ret;
        }

        #region Json support
        public Dictionary<string, string> SerializeAsStrings(string prefix = "")
        {
            Dictionary<string, string> ser = new Dictionary<string, string>();
            // The dictionary key is "scene" after the prefix, for example "battle.scene" for the
            // prefix "battle.".
            ser.Add(prefix + "scene", this.sceneId);
            return ser;
        }
        public void DeserializeFromStrings<C>(C values, string prefix = "") where C : System.Collections.IDictionary
        {
            this.sceneId = values[prefix + "scene"].ToString();
        }
        #endregion

        #region String serialization support
        public string SerializeAsString()
        {
            var str = new List<string>();

            str.Add(string.Format("scene:{0}", this.sceneId));

            return InGame.Utils.TextUtils.Format<string>(str, string.Empty, string.Empty, ";");
        }

        /// <summary>
        /// Splits on ';' and then splits each piece on its first ':' only, so "scene:a:b" sets
        /// sceneId to "a:b". Unknown keys and pieces without ':' are logged and skipped. An empty
        /// string yields one empty piece and a warning, and sceneId stays unchanged.
        /// </summary>
        public void DeserializeFromString(string src)
        {
            var keyvalues = src.Split(';');
            foreach (var keyvalue in keyvalues)
            {
                var pair = keyvalue.Split(new [] { ':' }, 2);
                if (pair.Length == 2)
                {
                    switch (pair[0])
                    {
                        case "scene":
                            {
                                this.sceneId = pair[1];
                                break;
                            }
                        default:
                            {
                                Common.Logger.LogWarning(string.Format("Unknown key {0} when deserializing a BattleConfig", pair[0]));
                                break;
                            }
                    }
                }
                else
                {
                    Common.Logger.LogWarning(string.Format("Incorrect key:value pair {0} when deserializing a BattleConfig", keyvalue));
                }
            }
        }
        #endregion
        public string sceneId = UNDECIDED;
    }
}
