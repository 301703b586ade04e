/*
 * Per-pack count of gold found.
 */
using System;

[Serializable]
public class LevelPackProgress
{
    public int goldFoundCount;
}
