/*
 * Forwards the pipe's extend and retract events to the ship set in myShip.
 */
using UnityEngine;

public class PipeEvents : MonoBehaviour
{
    public SuckerShip myShip;

    public void PipeExtended()
    {
        myShip.PipeExtended();
    }

    public void PipeRetracted()
    {
        myShip.PipeRetracted();
    }
}
