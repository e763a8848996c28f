/*
 * Sits between the game layer's GameRequest and GameReply and the record classes. A message is
 * either filled by Create and Add, or built from a request or reply by copying each argument's
 * Value. It is read by position through the typed getters, and converted back through
 * GameArgument.From. Add is the only path that checks argument types, so values copied from a
 * request or reply are stored as they are. Readers keep their own offset, so the message itself
 * holds no read position.
 */
using System.Collections;
using System.Collections.Generic;
using game;

namespace ServiceMessages
{
    /// <summary>
    /// A message of the game's protocol: a type string plus ordered typed arguments (string, int, long, float,
    /// bool). Records write themselves into a message and read back from an offset, so the order is the wire
    /// format. It is also a plain in-memory list, which the records' Copy round-trips through.
    /// </summary>
    public class Message : IEnumerable<object>
    {
        /// <summary>
        /// Arguments in insertion order, and the index given to each getter is a position in this
        /// list.
        /// </summary>
        private readonly List<object> values = new List<object>();

        public string Type { get; private set; }

        public Message(string type)
        {
            Type = type;
        }

        public Message(GameReply reply) : this(reply.type)
        {
            foreach (GameArgument argument in reply.arguments)
            {
                values.Add(argument.Value);
            }
        }

        public Message(GameRequest request) : this(request.type)
        {
            foreach (GameArgument argument in request.arguments)
            {
                values.Add(argument.Value);
            }
        }

        public static Message Create(string type, params object[] parameters)
        {
            Message message = new Message(type);
            foreach (object parameter in parameters)
            {
                message.Add(parameter);
            }
            return message;
        }

        /// <summary>
        /// Rejects null and every type outside the supported five with an ArgumentException that
        /// names the type. A record whose string field was set to null therefore throws while being
        /// serialized.
        /// </summary>
        public void Add(object value)
        {
            if (!(value is string || value is int || value is long || value is float || value is bool))
            {
                throw new System.ArgumentException("Message " + Type + ": unsupported argument type " + (value == null ? "null" : value.GetType().Name));
            }
            values.Add(value);
        }

        public string GetString(uint index) { return (string)values[(int)index]; }
        public string GetString(int index) { return GetString((uint)index); }
        /// <summary>
        /// The numeric getters go through Convert, so a stored long is narrowed to int and throws
        /// OverflowException when out of range. The string and bool getters cast directly and throw
        /// InvalidCastException on any other stored type.
        /// </summary>
        public int GetInt(uint index) { return System.Convert.ToInt32(values[(int)index]); }
        public int GetInt(int index) { return GetInt((uint)index); }
        public long GetLong(uint index) { return System.Convert.ToInt64(values[(int)index]); }
        public long GetLong(int index) { return GetLong((uint)index); }
        public float GetFloat(uint index) { return System.Convert.ToSingle(values[(int)index]); }
        public float GetFloat(int index) { return GetFloat((uint)index); }
        public bool GetBoolean(uint index) { return (bool)values[(int)index]; }
        public bool GetBoolean(int index) { return GetBoolean((uint)index); }

        public GameRequest ToGameRequest()
        {
            GameRequest request = new GameRequest { type = Type };
            values.ForEach(v => request.arguments.Add(GameArgument.From(v)));
            return request;
        }

        public GameReply ToGameReply()
        {
            GameReply reply = new GameReply { type = Type };
            values.ForEach(v => reply.arguments.Add(GameArgument.From(v)));
            return reply;
        }

        public IEnumerator<object> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Prints the type and each value's own text, so Message.Create("Token", "gold", 3) shows
        /// as Token(gold, 3).
        /// </summary>
        public override string ToString()
        {
            return Type + "(" + string.Join(", ", values) + ")";
        }
    }
}
