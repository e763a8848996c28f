/*
 * Checks that profile, gacha, ranking, gift and army records keep their values after going through
 * GameProtoSerializer, either as a GameReply or as a GameRequest. Each test writes its records
 * into a Message and sends that message through ThroughReply or ThroughRequest. It then parses the
 * result into a fresh object and compares it with what was sent. Every pass uses its own
 * serializer and MemoryStream, so the tests share no state.
 */
using System;
using System.IO;
using System.Linq;
using game;
using Lanes;
using ServiceMessages;
using Xunit;

namespace ProfileTests
{
    /// <summary>
    /// The profile records go through the lobby's wire (GameReply/GameRequest on protobuf) and come
    /// back the same.
    /// </summary>
    public class ProfileWireTests
    {
        /// <summary>
        /// Converts the message to a GameReply, serializes it into memory, reads it back as a
        /// GameReply and wraps the result in a new Message.
        /// </summary>
        static Message ThroughReply(Message m)
        {
            var serializer = new GameProtoSerializer();
            var stream = new MemoryStream();
            serializer.Serialize(stream, m.ToGameReply());
            // Writing leaves the stream positioned at its end. Without this rewind the read would
            // start past the data.
            stream.Position = 0;
            return new Message((GameReply)serializer.Deserialize(stream, null, typeof(GameReply)));
        }

        /// <summary>
        /// Does the same as ThroughReply on the request side. The army test uses it because its
        /// message goes into the handler for requests.
        /// </summary>
        static Message ThroughRequest(Message m)
        {
            var serializer = new GameProtoSerializer();
            var stream = new MemoryStream();
            serializer.Serialize(stream, m.ToGameRequest());
            stream.Position = 0;
            return new Message((GameRequest)serializer.Deserialize(stream, null, typeof(GameRequest)));
        }

        [Fact]
        public void FullProfileSurvivesProfileLoaded()
        {
            var content = MetaContentParser.Create();
            var p = Profiles.New(content);
            p.gachas.Add(new ServiceMessages.Gacha { type = "Guaranteed", guaranteed_id = 2, guaranteed_tier = 1 });
            p.tokens.Add(new ServiceMessages.Token { id = "Knight", quantity = 7 });
            p.materials.Add(new ServiceMessages.Material { id = "iron", icon = "material_iron", quantity = 3 });
            p.pub.last_wins.AddRange(new[] { true, false });
            p.unit_upgrade = new UnitUpgrade { unit = "Knight", started = new DateTime(2024, 5, 6, 7, 8, 9) };
            p.has_purchased = true;
            p.last_purchase = DateTime.Now;
            p.read_feeds.Add("welcome");
            p.completed_tutorials.Add("FirstBattle");
            p.quests[0].stages[0].conditions[0].results.AddRange(new[] { 1, 0, 2 });
            Model.ResultScreenReward.Validate(p);
            Model.Sponsored.Validate(p);
            p.sponsored.units.Add(new SponsoredUnit { name = "Necromancer", level = 3, canEquip = true });

            // Re-serializes the parsed profile and compares the two message texts. This catches
            // any field that was lost or changed, without listing the fields one by one.
            var sent = Message.Create("ProfileLoaded");
            p.Serialize(sent);
            var back = new PlayerProfileData();
            back.ParseFromMessage(ThroughReply(sent));
            var again = Message.Create("ProfileLoaded");
            back.Serialize(again);

            Assert.Equal(sent.ToString(), again.ToString());
            // Compares the upgrade's start time on its own. It is a fixed DateTime down to the
            // second.
            Assert.Equal(p.unit_upgrade.started, back.unit_upgrade.started);
            Assert.Equal("Necromancer", back.sponsored.units[0].name);
            Assert.Equal(6, back.quests.Count);
        }

        /// <summary>
        /// A default profile whose optional records are absent must parse back with them still
        /// null, not as empty objects, while guaranteed_box and pub keep their values.
        /// </summary>
        [Fact]
        public void EmptyProfileKeepsItsAbsentRecordsAbsent()
        {
            var sent = Message.Create("ProfileLoaded");
            new PlayerProfileData().Serialize(sent);
            var back = new PlayerProfileData();
            back.ParseFromMessage(ThroughReply(sent));

            Assert.Null(back.unit_upgrade);
            Assert.Null(back.accumulatedScore);
            Assert.Null(back.sponsored);
            Assert.Equal(0, back.guaranteed_box.id);
            Assert.Equal(25, back.pub.rank);
        }

