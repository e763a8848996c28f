// Stand-in for the I2 Localization plug-in, written for this project: a Localize component keeps a term for the
// label it sits on. There is no I2 language source here, so the label shows the term as given.
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public string Term;

        public void SetTerm(string primary)
        {
            Term = primary;
            var label = GetComponent<UILabel>();
            if (label != null) label.text = primary;
        }
    }
}
