/*
 * Holds a number line for answers and sets its bounds to 0 and 25 at Start.
 */
using UnityEngine;

public class PasatNumberLineResponse : MonoBehaviour
{

    public NumberLine NumberLine => numberLine;
    public bool active = false;

    [SerializeField]
    private NumberLine numberLine = null;

    void Start()
	{
		numberLine.SetBounds(0, 25);
	}
}
