/*
 * Holds inspector references to one blue and one red GenericBar.
 */
using UnityEngine;

public class DoubleBar : MonoBehaviour
{
    public GenericBar blueBar, redBar;
}
