using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;

namespace game
{
    /// <summary>
    /// The lobby's wire messages: one GameRequest (client to server) or GameReply (server to client) per frame,
    /// each a message type and its ordered typed arguments.
    /// </summary>
    [ProtoContract]
    public class GameRequest
    {
        [ProtoMember(1)] public string type;
        [ProtoMember(2)] public List<GameArgument> arguments = new List<GameArgument>();
    }

    [ProtoContract]
    public class GameReply
    {
        [ProtoMember(1)] public string type;
        [ProtoMember(2)] public List<GameArgument> arguments = new List<GameArgument>();
    }

    /// <summary>
    /// One argument; exactly one of the fields is set, and that one tells its type.
    /// </summary>
    [ProtoContract]
    public class GameArgument
    {
        [ProtoMember(1)] public string s;
        [ProtoMember(2)] public int? i;
        [ProtoMember(3)] public long? l;
        [ProtoMember(4)] public float? f;
        [ProtoMember(5)] public bool? b;

        public object Value
        {
            get
            {
                if (i.HasValue) return i.Value;
                if (l.HasValue) return l.Value;
                if (f.HasValue) return f.Value;
                if (b.HasValue) return b.Value;
                return s ?? string.Empty;
            }
        }

        public static GameArgument From(object value)
        {
            if (value is int) return new GameArgument { i = (int)value };
            if (value is long) return new GameArgument { l = (long)value };
            if (value is float) return new GameArgument { f = (float)value };
            if (value is bool) return new GameArgument { b = (bool)value };
            return new GameArgument { s = (string)value };
        }
    }

    public class GameProtoSerializer
    {
        public void Serialize(Stream destination, object value)
        {
            Serializer.NonGeneric.Serialize(destination, value);
        }

        public object Deserialize(Stream source, object value, Type type)
        {
            return value != null ? Serializer.Merge(source, value) : Serializer.NonGeneric.Deserialize(type, source);
        }
    }
}
