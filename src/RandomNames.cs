/*
 * Builds a random two-word name by joining a random adjective and a random noun with a space. Both
 * word lists are filled in the constructor, and every read of RandomName makes a new pick.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomNames 
{
    /// <summary>
    /// The constructor replaces these empty initial lists. Each list must hold at least one word
    /// for RandomName to work.
    /// </summary>
    private List<string> randomAdj = new List<string>();
    private List<string> randomNoun = new List<string>();

    /// <summary>
    /// Random.Range with ints excludes the maximum, so the index runs from 0 to Count - 1. The two
    /// picks are independent, and repeated names are possible. With 39 adjectives and 39 nouns
    /// there are 1521 combinations.
    /// </summary>
    public string RandomName { get { return randomAdj[UnityEngine.Random.Range(0, randomAdj.Count)] + " " + randomNoun[UnityEngine.Random.Range(0, randomNoun.Count)]; } }

    public RandomNames()
    {
        // Hyphenated words such as "Rocket-Powered" stay as one word, so a name always has exactly
        // one space.
        randomAdj = new List<string>()
        {
            "Rapid",
            "Lightning",
            "Rocket-Powered",
            "Jetstream",
            "Wildfire",
            "Agile",
            "Nimble",
            "Accelerator",
            "Electric",
            "Breakneck",
            "Crazy",
            "Zany",
            "Posthaste",
            "Supersonic",
            "Whiplash",
            "Rickity",
            "Erratic",
            "Precarious",
            "Risky",
            "Volatile",
            "Dizzy",
            "Breathtaking",
            "Hectic",
            "Danger",
            "Thrill-Ride",
            "Wild",
            "Combustion",
            "Explosive",
            "Ignition",
            "Backfire",
            "Enchanted",
            "Frantic",
            "Shivering",
            "Sub-Zero",
            "Frigid",
            "Blistering",
            "Sizzling",
            "Broiling",
            "Searing"
        };

        // The trailing comma after the last noun is legal C# and adds no entry.
        randomNoun = new List<string>()
        {
            "Raceway",
            "Oval",
            "Paddock",
            "Ring",
            "Path",
            "Turf",
            "Loop",
            "Hippodrome",
            "Lane",
            "Line",
            "Road",
            "Orbit",
            "Route",
            "Street",
            "Avenue",
            "Alley",
            "Boulevard",
            "Passage",
            "Circuit",
            "Way",
            "Conduit",
            "Groove",
            "Forest",
            "Jungle",
            "Sahara",
            "Mountain",
            "Hill",
            "Hills",
            "Gnoll",
            "Valley",
            "River",
            "Lake",
            "Ocean",
            "Beach",
            "Archipelago",
            "Fjord",
            "Volcano",
            "Arctic",
            "Snowfield",
        };
    }
}
