using System;

namespace Common
{
    /// <summary>
    /// A battle event for listeners such as the quest triggers: "UnitDestroyed" (attacker may be
    /// null), "PowerupsLaunched" (attacker is the unit) and "Terminated" (the battle finished).
    /// </summary>
    public class SimulationEvent : EventArgs
    {
        public string type;
        public GameObject attacker;
        public GameObject target;

        public SimulationEvent(string type, GameObject attacker, GameObject target)
        {
            this.type = type;
            this.attacker = attacker;
            this.target = target;
        }
    }
}
