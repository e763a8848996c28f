/*
 * Builds a battle config by picking a random scene whose group is "Battle" and storing that
 * scene's key as sceneId.
 */
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using ServiceMessages;

namespace Lanes
{
    static class BattleConfigurator
    {
        public static BattleConfig CreateConfig( IEnumerable<PlayerProfileData> players, MetaContentParser content )
        {
            const string groupId = "Battle";
            // ElementAtChecked receives a non-negative random index into the filtered scenes.
            return new BattleConfig
            {
                sceneId = content.scenes.Where( s => s.Value.group == groupId ).ElementAtChecked( new System.Random().Next() ).Key
            };
        }
    }
}
