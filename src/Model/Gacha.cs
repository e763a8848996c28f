/*
 * Runs the shop and loot-box flow on a PlayerProfileData. Purchase charges gems, or checks the
 * free-box timer, and then appends a Gacha entry to the profile's gachas list. OnGachaThrow later
 * takes entries from the front of that list, opens each one and applies its bundles through
 * Profile.Reward. A regular box rolls each of its weighted slots and may add a hero unlock, picked
 * by the profile's unlocker throw count. A guaranteed box gives its own token plus minor tokens
 * and materials, sized by the id and tier saved at purchase. The guaranteed box on offer is kept
 * in profile.guaranteed_box and rerolled by changeGuaranteedBox when it expires or is bought.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using ServiceMessages;
using Lanes;
using Common;
using InGame.Utils;


namespace Model
{
	public class Gacha
	{
		public const string THROW = "GachaThrow";
		public const string ANSWER = "GachaAnswer";
		public const string PURCHASE =  "GachaPurchase";
		public const string GUARANTEED = "GachaGuaranteed";

        #region New GachaThrow methods
        /// <summary>
        /// Opens at most numThrows queued boxes and stops early when the queue runs out; for
        /// example, numThrows 3 with 2 queued opens 2. Each bundle is applied to the profile and
        /// also returned in answer.rewards.
        /// </summary>
        public static GachaAnswer OnGachaThrow(int numThrows, MetaContentParser content, PlayerProfileData playerProfile, System.Random random)
        {
            GachaAnswer answer = new GachaAnswer();
            for (int i = 0; i < numThrows; i++)
            {
                if (playerProfile.gachas.Count <= 0)
                {
                    break;
                }

                // if Guaranteed Box
                List<Bundle> bundles;
                // The type "Guaranteed" selects the guaranteed path; any other type is used as a
                // key into content.boxes.
                if (playerProfile.gachas[0].type == "Guaranteed")
                {
                    bundles = OpenGuaranteedBox(playerProfile, content, random);
                }
                else
                {
                    bundles = OpenBox(playerProfile, content, random);
                }

                // Removal comes after opening, because both open methods read gachas[0]; a
                // guaranteed box with an unknown id is still removed, giving no rewards.
                playerProfile.gachas.RemoveAt(0);
                foreach (Bundle bundle in bundles)
                {
                    Profile.Reward(bundle, playerProfile, content);
                    answer.rewards.Add(bundle);
                }
            }
            return answer;
        }

        /// <summary>
        /// Rolls every slot of the box named by the front gacha entry, then repacks the results.
        /// </summary>
        static List<Bundle> OpenBox(ServiceMessages.PlayerProfileData profile, MetaContentParser content, System.Random random)
        {
            
            Box box = content.boxes[profile.gachas[0].type.ToString()];

            List<Bundle> boxRewards = new List<Bundle>();
            foreach (Box.Slot slot in box.slots)
            {
                boxRewards.Add(OpenSlot(slot, random, profile, content));
            }

            boxRewards = Bundle.Pack(boxRewards).Unpack();
            if (box.unlock)
            {
                // The counter is raised before NextUnlock, so this throw counts toward the unlock
                // thresholds; a found unlock goes at index 0, after repacking.
                profile.gacha_unlocker_throws++;
                Bundle unlock = NextUnlock(profile, content);
                if (unlock != null)
                {
                    boxRewards.Insert(0,unlock);
                }
            }



            return boxRewards;
        }

        static List<Bundle> OpenGuaranteedBox(ServiceMessages.PlayerProfileData profile, MetaContentParser metacontent, System.Random random)
        {
            List<Bundle> guaranteedReward = new List<Bundle>();
            Bundle rewardBundle;
            List<string> excluded_tokens = new List<string>();

            // ID & TIER BOX
            int box_id = profile.gachas[0].guaranteed_id;
            // Id and tier were copied from profile.guaranteed_box when the box was bought, so the
            // rewards do not depend on the current offer.
            int box_tier = profile.gachas[0].guaranteed_tier;

            
            // si en profile no està el box id
            if (!metacontent.guaranteedboxes.ContainsKey(box_id.ToString()))
            {
                // return 0 rewards
                return new List<Bundle>();
            }
            

            // get Box
            GuaranteedBox box = metacontent.guaranteedboxes[box_id.ToString()];

            // The box's own token is always the first bundle, and the exclusion loop below relies
            // on it.
            guaranteedReward.Add(GuaranteedToken(random, box, box_tier));

            // Get non-repeating minor tokens from other units
            int tokens = box.tiers[box_tier].tokens;
            // The total is split evenly with integer division: tokens 31 over 3 slots gives a base
            // of 10 per slot, varied by tokens_r.
            int tokens_r = box.tiers[box_tier].tokens_r;
            int tokens_slots = box.tiers[box_tier].tokens_slots;

            for(var i=0; i < tokens_slots; i++)
            {
                // Excludes the first token of the last added bundle: the box token on the first
                // pass, then each newly drawn minor token, so no token id repeats.
                excluded_tokens.Add(guaranteedReward[guaranteedReward.Count - 1].tokens.ElementAt(0).id);
                rewardBundle = GuaranteedMinorToken(tokens/tokens_slots, tokens_r, random, profile, metacontent, excluded_tokens);
                if (rewardBundle == null)
                {
                    break;
                }
                guaranteedReward.Add(rewardBundle);
            }

            // get non-repeating materials
            int materials = box.tiers[box_tier].materials;
            int materials_r = box.tiers[box_tier].materials_r;
            int materials_slots = box.tiers[box_tier].materials_slots;

            for(var i=0; i < materials_slots; i++)
            {
                // Each slot draws a material independently of earlier slots; a null result stops
                // the loop.
                rewardBundle = GuaranteedMaterials(materials/materials_slots, materials_r, random, profile, metacontent);
                if (rewardBundle == null)
                {
                    break;
                }
                guaranteedReward.Add(rewardBundle);
            }

            guaranteedReward = Bundle.Pack(guaranteedReward).Unpack();

            var unit = metacontent.unitsData.Values.Where(u => u.token_name == box.token).FirstInOrder(u => u.order);

            // if the box's unit is still locked, add its unlock
            if(unit != null && profile.units.Any(u => u.level < 1 && u.name == unit.id))
            {
                // The unlock is added only when the profile holds the box's unit at a level below
                // 1, and it is inserted after repacking so it stays first.
                guaranteedReward.Insert(0, new Bundle{ heroUnlock = unit.id });
            }

            return guaranteedReward;
        }


        /// <summary>
        /// Lists the token names of profile units at level 0 that have a token. Unlock rows whose
        /// throws threshold the counter has reached are scanned in ascending throws order. Each row
        /// offers the token at unlock_preset modulo its length (preset 5 with 3 tokens gives index
        /// 2). The first offered token that is still locked wins; with no matching unit the result
        /// is null.
        /// </summary>
        public static Bundle NextUnlock(PlayerProfileData profile, MetaContentParser content)
        {
            var locked = from p in profile.units
                         join c in content.unitsData.Values on p.name equals c.id
                         select new { p, c } into a
                         where !string.IsNullOrEmpty(a.c.token_name) && a.p.level == 0
                         select a.c.token_name;

          
            var unlock_token = (from row in content.unlockOrder where row.throws <= profile.gacha_unlocker_throws
                                orderby row.throws 
                                select row.tokens[profile.unlock_preset%row.tokens.Count]
                                ).Where(token => locked.Contains(token)).FirstOrDefault();

     
            var unit = content.unitsData.Values.Where(u => u.token_name == unlock_token).FirstInOrder(u => u.order);
            return unit == null ? null : new Bundle { heroUnlock = unit.id };
            
        }

        /// <summary>
        /// Picks a category by weight in a fixed order: gems, then tokens, then materials. With
        /// gems_p 1, tokens_p 1 and materials_p 2 (sum 4), a roll below 1 gives gems, a roll below
        /// 2 gives tokens, and anything else gives materials.
        /// </summary>
        public static Bundle OpenSlot(Box.Slot slot, System.Random random, ServiceMessages.PlayerProfileData profile, MetaContentParser content)
        {
            Bundle bundle = new Bundle();
            float weightSum = slot.gems_p + slot.materials_p + slot.tokens_p;
            double prob = random.NextDouble() * weightSum;

            if (prob < slot.gems_p)
            {
                // Random.Next excludes its upper bound: gems 10 with gems_r 2 gives 8 to 11.
                bundle.gems += random.Next(slot.gems - slot.gems_r, slot.gems + slot.gems_r);
            }
            else if (prob < slot.gems_p + slot.tokens_p)
            {
                weightSum = slot.commonTok_p + slot.rareTok_p + slot.epicTok_p;
                prob = random.NextDouble() * weightSum;
                Rarity rarity = prob < slot.commonTok_p ? Rarity.Common :
                    prob < slot.commonTok_p + slot.rareTok_p 
                    ? Rarity.Rare : Rarity.Epic;


                // Only units the profile has at level above 0 can supply tokens; when none has the
                // rolled rarity, the draw falls back to Common units.
                var filtered = from u in content.unitsData.Values join p in profile.units.Where(unit=>unit.level >0) on u.id equals p.name select u;

                var rarity_filtered = filtered.Where(u => u.rarity == rarity);
                if (!rarity_filtered.Any())
                    rarity_filtered = filtered.Where(u => u.rarity == Rarity.Common);

                ServiceMessages.Token token = new ServiceMessages.Token();
                token.id = rarity_filtered.ElementAtChecked(random.Next()).token_name;

                // The rolled amount is divided by that rarity's worth and truncated with a floor
                // of 1: 20 at worth 4 gives 5, and 3 at worth 4 gives 1.
                float tokenAmount =  random.Next(slot.tokens - slot.tokens_r, slot.tokens + slot.tokens_r);
                
                // has different worth depending on the rarity
                switch(rarity){
                    case Rarity.Common:
                        tokenAmount = tokenAmount / content.Globals.GetFloat("TOKEN_WORTH_COMMON");
                        break;
                    case Rarity.Rare:
                        tokenAmount = tokenAmount / content.Globals.GetFloat("TOKEN_WORTH_RARE");
                        break;
                    case Rarity.Epic:
                        tokenAmount = tokenAmount / content.Globals.GetFloat("TOKEN_WORTH_EPIC");
                        break;
                }

                token.quantity = Math.Max(1, (int)tokenAmount);

                bundle.tokens.Add(token);
            }
            else
            {
                // The modulo maps the random number onto the materials dictionary's enumeration
                // order.
                ServiceMessages.Material m = content.materials.ElementAt(random.Next() % content.materials.Count).Value.Copy();
                m.quantity = random.Next(slot.materials - slot.materials_r, slot.materials + slot.materials_r);
                bundle.materials.Add(m);
            }
            return bundle;
        }
        #endregion

        #region Guaranteed box
        /// <summary>
        /// Returns the box's own token, sized by the tier's guaranteed value plus or minus
        /// guaranteed_r (upper bound exclusive).
        /// </summary>
        private static Bundle GuaranteedToken(System.Random random, GuaranteedBox box, int box_tier)
        {
            Bundle bundle = new Bundle();

            int guaranteed = box.tiers[box_tier].guaranteed;
            int guaranteed_r = box.tiers[box_tier].guaranteed_r;

            ServiceMessages.Token token = new ServiceMessages.Token();

            token.id = box.token;
            token.quantity = random.Next(guaranteed - guaranteed_r, guaranteed + guaranteed_r);

            bundle.tokens.Add(token);

            return bundle;
        }

        /// <summary>
        /// Draws a token from units the profile has unlocked, leaving out excluded ids and empty
        /// names. When more tokens are excluded than units are unlocked, the pool widens to every
        /// profile unit. Returns null when nothing is left.
        /// </summary>
        private static Bundle GuaranteedMinorToken(int quantity, int range, System.Random random, ServiceMessages.PlayerProfileData profile, MetaContentParser content, List<string> excluded_tokens)
        {
            Bundle bundle = new Bundle();
            IEnumerable<ServiceMessages.Unit> unlockedUnits = profile.units.Where(u => u.level > 0);

            if (excluded_tokens.Count > unlockedUnits.Count())
            {
                unlockedUnits = profile.units;
            }

            var unitTokens = from u in content.unitsData.Values
                         where unlockedUnits.Select(inner => inner.name).Contains(u.id)
                         select u.token_name;

            var tokensAvailable = unitTokens.Except(excluded_tokens).Distinct().Where(t => !String.IsNullOrEmpty(t));
            
            if (tokensAvailable.Count() == 0)
            {
                return null;
            }

            
            ServiceMessages.Token token = new ServiceMessages.Token();

            // get random token from Units no repeated
            token.id = tokensAvailable.ElementAt(random.Next() % tokensAvailable.Count());
            token.quantity = random.Next(quantity - range, quantity + range);
           
            bundle.tokens.Add(token);

            return bundle;
        }

        /// <summary>
        /// Picks any material with the same modulo indexing as OpenSlot, sized by quantity plus or
        /// minus range.
        /// </summary>
        private static Bundle GuaranteedMaterials(int quantity, int range, System.Random random, ServiceMessages.PlayerProfileData profile, MetaContentParser content)
        {
            Bundle bundle = new Bundle();

            ServiceMessages.Material m = content.materials.ElementAt(random.Next() % content.materials.Count).Value.Copy();
            m.quantity = random.Next(quantity - range, quantity + range);
            bundle.materials.Add(m);

            return bundle;
        }
        #endregion

        /// <summary>
        /// A temporal offer is refused when a set end_date has passed, the start_date has not yet
        /// come, or a non-zero timer (in seconds) after start_date has run out. For example, a
        /// 3600-second timer from a start at 10:00 closes the offer at 11:00. Refusals return
        /// without any change.
        /// </summary>
        public static void Purchase(String id, PlayerProfileData playerProfile, MetaContentParser content)
        {
            ShopItem item = content.shopItems[id];
            if (item.type == ShopItem.Type.temporal_offer)
            {
                // check end_date
                if(item.end_date != DateTime.MinValue && item.end_date < DateTime.Now){
                    return;
                }

                // check start_date
                if(item.start_date > DateTime.Now){
                    return;
                }

                // check timer
                if(item.timer != 0){
                    TimeSpan span = new TimeSpan(0,0,item.timer);
                    if(item.start_date + span < DateTime.Now){
                        return;
                    }
                }
            }

            
            // free Gacha purchase when its timer has elapsed
            if(item.type == ShopItem.Type.free && CanClaimFreeBox(playerProfile, item))
            {
                // The free claim time is recorded before the box is added; a free item whose timer
                // has not yet elapsed goes to the paid branch and costs item.cost.
                playerProfile.last_free_gacha =  DateTime.Now;
                AddItem(playerProfile, content, item);
            }
            else
            {
                // obtain cost from item
                int cost = item.type != ShopItem.Type.guaranteed ? item.cost : content.guaranteedboxes.Values.Where(u => u.id == playerProfile.guaranteed_box.id).Select(u => u.tiers[playerProfile.guaranteed_box.tier]).FirstOrDefault().cost;

                // if player has enough Gems
                if (playerProfile.gems >= cost)
                {
                    // A guaranteed box costs the price of the player's current box at its current
                    // tier; with too few gems nothing changes.
                    playerProfile.gems -= cost;
        		    AddItem(playerProfile, content, item);
                }
            }
        }

        /// <summary>
        /// Queues a box whose type is the item's box_id. For a guaranteed item, the current offer's
        /// id and tier are saved on the entry before the offer is rerolled without a timer check.
        /// </summary>
        private static void AddItem(PlayerProfileData playerProfile, MetaContentParser content, ShopItem item)
        {
            ServiceMessages.Gacha gacha_item = new ServiceMessages.Gacha();
            gacha_item.type = item.box_id;

            if (item.type == ShopItem.Type.guaranteed) 
            {
                gacha_item.guaranteed_id = playerProfile.guaranteed_box.id;
                gacha_item.guaranteed_tier = playerProfile.guaranteed_box.tier;
                changeGuaranteedBox(playerProfile, content, false);
            }

            playerProfile.gachas.Add(gacha_item);
        }

        private static bool CanClaimFreeBox(PlayerProfileData playerProfile, ShopItem item)
        {
            // Compares the seconds since the last free claim with the item's timer.
            TimeSpan span = DateTime.Now - playerProfile.last_free_gacha;
            return (span.TotalSeconds >= item.timer);
        }

        public static void changeGuaranteedBox(PlayerProfileData playerProfile, MetaContentParser content, bool checkTimer = true)
        {
            // With checkTimer set, an assigned box (id not 0) that has not expired is kept as it
            // is.
            if (checkTimer && playerProfile.guaranteed_box.id != 0 && !ExpiredGuaranteedBox(playerProfile, content))
            {
                return;
            }

            // get random box_ID from entire Box list
            // random box_tier from numTiers
            System.Random random = new System.Random();
            int numBoxes = content.guaranteedboxes.Count();
            // The tier count comes from the first box, so every box is expected to have the same
            // number of tiers.
            int numTiers = content.guaranteedboxes.First().Value.tiers.Count;

            // Ids run from 1 to numBoxes, and the loop retries until it finds an active id that
            // differs from the current one, unless that is the only active box; with no active
            // box it never ends.
            int numActive = content.guaranteedboxes.Values.Count(b => b.isActive);
            // Box keys are looked up as the strings "1" to numBoxes.
            int id = random.Next(1, numBoxes + 1);
            while((id == playerProfile.guaranteed_box.id && numActive > 1) || !content.guaranteedboxes[id.ToString()].isActive){
                id = random.Next(1, numBoxes + 1);
               
            }

            // The tier must differ from the current one, unless there is a single tier.
            int tier = random.Next(0, numTiers);
            while((tier == playerProfile.guaranteed_box.tier && numTiers > 1) || tier >= numTiers){
                tier = random.Next(0, numTiers);
            }


            if (tier >= numTiers)
            {
                Common.Logger.LogError("GURU MEDITATION -> Guaranteed Gacha error Random getting numTiers!!!.");
                tier = 0;
            }

            // The image index is drawn from the chosen box's image list.
            int images = content.guaranteedboxes[id.ToString()].images.Count;
            int image = random.Next(0, images);

            while (image >= images)
            {
                image = random.Next(0, images);
            }

            if (image >= images)
            {
                Common.Logger.LogError("GURU MEDITATION -> Guaranteed Gacha error Random getting numTiers!!!.");
                image = 0;
            }

            // change guaranteed box, change playerProfile --> use it in a purchase
            // use GuaranteedBox class
            playerProfile.guaranteed_box.id = id;
            // Resetting started restarts the expiry window measured by ExpiredGuaranteedBox.
            playerProfile.guaranteed_box.tier = tier;
            playerProfile.guaranteed_box.image = image;

            // timestamp delay is necessary to know if timestamp has finished --> obtain timer from shopitem timer
            playerProfile.guaranteed_box.started = DateTime.Now;

        }

        private static bool ExpiredGuaranteedBox(PlayerProfileData playerProfile, MetaContentParser content)
        {
            // get timer from shopItem (Guaranteed only has one shopItem)
            int timer = content.shopItems.Values.Where(u => u.type == ShopItem.Type.guaranteed).Select(u => u.timer).ElementAt(0);

            // The timer comes from the first shop item of type guaranteed. A box started at 10:00
            // with a 600-second timer counts as expired after 10:10.
            TimeSpan span = new TimeSpan(0, 0, timer);

            if (playerProfile.guaranteed_box.started + span < DateTime.Now)
            {
                return true;
            }

            return false;

        }

	}
}