        [Fact]
        public void AnswerRecordsSurviveTheWire()
        {
            var content = MetaContentParser.Create();
            var p = Profiles.New(content);
            p.gachas.Add(new ServiceMessages.Gacha { type = "box_silver" });
            // The fixed seed of 3 makes the throw, and so its rewards, the same on every run.
            var answer = Model.Gacha.OnGachaThrow(1, content, p, new Random(3));
            var gacha = Message.Create("GachaAnswer");
            answer.Serialize(gacha);
            var gachaBack = new GachaAnswer();
            gachaBack.ParseFromMessage(ThroughReply(gacha));
            Assert.Equal(answer.rewards.Count, gachaBack.rewards.Count);
            // Packs both reward lists with Bundle.Pack and compares the total token quantity, so
            // lost quantities show even when the reward count matches.
            Assert.Equal(Bundle.Pack(answer.rewards).tokens.Sum(t => t.quantity), Bundle.Pack(gachaBack.rewards).tokens.Sum(t => t.quantity));

            var ranking = new RankingList();
            // 1L << 40 is 1,099,511,627,776, which is beyond Int32. This checks that the ranking
            // keeps all 64 bits.
            ranking.entries.Add(new RankingEntry { ranking = 1L << 40, last_season_ranking = 3, pub = p.pub });
            var rankingMessage = Message.Create("SeasonRanking");
            ranking.Serialize(rankingMessage);
            var rankingBack = new RankingList();
            rankingBack.ParseFromMessage(ThroughReply(rankingMessage));
            Assert.Equal(1L << 40, rankingBack.entries[0].ranking);
            Assert.Equal(p.pub.username, rankingBack.entries[0].pub.username);

            var gifts = new GiftReceivedList();
            gifts.gifts.Add(new ServiceMessages.GiftReceived { profile = p.pub, token = new ServiceMessages.Token { id = "Knight", quantity = 4 } });
            var statuses = new GiftStatusList();
            statuses.giftStatus.Add(new GiftStatus { user_id = "u1", gift_request = "Knight", gift_request_total = 20, last_gift_request = DateTime.Now });
            var friends = new PublicProfileList();
            friends.profiles.Add(p.pub);
            // Each list goes into a fresh "Lists" message, so fields written by one list cannot be
            // read back into another.
            var lists = Message.Create("Lists");
            gifts.Serialize(lists);
            var giftsBack = new GiftReceivedList();
            giftsBack.ParseFromMessage(ThroughReply(lists));
            lists = Message.Create("Lists");
            statuses.Serialize(lists);
            var statusesBack = new GiftStatusList();
            statusesBack.ParseFromMessage(ThroughReply(lists));
            lists = Message.Create("Lists");
            friends.Serialize(lists);
            var friendsBack = new PublicProfileList();
            friendsBack.ParseFromMessage(ThroughReply(lists));
            Assert.Equal(4, giftsBack.gifts[0].token.quantity);
            // DateTime equality compares ticks, so any rounding of DateTime.Now on the wire fails
            // this check.
            Assert.Equal(statuses.giftStatus[0].last_gift_request, statusesBack.giftStatus[0].last_gift_request);
            Assert.Equal(p.pub.id, friendsBack.profiles[0].id);
        }

        [Fact]
        public void ArmyUpdateRequestUpdatesTheArmy()
        {
            var content = MetaContentParser.Create();
            var p = Profiles.New(content);
            // Army 1 gets the same heroes as Profiles.Army in a different order, so only a real
            // update makes the two lists equal.
            var update = new ArmyUpdate { index = 1, heroes = { "FireInvoker", "Priest", "Archer", "Knight", "Golem" } };
            var request = Message.Create("ArmyUpdate");
            update.Serialize(request);

            Model.Army.OnArmyUpdate(ThroughRequest(request), p, content);

            Assert.Equal(update.heroes, p.armies[1].heroes);
            // Armies 0 and 2 keep the Profiles.Army order, so this shows that only the indexed
            // army changed.
            Assert.NotEqual(update.heroes, p.armies[0].heroes);
        }
    }
}
