using System.Collections;
using UnityEngine;

/// <summary>
/// Moves the space race's three racers from where they are to where the engine sends them. A move takes
/// <see cref="MoveDuration"/>; once the solve phase is enabled the rivals' next move takes the longer
/// <see cref="SolveDuration"/>, the time the player has to finish the path. When a move ends with a rival at
/// the finish line, <see cref="otherRacersFinished"/> is set (the engine clears it).
/// </summary>
public class RacerMovement : MonoBehaviour
{
    private const float MoveDuration = 0.5f;
    private const float SolveDuration = 20.0f;
    private const float FinishTolerance = 50.0f;

    public bool otherRacersFinished = false;

    private Transform charlie, tiger, baron;
    private float finishLineY;
    private Vector3 charlieFrom, tigerFrom, baronFrom, charlieTo, tigerTo, baronTo;
    private bool solving = false;
    private IEnumerator movement;

    public void SetRacers(GameObject charlieRacer, GameObject tigerRacer, GameObject baronRacer, GameObject finishLine)
    {
        charlie = charlieRacer.transform;
        tiger = tigerRacer.transform;
        baron = baronRacer.transform;
        finishLineY = finishLine.transform.localPosition.y;
    }

    public void AssignVectors(Vector3 charlieFrom, Vector3 tigerFrom, Vector3 baronFrom, Vector3 charlieTo, Vector3 tigerTo, Vector3 baronTo)
    {
        this.charlieFrom = charlieFrom;
        this.tigerFrom = tigerFrom;
        this.baronFrom = baronFrom;
        this.charlieTo = charlieTo;
        this.tigerTo = tigerTo;
        this.baronTo = baronTo;
    }

    public void EnableSolve()
    {
        solving = true;
    }

    /// <summary>Starts the move to the assigned positions, replacing one still under way.</summary>
    public void UpdateRaceProgress()
    {
        if (movement != null)
        {
            StopCoroutine(movement);
        }

        movement = Move(solving ? SolveDuration : MoveDuration);
        StartCoroutine(movement);
        solving = false;
    }

    private IEnumerator Move(float duration)
    {
        for (float elapsed = 0.0f; elapsed < duration; elapsed += Time.deltaTime)
        {
            Place(elapsed / duration);
            yield return null;
        }

        Place(1.0f);
        movement = null;
        if (tiger.localPosition.y + FinishTolerance >= finishLineY || baron.localPosition.y + FinishTolerance >= finishLineY)
        {
            otherRacersFinished = true;
        }
    }

    private void Place(float progress)
    {
        charlie.localPosition = Vector3.Lerp(charlieFrom, charlieTo, progress);
        tiger.localPosition = Vector3.Lerp(tigerFrom, tigerTo, progress);
        baron.localPosition = Vector3.Lerp(baronFrom, baronTo, progress);
    }
}
