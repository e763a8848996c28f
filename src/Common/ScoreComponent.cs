/*
 * Adds up an invoker's battle score as enemy objects are hit and destroyed, using the points set
 * in the globals. The hit and destroy handlers add to a float, GetScore truncates it to an int,
 * and the state methods save it for a rewind.
 */
using Messages;

namespace Common
{
    /// <summary>
    /// An invoker's battle score: points for each enemy destroyed (SCORE_ON_*_DESTROY) and for
    /// each point of damage to the enemy invoker (SCORE_PER_INVOKER_HP). It decides a battle
    /// that runs out of time.
    /// </summary>
    public class ScoreComponent : Component
    {
        private Simulation simulation;
        /// <summary>
        /// A float so fractional per-HP points keep adding up; GetScore drops the fraction.
        /// </summary>
        private float score;

        public ScoreComponent(Simulation simulation)
        {
            this.simulation = simulation;
        }

        public int GetScore()
        {
            return (int)score;
        }

        internal void OnDamagedEnemyUnit(AttackContext context, float prevHP)
        {
            // Only lost health counts. For example, prevHP 100, health 70 and SCORE_PER_INVOKER_HP
            // 2 add 60.
            if (context.enemy.type == GameObjectType.Invoker && prevHP > context.enemy.health)
            {
                score += (prevHP - context.enemy.health) * simulation.globals.Get("SCORE_PER_INVOKER_HP");
            }
        }

        internal void OnDestroyEnemyUnit(AttackContext context)
        {
            // Matches the exact type; any other type adds nothing.
            switch (context.enemy.type)
            {
                case GameObjectType.Tower: score += simulation.globals.Get("SCORE_ON_TOWER_DESTROY"); break;
                case GameObjectType.Unit: score += simulation.globals.Get("SCORE_ON_UNIT_DESTROY"); break;
                case GameObjectType.Minion: score += simulation.globals.Get("SCORE_ON_MINION_DESTROY"); break;
                case GameObjectType.Invoker: score += simulation.globals.Get("SCORE_ON_INVOKER_DESTROY"); break;
            }
        }

        public override void Update(float deltaTime)
        {
        }

        public override void SetState(GameObjectState state)
        {
            score = state.score;
        }

        public override void GetState(GameObjectState state)
        {
            state.score = score;
        }
    }
}
