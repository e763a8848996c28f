/*
 * Holds string names for battle log list messages and a private table name.
 */
using UnityEngine;

namespace Model
{
    public class BattleLog
    {
        const string BATTLELOG_TABLE_NAME = "BattleLog";
        public const string LIST          = "BattleLogList";
        public const string LIST_ANSWER   = "BattleLogListAnswer";
    }
}
