/*
 * Data record for one tutorial step: its tutorial_id, an action with a param, and text.
 */
namespace Lanes
{
    [System.Diagnostics.DebuggerDisplay("{id}({action})")]
    public class TutorialStep
    {
        public string id;
        public string tutorial_id;
        public string action;
        public string param;
        public string text;
    }
} //Lanes
