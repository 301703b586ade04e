/*
 * Serializable inventory: a count of hints left and a list of owned rabbits.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Inventory
{
    public int hintsRemaining;
    public List<LightRabbit> rabbits;
}
