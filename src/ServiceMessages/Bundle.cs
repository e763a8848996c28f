using System.Collections.Generic;

namespace ServiceMessages
{
    /// <summary>
    /// A reward or a cost: gems, xp, tokens, materials, boxes, a hero to unlock and an avatar.
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("{id}")]
    public class Bundle
    {
        public Bundle()
        {
        }
        public void Serialize(Message message)
        {
            message.Add(this.id);
            message.Add(this.gems);
            message.Add(this.xp);
            message.Add(this.avatar);
            message.Add(this.heroUnlock);
            message.Add(this.tokens.Count);
            foreach (Token t in this.tokens)
            {
                t.Serialize(message);
            }
            message.Add(this.materials.Count);
            foreach (Material m in this.materials)
            {
                m.Serialize(message);
            }
            message.Add(this.gachas.Count);
            foreach (Gacha g in this.gachas)
            {
                g.Serialize(message);
            }
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.id = message.GetString(offset++);
            this.gems = message.GetInt(offset++);
            this.xp = message.GetInt(offset++);
            this.avatar = message.GetString(offset++);
            this.heroUnlock = message.GetString(offset++);
            int count = message.GetInt(offset++);
            this.tokens = new List<Token>();
            for (int i = 0; i < count; i++)
            {
                Token t = new Token();
                t.ParseFromMessage(message, ref offset);
                this.tokens.Add(t);
            }
            count = message.GetInt(offset++);
            this.materials = new List<Material>();
            for (int i = 0; i < count; i++)
            {
                Material m = new Material();
                m.ParseFromMessage(message, ref offset);
                this.materials.Add(m);
            }
            count = message.GetInt(offset++);
            this.gachas = new List<Gacha>();
            for (int i = 0; i < count; i++)
            {
                Gacha g = new Gacha();
                g.ParseFromMessage(message, ref offset);
                this.gachas.Add(g);
            }
        }

        /// <summary>
        /// One bundle summing them all: gems and xp add up, tokens and materials of the same id
        /// merge, boxes are appended, the first hero unlock and avatar are kept.
        /// </summary>
        public static Bundle Pack(List<Bundle> bundles)
        {
            Bundle ret = new Bundle();
            foreach (Bundle b in bundles)
            {
                ret.AddAssign(b);
            }
            return ret;
        }

        /// <summary>
        /// One bundle per reward: gems, xp, each token, each material, each box, the hero unlock
        /// and the avatar, in that order.
        /// </summary>
        public List<Bundle> Unpack()
        {
            List<Bundle> ret = new List<Bundle>();
            if (this.gems != 0) ret.Add(new Bundle { gems = this.gems });
            if (this.xp != 0) ret.Add(new Bundle { xp = this.xp });
            this.tokens.ForEach(t => ret.Add(new Bundle { tokens = { new Token { id = t.id, quantity = t.quantity } } }));
            this.materials.ForEach(m => ret.Add(new Bundle { materials = { m.Copy() } }));
            this.gachas.ForEach(g => ret.Add(new Bundle { gachas = { g } }));
            if (!string.IsNullOrEmpty(this.heroUnlock)) ret.Add(new Bundle { heroUnlock = this.heroUnlock });
            if (!string.IsNullOrEmpty(this.avatar)) ret.Add(new Bundle { avatar = this.avatar });
            return ret;
        }

        public string id = string.Empty;
        public int gems = 0;
        public int xp = 0;
        public string avatar = string.Empty;
        public string heroUnlock = string.Empty;
        public List<Token> tokens = new List<Token>();
        public List<Material> materials = new List<Material>();
        public List<Gacha> gachas = new List<Gacha>();
    }

    public static class ServiceUtils
    {
        /// <summary>
        /// Adds other into bundle: gems and xp add up, tokens and materials of the same id merge
        /// (new ids are appended as copies), boxes are appended, an empty hero unlock or avatar
        /// takes other's.
        /// </summary>
        public static void AddAssign(this Bundle bundle, Bundle other)
        {
            bundle.gems += other.gems;
            bundle.xp += other.xp;
            foreach (Token t in other.tokens)
            {
                Token mine = bundle.tokens.Find(o => o.id == t.id);
                if (mine != null)
                    mine.quantity += t.quantity;
                else
                    bundle.tokens.Add(new Token { id = t.id, quantity = t.quantity });
            }
            foreach (Material m in other.materials)
            {
                Material mine = bundle.materials.Find(o => o.id == m.id);
                if (mine != null)
                    mine.quantity += m.quantity;
                else
                    bundle.materials.Add(m.Copy());
            }
            bundle.gachas.AddRange(other.gachas);
            if (string.IsNullOrEmpty(bundle.heroUnlock))
                bundle.heroUnlock = other.heroUnlock;
            if (string.IsNullOrEmpty(bundle.avatar))
                bundle.avatar = other.avatar;
        }
    }
}
