/*
 * Data record describing a unit: category, element and rarity, tags, prefab, description and title
 * strings, hit effect names, a strength and weakness, two skill lists, an order and a disabled
 * flag.
 */
using System;
using System.Collections.Generic;
using Common;

namespace Lanes
{
    [System.Diagnostics.DebuggerDisplay("{id}")]
    public class UnitData
    {
        /// <summary>
        /// As member 0, Range is what an unset strength or weakness reads.
        /// </summary>
        public enum HeroProperty
        {
            Range, Health, Damage, Shield, Mana, Speed
        }
        [System.Diagnostics.DebuggerDisplay("{id}({name})")]
        public class Skill
        {
            public string id;
            public string name;
        }

        public string id;
        public string name;
        public Category category;
        public Element element;
        public string[] tags;

        public string prefab;
        public Rarity rarity;
        /// <summary>
        /// Gifts matches this against token ids; an empty value is dropped from the requestable
        /// tokens.
        /// </summary>
        public string token_name;
        public string powerup_desc;
        public string auto_desc;
        public string hero_desc;

        public HeroProperty strength;
        public HeroProperty weakness;
        public List<Skill> skills;
        public List<Skill> skills_pwp;

        public string regular_hit_fx;
        public string auto_hit_fx;
        public string powerup_hit_fx;

        public int order;

        public string powerup_title;
        public string auto_title;
        public bool disabled;
        public string deployText;

    }
} //Lanes
