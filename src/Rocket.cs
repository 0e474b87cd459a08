/*
 * Item whose constructor picks the rocket's display name from a power value.
 */
using UnityEngine;
public class Rocket : Item
{
    public Rocket(int power)
    {
        // Powers 0 to 3 map to one name each; any other value matches no case and leaves _name
        // unchanged.
        switch (power)
        {
            case 0:
                _name = ("Small Rocket");
                break;
            case 1:
                _name = ("Large Rocket");
                break;
            case 2:
                _name = ("Multi-Rocket");
                break;
            case 3:
                _name = ("Blazing Chariot");
                break;

        }
    }
}
